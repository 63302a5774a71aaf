namespace GarreNex.Models
{
    /// <summary>Specifies the location of all the Lisa directories</summary>
    public enum DirectorySourceEnum
    {
        /// <summary>All directories are housed in the Azure Teams Directories</summary>
        Teams = 1,
        /// <summary>Lisa manages her own local directories</summary>
        Local = 2,
    }
    /// <summary>
    /// Supplies home page button layouts looked up by property name.
    /// </summary>
    public interface IButtonLayoutService
    {
        void isAnyElementHasNullOrEmpty();
        HomePageButtonLayout getLayoutObject(string buttonPropertyName);
    }
    /// <summary>Determines whether and where pre-registration from occurs during visitor sign-in</summary>
    public enum PreRegisterListEnum
    {
        /// <summary>Pre-Registration is not performed</summary>
        False = 0,
        /// <summary>The system determines if the visitor is on a pre-registration list based on the email address gathered during registration</summary>
        FromTenant = 1,
        /// <summary>It is assumed the visitor is expected and they are admitted with no futher registration required.  This option requires the visitor SignIn by scanning a valide QRCode</summary>
        FromQR = 2,
    }
    /// <summary>Defines what kind of field will be displayed</summary>
    public enum RegistrationFieldTypeEnum
    {
        /// <summary>
        /// Zero is the default for an unset field of this type, so an uninitialised value reads as
        /// None.
        /// </summary>
        None = 0,
        Textbox = 1,
        Email = 2,
        Document = 3,
        DirLookup = 4,
    }
}
