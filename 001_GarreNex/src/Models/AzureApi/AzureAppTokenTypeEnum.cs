namespace GarreNex.Models.AzureApi
{
    /// <summary>Which Azure app (and so which app token) the kiosk's settings need.</summary>
    public enum AzureAppTokenTypeEnum
    {
        /// <summary>No app token is needed.</summary>
        None = 0,
        /// <summary>Calling only, no Graph token: the same value as None.</summary>
        ACSCallingOnly_OnlyACSUser = None,
        /// <summary>Registration with access to all SharePoint sites.</summary>
        GarreNexRegFull,
        /// <summary>Registration limited to the selected SharePoint site.</summary>
        GarreNexRegLimitCollection,
        /// <summary>Directory lookup in Teams, and the contacts' user ids.</summary>
        GarreNexLookUp_ACSUser_Directory,
        /// <summary>Only the contacts' user ids.</summary>
        GarreNexLookUp_OnlyACSUser,
        When_Communication_Service_Identity
    }
}
