/*
 * Holds the plain data shapes that the licensing code passes around: a license check response,
 * school details, license and branding records, and a per-machine usage record. None of them has
 * behaviour; they only carry properties.
 */
namespace LorsaRix.Licensing
{
    #region Interfaces
    public class mLicenseResponse
    {
        /// <summary>
        /// SUB is 1 and LIFE is 2, so no member has the default value 0. KeyType itself is stored
        /// as a string.
        /// </summary>
        public enum LicenseKeyType
        {
            SUB = 1,
            LIFE = 2,
        }

        public enum StatusT
        {
            /// <summary>
            /// ACTIVE and USED are 0, so a newly constructed response reports Status ACTIVE and
            /// KeyUsage USED until they are set.
            /// </summary>
            ACTIVE = 0,
            NEW = 1,
        }

        public enum Usage
        {
            USED = 0,
            UNUSED = 1
        }

        public string Username { get; set; }
        public string ResponseText { get; set; }
        public bool Valid { get; set; }
        public Usage KeyUsage { get; set; }
        public string KeyType { get; set; }
        public StatusT Status { get; set; }
        public int Feature { get; set; }

        public int InstallUsed { get; set; }
        
    }

    public class SchoolAppDetails
    {
        public string SchoolName { get; set; }
        public string SchoolID { get; set; }
        public string SchoolDetails { get; set; }
        public string DisplayUserName { get; set; }
    }

    public class mLicense
    {
        public string Schoolname { get; set; }
        public string ProductType { get; set; }
        public string SchoolDetails { get; set; }
        public string Feature { get; set; }
        public string SchoolID { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// InstallNo is numeric, while SchoolInstallNo is kept as text.
        /// </summary>
        public int InstallNo { get; set; }
        public string SchoolInstallNo { get; set; }
    }

    public class mLicenseDetail
    {
        public string BrandName { get; set; }
        /// <summary>
        /// Holds the per-brand display and contact settings, together with a flag that says whether
        /// verification is done online.
        /// </summary>
        public bool VerifyOnline { get; set; }
        public string ProductName { get; set; }
        public string BrandContact { get; set; }
        public string BrandEmail { get; set; }
        public string Logo { get; set; }
        public string Email { get; set; }
        public string UIColor { get; set; }
        public string Feature { get; set; }
        public string SchoolInstallNo { get; set; }
        public int InstallNo { get; set; }
    }

    /// <summary>
    /// Every property starts as an empty string, so a new instance never holds null until a caller
    /// assigns it.
    /// </summary>
    public class UserCounter
    {
        public string Schoolname { get; set; } = string.Empty;

        public string PCname { get; set; } = string.Empty;

        public string MachineID { get; set; } = string.Empty;

        public string ProductID { get; set; } = string.Empty;

        public string ProductVersion { get; set; } = string.Empty;

        public string UserDetails { get; set; } = string.Empty;

        public string LicenseStatus { get; set; } = string.Empty;
    }

    #endregion
}
