using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LorsaRix.Licensing;
using LorsaRix.Update;

namespace Example
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string keyPath = Path.Combine(Application.StartupPath, "Example.key");
            ILicense.Initialize(new LC
            {
                ProductName = "Example",
                LicenseType = LC.LicensingType.OneTimePurchase,
                GetKeyFromFile = File.Exists(keyPath),
                KeyPath = keyPath
            });

            IUpdate.getLicenseStatus += (sender, args) => new UpdateCounter
            {
                ProductName = "Example",
                LicenseStatus = ILicense.KeyAvail ? "Key from file" : "No key file"
            };
            IUpdate.InitializeUpdate(new UpdateSetting
            {
                AppName = "Example",
                ProductID = "Example",
                AppVersion = Assembly.GetExecutingAssembly().GetName().Version
            });

            Application.Run(new MainForm());
        }
    }
}
