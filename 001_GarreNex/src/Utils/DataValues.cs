/*
 * Holds the program's shared values: file and folder names, backend addresses and port, client
 * identifiers, status texts, the mapping from registration field type names to
 * RegistrationFieldTypeEnum, and paths under the machine-wide data folder. Everything is static
 * and is set when the type first initializes. The three public fields for a process and its
 * streams can be written by any code and start out null.
 */
using GarreNex.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;


namespace GarreNex.Utils
{
    public static class DataValues
    {
        /// <summary>
        /// These are writable statics shared by every caller; they start as null, and nothing in
        /// this class assigns them.
        /// </summary>
        public static Process dymoProcess;
        public static StreamWriter dymoInputStream;
        public static StreamReader dymoOutputStream;

        public static readonly string SettingsFileName = "settings.xml";
        public static readonly string InterfaceFileName = "interface.xml";
        public static readonly string AppName = "GarreNexV4";
        public static readonly string debugFileToCopyFolder = "FilesToInstall";
        public static readonly string prefixEncryptedOutput = "encryted_";
        public static readonly string logFoldername = "logs";
        public static readonly string cacheMsal = "cache";
        public static readonly string LocalDirLookUpFileName = "localDirectory.xml";
        /// <summary>
        /// The backend's addresses. GARRENEX_TOKEN_EXCHANGE_URL, GARRENEX_MQTT_HOST and GARRENEX_MQTT_PORT
        /// can point them elsewhere, such as a stand-in on this machine.
        /// </summary>
        public static readonly string exchangeTokenRestUrl = Environment.GetEnvironmentVariable("GARRENEX_TOKEN_EXCHANGE_URL") ?? "https://backend.example/api/acsToken";
        /// <summary>
        /// Unlike the addresses around it, this one can't be changed by an environment variable.
        /// </summary>
        public static readonly string chatSubscriptionWebhook =  "https://backend.example/api/ChatNotification";
        public static readonly string mqttHostname = Environment.GetEnvironmentVariable("GARRENEX_MQTT_HOST") ?? "mqtt-broker.example";
        /// <summary>
        /// TryParse fails on a missing, empty or non-numeric value, and on anything outside the
        /// short range such as "70000"; each such case falls back to 8883, while "1883" gives 1883.
        /// </summary>
        public static readonly short mqttPort = short.TryParse(Environment.GetEnvironmentVariable("GARRENEX_MQTT_PORT"), out short port) ? port : (short)8883;

        public static readonly string clientID_App_fullPerm_AllSites = "<CLIENT_ID_APP_FULLPERM_ALLSITES>";
        public static readonly string clientID_App_dirLookUp = "<CLIENT_ID_APP_DIRLOOKUP>";
        public static readonly string clientID_App_fullPerm_SiteSelected = "<CLIENT_ID_APP_FULLPERM_SITESELECTED>";
        public static readonly string clientID_Delegate_ACSCall_Chat = "<CLIENT_ID_DELEGATE_ACSCALL_CHAT>";
        public static readonly string clientID_Delegate_ACSCall_NoChat = "<CLIENT_ID_DELEGATE_ACSCALL_NOCHAT>";
        public static readonly string clientID_App_userLookUp = "<CLIENT_ID_APP_USERLOOKUP>";

        public static readonly string clientSecret_App_fullPerm_AllSites = "<CLIENT_SECRET_APP_FULLPERM_ALLSITES>";

        public static readonly string cryptlex_productID = "<CRYPTLEX_PRODUCT_ID>";
        public static readonly string update_token_id_text = "Connecting service...";

        public static readonly string startFetching = "startFetching";
        public static readonly string errorFetching = "Error Fetching";

        public static readonly string fnameRegisField = "FirstName";
        public static readonly string lnameRegisField = "LastName";
        public static readonly string emailRegisField = "Email";

        /// <summary>
        /// Keys are matched with the default case-sensitive comparer, so "Textbox" finds nothing.
        /// The field is readonly, but entries in the dictionary can still be added or removed.
        /// </summary>
        public static readonly Dictionary<string, RegistrationFieldTypeEnum> RegistrationFieldPairValue = new Dictionary<string, RegistrationFieldTypeEnum>() {
            { "textbox", RegistrationFieldTypeEnum.Textbox },
            { "document", RegistrationFieldTypeEnum.Document },
            { "dirLookup", RegistrationFieldTypeEnum.DirLookup },
            { "email", RegistrationFieldTypeEnum.Email }
        };
    

        /// <summary>
        /// CommonApplicationData is machine-wide (for example C:\ProgramData\GarreNexV4), so all
        /// Windows users share these files. The value is fixed when the type initializes.
        /// </summary>
        private static string _programDataFilePath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    AppName);

        /// <summary>
        /// Static initializers run in text order, so AppName is already set when
        /// _programDataFilePath combines it. Moving that field above AppName would pass null to
        /// Path.Combine and fail the whole type's initialization.
        /// </summary>
        public static string ProgramDataFilePath
        {
            get
            {
                return _programDataFilePath;
            }
        }

        /// <summary>
        /// Built from the fixed base each time it is read, e.g.
        /// C:\ProgramData\GarreNexV4\settings.xml.
        /// </summary>
        public static string SettingsFilePath
        { 
            get 
            { 
                return Path.Combine(_programDataFilePath,SettingsFileName); 
            }
        }

        /// <summary>
        /// Like SettingsFilePath, this path is rebuilt from the fixed base on each read, e.g.
        /// C:\ProgramData\GarreNexV4\interface.xml.
        /// </summary>
        public static string InterfaceFilePath
        {
            get
            {
                return Path.Combine(_programDataFilePath, InterfaceFileName);
            }
        }

        public static string LocalDirLookUpFilePath
        {
            get
            {
                return Path.Combine(_programDataFilePath, LocalDirLookUpFileName);
            }
        }
    }
}
