/*
 * Checks that LicenseStore refuses both a key and a trial when no licence server answers,
 * reporting each refusal through onLicenseCompleted.
 */
using System;
using System.Threading.Tasks;
using GarreNex.Store;
using GarreNex.Utils;
using Xunit;

namespace GarreNex.Tests
{
    public class LicenseStoreTests
    {
        /// <summary>
        /// The result starts as (true, ""), so if the callback never fires, the false assertions
        /// fail.
        /// </summary>
        static async Task<(bool, string)> Verify(string login, string key)
        {
            var store = new LicenseStore(login, key, DataValues.cryptlex_productID, "product.dat");
            (bool, string) result = (true, "");
            store.onLicenseCompleted += (ok, message) => result = (ok, message);
            await store.verifyLicense(TimeSpan.Zero);
            // A refused activation leaves no licence key stored.
            Assert.Null(store.LicenseKey);
            return result;
        }

        [Fact]
        public async Task WithoutALicenceServerBothAKeyAndATrialAreRefused()
        {
            var (ok, message) = await Verify("kiosk@reception-demo.example", "ABCD-1234");
            Assert.False(ok);
            Assert.StartsWith("Error activating new license", message);

            (ok, message) = await Verify("kiosk@reception-demo.example", "trial");
            Assert.False(ok);
            Assert.StartsWith("Product trial activation failed", message);
        }
    }
}
