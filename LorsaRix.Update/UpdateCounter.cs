/*
 * Plain record of eight string fields about a machine, license, school, product, two versions and
 * license status; each starts empty, so readers see null only if a caller sets it.
 */
using System;

namespace LorsaRix.Update
{
    public class UpdateCounter
    {
        public string PCname { get; set; } = String.Empty;
        public string LicenseID { get; set; } = String.Empty;
        public string Schoolname { get; set; } = String.Empty;
        public string ProductName { get; set; } = String.Empty;
        public string PreviousVersion { get; set; } = String.Empty;
        public string NewVersion { get; set; } = String.Empty;
        public string LicenseStatus { get; set; } = String.Empty;
        public string SchoolID { get; set; } = String.Empty;
    }

}
