/*
 * Sets up licensing state for the application from an LC settings object. Initialize copies the
 * settings into static properties, then runs loadStart and StartBackground in that order. For a
 * one-time purchase, loadStart moves the supplied key file into a shared folder and makes sure a
 * marker file holding a GUID exists under LocalAppData. StartBackground starts a five-minute timer
 * whose ticks run a shared BackgroundWorker. The trial, key and activation queries return fixed
 * values.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace LorsaRix.Licensing
{
    public static class ILicense
    {   

        static String connectionString;
        public static Boolean KeyAvail;
        public static String KeyPath;

        private static BackgroundWorker backgroundWorker1;
        #region kernel32.dll functions

        [DllImport("kernel32.dll")]
        private static extern long GetVolumeInformation(
                                    string PathName,
                                    StringBuilder VolumeNameBuffer,
                                    UInt32 VolumeNameSize,
                                    ref UInt32 VolumeSerialNumber,
                                    ref UInt32 MaximumComponentLength,
                                    ref UInt32 FileSystemFlags,
                                    StringBuilder FileSystemNameBuffer,
                                    UInt32 FileSystemNameSize);
        #endregion
        internal static LC.LicensingType LicenseType { get; set; }
        internal static String OneTimeLicensePath { get; set; }
        internal static String Localfolder { get; set; }
        internal static String SchoolID { get; set; }
        internal static String LogoPath { get; set; }
        public static Boolean CheckIfSubIsActive { get; set; }
        internal static String ProductName { get; set; }
        internal static String BrandLogofile { get; set; }
        public static Int32 KType { get; set; }
        /// <summary>
        /// Values are read from lic once, so changing lic afterwards does not affect ILicense. Call
        /// this before any other member, because the tick handler relies on the worker that
        /// StartBackground creates.
        /// </summary>
        public static void Initialize(LC lic)
        {
            ProductName = lic.ProductName;
            LicenseType = lic.LicenseType;
            KeyAvail = lic.GetKeyFromFile;
            KeyPath = lic.KeyPath;
            LogoPath = lic.LogoPath;
            CheckIfSubIsActive = lic.CheckIfSubIsActive;
            KType = lic.KeyType;
            BrandLogofile = lic.BrandLogoFilePath;
            if (LicenseType == LC.LicensingType.OneTimePurchase)
            {
                // Only the file name of KeyPath is kept. For example, a KeyPath of D:\in\app.key
                // becomes app.key inside lic.OneTimeDirectoryPath.
                OneTimeLicensePath = Path.Combine(lic.OneTimeDirectoryPath, Path.GetFileName(KeyPath));
            }

            loadStart();
            StartBackground();
        }
        public static Boolean Branded = false;
        static Boolean _running = false;
        /// <summary>
        /// The worker must be created before the timer starts, because MyTim_Tick dereferences
        /// backgroundWorker1. This Timer comes from Windows Forms, so ticks are raised through the
        /// calling thread's message loop.
        /// </summary>
        static void StartBackground()
        {
            Timer tmr = new Timer();

            tmr.Interval = 300000; //5 mins
            tmr.Tick += MyTim_Tick;

            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.WorkerSupportsCancellation = true;

            tmr.Start(); // start the timer
        }


        static void loadStart()
        {
            switch (LicenseType)
            {

                default:
                    break;
                // Moving the key (rather than copying it) removes it from KeyPath. Any existing
                // file at the destination is deleted first, because File.Move fails when the
                // target exists.
                case LC.LicensingType.OneTimePurchase:
                    try
                    {
                        if (KeyAvail)
                        {
                            if (File.Exists(KeyPath))
                            {
                                if (File.Exists(OneTimeLicensePath))
                                {
                                    File.Delete(OneTimeLicensePath);
                                }
                                File.Move(KeyPath, OneTimeLicensePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        String mesg = ex.Message;
                    }

                    break;

            }
            // Runs for every licensing type, after the switch.
            String AppDfolder = Environment.GetEnvironmentVariable("LocalAppData");
            String LicenseFile = Path.Combine(AppDfolder, "Microsoft", "_01");
            // The GUID is written only when the file is missing, so the same value stays across
            // runs. WriteAllText throws if the parent folder does not exist.
            if (!File.Exists(LicenseFile))
            {
                File.WriteAllText(LicenseFile, Guid.NewGuid().ToString());
            }

        }

        private static void MyTim_Tick(object sender, EventArgs e)
        {
            // Skipping the tick while the worker is busy stops overlapping runs, because
            // RunWorkerAsync throws on a busy worker.
            if (!backgroundWorker1.IsBusy)
            {
                backgroundWorker1.RunWorkerAsync();
            }
        }



        /// <summary>
        /// Returns true only when the response stream opens. Any exception, such as a DNS, network
        /// or HTTP error, yields false.
        /// </summary>
        internal static Boolean InternetAvailable()
        {
            try
            {
                using (var client = new WebClient())
                {
                    using (var stream = client.OpenRead("http://www.google.com/"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }


        private static Boolean getTRIAL2()
        {
            return true;
        }
        /// <summary>
        /// Returns true if it's a trial license
        /// </summary>
        internal static Boolean getTRIAL()
        {
            return true;
        }

        internal static System.Data.DataTable getActiveKeyDetails()
        {
            return null;
        }

        internal static System.Data.DataTable getActiveKeyUnits()
        {
            return null;
        }


        internal static Boolean addKey(String key, String installDate, String expireDate, Int32 days, Int32 feature, String limitz, String schoolID)
        {
            return true;
        }


        internal static Boolean activateKey(String key)
        {
            return true;
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose an unused loopback port. The listener is stopped
        /// right away, so only the port number is returned.
        /// </summary>
        private static int FreeTcpPort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static HttpListener listener = null;
        static Process browserProcess = null;
        static String webAddrress = "http://vendor.example/";



    }

    public class LC
    {
        public enum LicensingType
        {
            OneTimePurchase,
            PerPPCPurchase
        }

        public string ProductName { get; set; }
        public string LocalFolder { get; set; }
        public string BrandLogoFilePath { get; set; }
        public bool GetKeyFromFile { get; set; }
        public string KeyPath { get; set; }
        public LicensingType LicenseType { get; set; }
        public string LogoPath { get; set; }
        public bool CheckIfSubIsActive { get; set; }
        public int KeyType { get; set; }

        /// <summary>
        /// Each new LC defaults to the machine-wide CommonApplicationData folder, which is where
        /// one-time keys are moved.
        /// </summary>
        public string OneTimeDirectoryPath { get; set; }=Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
    }
}
