/*
 * Wraps the LexActivator licensing library for activation, genuineness checks and reading license
 * metadata, and adds a local exemption period kept in a data file. Each LexActivator method
 * returns a Tuple whose first item says whether it succeeded and whose second item is a message
 * for display or logging. Exceptions are caught and reported the same way rather than thrown.
 * verifyActivation and activateProductKey both set the product file and ID before acting, while
 * GetCustomFieldValue reads whatever product state earlier calls left. The exemption check works
 * with whole seconds since the Unix epoch, stored as text in the data file.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;

namespace GarreNex
{
    public class LicenseManager
    {
        static string recoveryURL = "http://recovery.vendor.example/recovery.txt";
        static string recoveryText = "RECOVERY_TEXT_PLACEHOLDER";

        /// <summary>
        /// Status codes compared against the values returned by IsLicenseGenuine and
        /// ActivateLicense.
        /// </summary>
        const int LA_OK = 0;
        const int LA_EXPIRED = 20;
        const int LA_SUSPENDED = 21;
        const int LA_GRACE_PERIOD_OVER = 22;

        /// <summary>
        /// Returns true only when the download succeeds and its text exactly equals recoveryText;
        /// any network or other exception gives false.
        /// </summary>
        public static bool checkIsRecoveryFileExist()
        {
            bool returnBool = true;
            try
            {
                using (var webClient = new System.Net.WebClient())
                {
                    string content = webClient.DownloadString(recoveryURL);
                
                    if (content.Equals(recoveryText) == true)
                        returnBool = true;
                    else 
                        returnBool = false;
                }
            }
            catch (Exception ex)
            {
                returnBool = false;
            }
            return returnBool;
            
        }

        public static Tuple<bool, string> verifyActivation(string ProductName, string ProductID, string LicenseProductDatPath)
        {
            int status;
            try
            {
                Cryptlex.LexActivator.SetProductFile(LicenseProductDatPath);
                Cryptlex.LexActivator.SetProductId(ProductID, Cryptlex.LexActivator.PermissionFlags.LA_USER); //no special permission
                // The key is read before the check so it can be put in the messages. If reading it
                // throws, the catch blocks report an error instead.
                string key = Cryptlex.LexActivator.GetLicenseKey();
                status = Cryptlex.LexActivator.IsLicenseGenuine();
                // Zero means genuine. Expired, suspended and grace-period-over each get a message
                // with the key, and every other code is reported as not activated.
                if (status == LA_OK)
                    return Tuple.Create<bool, string>(true, "Product Genuine : " + key);
                else if (status == LA_EXPIRED || status == LA_SUSPENDED ||
                    status == LA_GRACE_PERIOD_OVER)
                {
                    return Tuple.Create<bool, string>(false, "Product is genuinely activated, but license validity has status = " + status + ", LicenseKey = " + key);
                }
                else
                {
                    return Tuple.Create<bool, string>(false, "Product is not activated!, status code :" + status);
                }
            }
            catch (Cryptlex.LexActivatorException ex)
            {
                return Tuple.Create<bool, string>(false, "Error veryfying license, status code :" + ex);
            }
            catch (Exception ex)
            {
                return Tuple.Create<bool, string>(false, "Error veryfying license, status code :" + ex);
            }
        }

        public static Tuple<bool, string> activateProductKey(string licenseKey, string LicenseProductDatPath, string ProductID)
        {
            #region capability       
            int status;
            try
            {
                Cryptlex.LexActivator.SetProductFile(LicenseProductDatPath);
                Cryptlex.LexActivator.SetProductId(ProductID, Cryptlex.LexActivator.PermissionFlags.LA_USER);
                Cryptlex.LexActivator.SetLicenseKey(licenseKey);
                // Records this machine's host name with the activation.
                Cryptlex.LexActivator.SetActivationMetadata("COMPUTER_NAME", System.Net.Dns.GetHostName());
                status = Cryptlex.LexActivator.ActivateLicense();
                if (status == LA_OK)
                    return Tuple.Create<bool, string>(true, "License key is activated now : " + licenseKey);
                else if (status == LA_EXPIRED)
                    return Tuple.Create<bool, string>(false, "License already expired!");
                else if (status == LA_SUSPENDED)
                    return Tuple.Create<bool, string>(false, "License already suspended!");
                else
                    return Tuple.Create<bool, string>(false, "Error activating new license, status code: " + status);
            }
            catch (Cryptlex.LexActivatorException ex)
            {
                return Tuple.Create<bool, string>(false, "Error activating new license, status code :" + ex);
            }
            catch (Exception ex)
            {
                return Tuple.Create<bool, string>(false, "Error activating new license, status code :" + ex);
            }
            #endregion
        }

        /// <summary>
        /// On success, returns the metadata value in lower case, so comparisons with it should use
        /// lower-case text.
        /// </summary>
        public static Tuple<bool, string> GetCustomFieldValue(string CustomFieldCode)
        {
            #region capability
            try
            {
                string assignedSite = Cryptlex.LexActivator.GetLicenseMetadata(CustomFieldCode);
                return Tuple.Create<bool, string>(true, assignedSite.ToLower());
            }
            catch (Cryptlex.LexActivatorException er)
            {
                return Tuple.Create<bool, string>(false, "Could not get metadata: " + CustomFieldCode + ", Error Code: " + er);
            }
            catch (Exception er)
            {
                return Tuple.Create<bool, string>(false, "Could not get metadata: " + CustomFieldCode + ", Error Code: " + er);
            }
            #endregion

        }

        static string datfileName = "hlpro.dat";

        public static bool exemptryptlex()
        {
            // Seconds since the Unix epoch, cut to a whole number.
            UInt32 epoch_now = (UInt32)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            UInt32 expiry_epoch = getDATFileExpDate();
            // Integer division truncates toward zero. An expiry 1,000,000 seconds ahead gives 11
            // days, and one 200,000 seconds past gives -2, which is logged below as 2.
            long days_ago = ((long)expiry_epoch - epoch_now) / 86400;

            // Checked on the raw seconds, so an expiry less than a day past still returns false
            // even though days_ago is 0.
            if (expiry_epoch < epoch_now)
            {
                LoggingManager.log.Error(String.Format("Exempt license mode has been exceeded for {0} days. Please unblock firewall for outgoing server sync to api.cryptlex.com:443", -days_ago));
                return false;
            }
            LoggingManager.log.Info(String.Format("Exempt license mode : {0} days remaining", days_ago));
            return true;
        }
        /// <summary>
        /// Returns the stored expiry in epoch seconds. It first creates the folder and, when the
        /// file is missing, writes a value 180 days from now, so the first call on a machine starts
        /// the exemption period.
        /// </summary>
        static UInt32 getDATFileExpDate()
        {
            string directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            directoryPath = Path.Combine(directoryPath, ConfigurationManager.AppSettings["appName"]);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            string datFilePath = Path.Combine(directoryPath, datfileName);
            UInt32 exempt_duration = 0, epoch;
            string dat_to_write;
            DateTime d;
            TimeSpan t;
            string text;
            if (!File.Exists(datFilePath))
            {
                using (FileStream fs = File.Create(datFilePath))
                {
                    epoch = 0;
                    d = DateTime.UtcNow;
                    d = d.AddDays(180);
                    t = d.Subtract(new DateTime(1970, 1, 1));
                    epoch = (UInt32)t.TotalSeconds;
                    dat_to_write = epoch.ToString();
                    fs.Seek(0, SeekOrigin.Begin);
                    // The text is all ASCII digits, so its character count equals its byte count.
                    fs.Write(Encoding.ASCII.GetBytes(dat_to_write), 0, dat_to_write.Length);
                    exempt_duration = epoch;
                }
            }
            else
            {
                using (StreamReader sr = File.OpenText(datFilePath))
                {
                    
                    // Every line is parsed and the last one wins. An empty file leaves 0, which
                    // reads as long expired, and non-numeric text makes Convert.ToUInt32 throw out
                    // of this method.
                    while ((text = sr.ReadLine()) != null)
                    {
                        exempt_duration = Convert.ToUInt32(text);
                    }
                }
            }
            return exempt_duration;
        }

    }
}
