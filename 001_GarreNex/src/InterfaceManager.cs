/*
 * Loads the interface XML file into a CustomableControlSettings object. The constructor stores a
 * path, and Read passes it through the inherited getSettingDir to get the file to load. Read then
 * copies the trimmed text of seventeen fixed child elements of the root into the matching
 * properties. The AppSettings members inherited by the result keep their defaults.
 */
using System;
using System.Windows;
using System.Xml.Linq;

namespace GarreNex
{
    public class InterfaceManager : SettingsManager
    {
        private string interfacePath;

        public InterfaceManager(string InterfacePath)
        {
            interfacePath = InterfacePath;
        }

        /// <summary>
        /// Passes the stored path to the base-class overload of the same name.
        /// </summary>
        private string getSettingDir()
        {
            return getSettingDir(this.interfacePath);
        }

        public CustomableControlSettings Read()
        {
            CustomableControlSettings retval = new CustomableControlSettings();
            // The result replaces interfacePath, so a second Read passes the already converted
            // path through getSettingDir again.
            interfacePath = getSettingDir();
            // XDocument.Load throws if the file is missing or is not well-formed XML, and nothing
            // here catches it.
            var doc = XDocument.Load(interfacePath);

            // Each element must sit directly under the root, with its name matched exactly, case
            // included. Element returns null for a missing name and the following Value access
            // then throws NullReferenceException, so the file must carry all seventeen elements.
            var node = doc.Root.Element("MenuBackgroundColor");
            retval.MenuBackgroundColor = node.Value.Trim();

            node = doc.Root.Element("VideoIntroBackgroundColor");
            retval.VideoIntroBackgroundColor = node.Value.Trim();

            node = doc.Root.Element("ContactCardBackgroudColor");
            retval.ContactCardBackgroudColor = node.Value.Trim();

            node = doc.Root.Element("CompanyBannerBackgroudColor");
            retval.CompanyBannerBackgroudColor = node.Value.Trim();

            node = doc.Root.Element("ReceptionBannerBackgroudColor");
            retval.ReceptionBannerBackgroudColor = node.Value.Trim();

            node = doc.Root.Element("CompanyLogoMargin");
            retval.CompanyLogoMargin = node.Value.Trim();

            node = doc.Root.Element("CompanyLogoGridMargin");
            retval.CompanyLogoGridMargin = node.Value.Trim();

            node = doc.Root.Element("MainScreenTitleFontSize");
            retval.MainScreenTitleFontSize = node.Value.Trim();

            node = doc.Root.Element("MultipleCompaniesLookUpScreenTitleFontSize");
            retval.MultipleCompaniesLookUpScreenTitleFontSize = node.Value.Trim();

            node = doc.Root.Element("MultipleCompaniesLookUpScreenTitleForeground");
            retval.MultipleCompaniesLookUpScreenTitleForeground = node.Value.Trim();

            node = doc.Root.Element("MultipleCompaniesLookUpScreenTitleBackGround");
            retval.MultipleCompaniesLookUpScreenTitleBackGround = node.Value.Trim();

            node = doc.Root.Element("FontFamily");
            retval.FontFamily = node.Value.Trim();

            node = doc.Root.Element("EnableMenuButtonBackgroundColor");
            retval.EnableMenuButtonBackgroundColor = node.Value.Trim();


            node = doc.Root.Element("DisableMenuButtonBackgroundColor");
            retval.DisableMenuButtonBackgroundColor = node.Value.Trim();

            node = doc.Root.Element("MenuButtonForgroundColor");
            retval.MenuButtonForgroundColor = node.Value.Trim();

            node = doc.Root.Element("ContactCardButtonBackgroundColor");
            retval.ContactCardButtonBackgroundColor = node.Value.Trim();

            node = doc.Root.Element("ContactCardButtonForgroundColor");
            retval.ContactCardButtonForgroundColor = node.Value.Trim();

            return retval;
        }
    }
}
