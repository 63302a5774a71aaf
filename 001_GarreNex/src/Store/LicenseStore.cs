/*
 * Decides whether the application may run and reports the outcome through onLicenseCompleted.
 * After an optional delay, verifyLicense tries its checks in order and stops at the first that
 * settles the result: a downloaded recovery text that matches, a username in an exempt domain
 * list, a trial flow when the configured key is the trial key, an existing genuine activation of
 * the configured key, and finally a fresh activation of that key. The trial and key paths use the
 * Cryptlex LexActivator library and set LicenseKey on success. GetCustomFieldValue reads license
 * metadata through the same library state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarreNex.Utils;

namespace GarreNex.Store
{
    public class LicenseStore
    {
        private string _username;
        private string _settingLicenseKey;
        private string _productID;
        private string _productDatPath;
        private readonly string recoveryURL = "http://recovery.vendor-one.example/recovery.txt";
        /// <summary>
        /// checkIsRecoveryFileExist passes only when the downloaded text equals this value exactly.
        /// </summary>
        private readonly string recoveryText = $"RECOVERY_TEXT_PLACEHOLDER";
        private readonly string datfileName = "hlpro.dat";
        /// <summary>
        /// Compared to the configured key without regard to case, so "Trial" and "TRIAL" both
        /// select the trial path.
        /// </summary>
        private readonly string trialKey = "trial";
        /// <summary>
        /// Compared without regard to case against the text after the first '@' of the login
        /// username.
        /// </summary>
        private readonly List<string> DList = new List<string>()
        {
            "ministry-one.example",
            "tenant-two.example",
            "buildco-de.example",
            "buildco-biz.example",
            "buildco-eu.example"
        };

        #region Properties

        /// <summary>
        /// Set only by the trial and key activation paths; when the recovery check or the domain
        /// check grants access, it keeps its previous value.
        /// </summary>
        public string LicenseKey { get; set; }

        #endregion Properties

        #region Events

        /// <summary>
        /// Carries a success flag and a message that is empty on success. Each verifyLicense call
        /// that runs to its end raises it exactly once.
        /// </summary>
        public event Action<bool, string>? onLicenseCompleted;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Only stores its arguments; no network or license calls happen until verifyLicense runs.
        /// </summary>
        public LicenseStore(string loginUsername, string licenseKey, string productID, string productDatPath)
        {
            this._username = loginUsername;
            this._settingLicenseKey = licenseKey;
            this._productID = productID;
            this._productDatPath = productDatPath;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// A dueTime of zero or less skips the wait, and the checks run at once.
        /// </summary>
        public async Task verifyLicense(TimeSpan dueTime)
        {
            if (dueTime > TimeSpan.Zero)
                await Task.Delay(dueTime);

            // This network check runs first, so a matching recovery file grants access before any
            // user or license check.
            if (checkIsRecoveryFileExist())
            {
                onLicenseCompleted?.Invoke(true, string.Empty);
                return;
            }

            if (isPreservedDomainAccount(_username))
            {
                onLicenseCompleted?.Invoke(true, string.Empty);
                return;
            }

            if (_settingLicenseKey.Equals(trialKey, StringComparison.InvariantCultureIgnoreCase))
            {
                var result = verifyTrial();
                onLicenseCompleted?.Invoke(result.Item1, result.Item2);
                return;
            }

            // An existing genuine activation is checked first, so a machine that is already
            // activated is not activated again.
            if (verifyActivation(_productID, _productDatPath, _settingLicenseKey))
            {
                onLicenseCompleted?.Invoke(true, string.Empty);
                return;
            }

            // Reached whenever verifyActivation returns false for any reason, including a genuine
            // activation of a different key.
            var acResult = activateProductKey(_settingLicenseKey, _productDatPath, _productID);
            onLicenseCompleted?.Invoke(acResult.Item1, acResult.Item2);
            return;
        }

        private bool isPreservedDomainAccount(string Username)
        {
            string[] words = Username.Split('@');
            return words.Count() > 1 && DList.Any(d => d.ToLower() == words[1].ToLower());
        }

        private Tuple<bool, string> verifyTrial()
        {
            try
            {
                var trialStatus = Cryptlex.LexActivator.IsTrialGenuine();

                if (trialStatus == Cryptlex.LexStatusCodes.LA_OK)
                {
                    uint expDate = Cryptlex.LexActivator.GetTrialExpiryDate();
                    // Seconds since the Unix epoch, the same unit as the expiry value, truncated
                    // to uint.
                    uint currentUtcTime = (uint)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
                    // Integer division rounds down whole days. An expiry 1,000,000 seconds away
                    // gives 11, because 11 × 86,400 = 950,400.
                    var daysLeft = (expDate - currentUtcTime) / 86400;
                    LicenseKey = trialKey;

                    LoggingManager.log.Info($"Trial days left {daysLeft}");

                    return new Tuple<bool, string>(true, string.Empty);
                }
                // An expired trial fails at once. Any other status that is not OK falls through to
                // a new trial activation.
                if (Cryptlex.LexStatusCodes.LA_TRIAL_EXPIRED == trialStatus)
                    return new Tuple<bool, string>(false, $"Trial product is already expired. Please buy a license to continue using ${DataValues.AppName}");


                return activateTrial();
            }
            catch (Cryptlex.LexActivatorException ex)
            {
                // Only a fingerprint error leads to a new trial activation; other library errors
                // fail with the full exception text.
                if (ex.Message.ToLower().Contains("machine fingerprint"))
                {
                    LoggingManager.log.Info("Trying to re-activate trial after getting error from " + ex.Message);
                    return activateTrial();
                }
                return new Tuple<bool, string>(false, "Faied to verify trial : " + ex.ToString());
            }
            catch (Exception ex)
            {
                return new Tuple<bool, string>(false, "Faied to verify trial : " + ex.ToString());
            }
        }

        private Tuple<bool, string> activateTrial()
        {
            // The host name is set before ActivateTrial so that it goes with this activation
            // request.
            Cryptlex.LexActivator.SetTrialActivationMetadata("COMPUTER_NAME", System.Net.Dns.GetHostName());
            var trialActivationStatus = Cryptlex.LexActivator.ActivateTrial();

            if (trialActivationStatus == Cryptlex.LexStatusCodes.LA_OK)
            {
                LicenseKey = trialKey;
                LoggingManager.log.Info("Product trial activated successfully! Trial version will be expired in 14 days");
                return new Tuple<bool, string>(true, string.Empty);
            }
            if (Cryptlex.LexStatusCodes.LA_TRIAL_EXPIRED == trialActivationStatus)
                return new Tuple<bool, string>(false, $"Trial product is already expired. Please buy a license to continue using ${DataValues.AppName}");

            return new Tuple<bool, string>(false, $"Product trial activation failed: status = {trialActivationStatus}");
        }

        /// <summary>
        /// Returns true only when the download succeeds and the body equals recoveryText exactly;
        /// any error, such as no network or an unreachable host, gives false. The initial true is
        /// always overwritten.
        /// </summary>
        private bool checkIsRecoveryFileExist()
        {
            bool result = true;
            try
            {
                // Create a new WebClient instance.
                using (System.Net.WebClient myWebClient = new System.Net.WebClient())
                {
                    if (myWebClient.DownloadString(recoveryURL).Equals(recoveryText))
                        result = true;
                    else
                        result = false;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The product file and product id are set before any other call in the library. The stored
        /// key is read before the genuineness check, and any exception, such as there being no
        /// stored key, ends in false.
        /// </summary>
        private bool verifyActivation(string ProductID, string LicenseProductDatPath, string settingLicenseKey)
        {
            try
            {
                Cryptlex.LexActivator.SetProductFile(LicenseProductDatPath);
                Cryptlex.LexActivator.SetProductId(ProductID, Cryptlex.LexActivator.PermissionFlags.LA_USER);
                var licenseKey = Cryptlex.LexActivator.GetLicenseKey();
                var status = Cryptlex.LexActivator.IsLicenseGenuine();
                if (status == Cryptlex.LexStatusCodes.LA_OK)
                {
                    // A genuine activation counts only when its key matches the configured key
                    // without regard to case; otherwise verifyLicense goes on to activate the
                    // configured key.
                    if (licenseKey.Equals(settingLicenseKey, StringComparison.InvariantCultureIgnoreCase))
                    {
                        LicenseKey = licenseKey;
                        LoggingManager.log.Info("Product Genuine");
                        return true;
                    }
                    else
                    {
                        LoggingManager.log.Error("Product is Genuine, but LicenseKey does not match the setting file LicenseKey!");
                        return false;
                    }
                }
                else if (status == Cryptlex.LexStatusCodes.LA_EXPIRED ||
                             status == Cryptlex.LexStatusCodes.LA_SUSPENDED || status == Cryptlex.LexStatusCodes.LA_GRACE_PERIOD_OVER)
                {
                    LoggingManager.log.Error("Product is genuinely activated, but license validity has status = " + status);
                    return false;
                }
                else
                {
                    LoggingManager.log.Error("Product is not activated!, status code :" + status);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error("Error veryfying license, status code :" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Uses the same setup order as verifyActivation, then sets the key and host name metadata
        /// before ActivateLicense. Expired and suspended keys each get their own message, and other
        /// statuses report the raw code.
        /// </summary>
        private Tuple<bool, string> activateProductKey(string licenseKey, string LicenseProductDatPath, string ProductID)
        {
            try
            {
                Cryptlex.LexActivator.SetProductFile(LicenseProductDatPath);
                Cryptlex.LexActivator.SetProductId(ProductID, Cryptlex.LexActivator.PermissionFlags.LA_USER);
                Cryptlex.LexActivator.SetLicenseKey(licenseKey);
                Cryptlex.LexActivator.SetActivationMetadata("COMPUTER_NAME", System.Net.Dns.GetHostName());
                var status = Cryptlex.LexActivator.ActivateLicense();
                if (status == Cryptlex.LexStatusCodes.LA_OK)
                {
                    LicenseKey = licenseKey;
                    LoggingManager.log.Info("License key is activated now");
                    return new Tuple<bool, string>(true, string.Empty);
                }
                else if (status == Cryptlex.LexStatusCodes.LA_EXPIRED)
                    return new Tuple<bool, string>(false, "License already expired!");
                else if (status == Cryptlex.LexStatusCodes.LA_SUSPENDED)
                    return new Tuple<bool, string>(false, "License already suspended!");
                else
                    return new Tuple<bool, string>(false, "Error activating new license, status code: " + status);
            }
            catch (Exception ex)
            {
                return new Tuple<bool, string>(false, "Error activating new license, status code :" + ex.ToString());
            }
        }

        /// <summary>
        /// Relies on the product and license already set by an earlier verification. On success the
        /// value is lowercased, so "Gold" comes back as "gold"; on failure the flag is false and
        /// the text holds the error.
        /// </summary>
        public Tuple<bool, string> GetCustomFieldValue(string CustomFieldCode)
        {
            try
            {
                string value = Cryptlex.LexActivator.GetLicenseMetadata(CustomFieldCode);
                return new Tuple<bool, string>(true, value.ToLower());
            }
            catch (Cryptlex.LexActivatorException ex)
            {
                return new Tuple<bool, string>(false,  "Could not get metadata: " + CustomFieldCode + ", Error Code: " + ex.ToString());
            }
            catch (Exception ex)
            {
                return new Tuple<bool, string>(false,  "Could not get metadata: " + CustomFieldCode + ", Error Code: " + ex.ToString());
            }
        }

        private bool exemptryptlex()
        {
            uint utcNow = (uint)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            uint ExpDate = getDATFileExpDate();
            var dayLeft = ((long)ExpDate - utcNow) / 86400;
            if (dayLeft < 0)
            {
                LoggingManager.log.Error($"Exempt license mode has been exceeded for {-dayLeft} days. Please unblock firewall for outgoing server sync to api.cryptlex.com:443");
                return false;
            }
            else
            {
                LoggingManager.log.Info($"Exempt license mode : {dayLeft} days remaining");
                return true;
            }
        }

        private uint getDATFileExpDate()
        {
            var dirPath = Utils.DataValues.ProgramDataFilePath;
            if (!System.IO.Directory.Exists(dirPath))
                System.IO.Directory.CreateDirectory(dirPath);

            var filePath = System.IO.Path.Combine(dirPath, datfileName);
            uint expDate;
            if (!System.IO.File.Exists(filePath))
            {
                using (var fs = System.IO.File.Create(filePath))
                {
                    expDate = 0;
                    DateTime ExpDateTime = DateTime.UtcNow;
                    ExpDateTime = ExpDateTime.AddDays(180);
                    var timeSpan = ExpDateTime.Subtract(new DateTime(1970, 1, 1));
                    expDate = (uint)timeSpan.TotalSeconds;
                    var strExpDate = expDate.ToString();

                    fs.Seek(0, System.IO.SeekOrigin.Begin);
                    fs.Write(System.Text.Encoding.ASCII.GetBytes(strExpDate), 0, strExpDate.Length);
                    return expDate;
                }
            }
            else
            {
                using (StreamReader sr = System.IO.File.OpenText(filePath))
                {
                    string line = "";
                    uint uintValue = 0;
                    while ((line = sr.ReadLine()) != null)
                    {
                        uintValue = Convert.ToUInt32(line);
                    }
                    expDate = uintValue;
                    return expDate;
                }
            }
        }

        #endregion Public Methods
    }
}
