/*
 * Checks that licence initialization writes its seed file only once, under a fresh local app data
 * folder, and keeps it across a second call. It also checks that a one-time-purchase key read from
 * a file is moved from its original path into the configured licence folder under the same name.
 */
using System.IO;
using LorsaRix.Licensing;
using Xunit;

namespace LorsaRix.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void Initialize_WritesSeedOnce_AndMovesOneTimeKeyIntoItsFolder()
        {
            string localAppData = Helpers.NewLocalAppData();
            string program = Helpers.NewFolder();
            string licenceFolder = Helpers.NewFolder();
            string keyPath = Path.Combine(program, "Product.key");
            File.WriteAllText(keyPath, "KEY-CONTENT");
            var lc = new LC
            {
                ProductName = "Product",
                LicenseType = LC.LicensingType.OneTimePurchase,
                GetKeyFromFile = true,
                KeyPath = keyPath,
                OneTimeDirectoryPath = licenceFolder
            };

            ILicense.Initialize(lc);
            string seedFile = Path.Combine(localAppData, "Microsoft", "_01");
            string seed = File.ReadAllText(seedFile);
            // The second call must leave the seed unchanged and must not fail now that the key
            // file has already moved.
            ILicense.Initialize(lc);

            Assert.Equal(36, seed.Length);
            Assert.Equal(seed, File.ReadAllText(seedFile));
            Assert.False(File.Exists(keyPath));
            Assert.Equal("KEY-CONTENT", File.ReadAllText(Path.Combine(licenceFolder, "Product.key")));
        }
    }
}
