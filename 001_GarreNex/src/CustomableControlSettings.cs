/*
 * Extends AppSettings with appearance values for colours, margins, font sizes and font family,
 * each kept as the raw string that InterfaceManager.Read takes from the interface XML.
 */
namespace GarreNex
{
    public class CustomableControlSettings : AppSettings
    {
        /// <summary>
        /// All values stay strings and nothing here parses or checks them, so converting them to
        /// brushes, thicknesses or sizes is left to whatever consumes them.
        /// </summary>
        public string MenuBackgroundColor { get; set; }
        public string VideoIntroBackgroundColor { get; set; }
        public string ContactCardBackgroudColor { get; set; }
        public string CompanyBannerBackgroudColor { get; set; }
        public string ReceptionBannerBackgroudColor { get; set; }
        public string CompanyLogoMargin { get; set; }
        public string CompanyLogoGridMargin { get; set; }
        public string MainScreenTitleFontSize { get; set; }
        public string MultipleCompaniesLookUpScreenTitleFontSize { get; set; }
        public string MultipleCompaniesLookUpScreenTitleForeground { get; set; }
        public string MultipleCompaniesLookUpScreenTitleBackGround { get; set; }
        public string FontFamily { get; set; }
        public string EnableMenuButtonBackgroundColor { get; set; }
        public string DisableMenuButtonBackgroundColor { get; set; }
        public string MenuButtonForgroundColor { get; set; }
        public string ContactCardButtonBackgroundColor { get; set; }
        public string ContactCardButtonForgroundColor { get; set; }
    }
}
