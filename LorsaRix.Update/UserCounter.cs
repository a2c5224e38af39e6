/*
 * Plain record of five string fields about a machine, product, version, user and license status,
 * each starting empty instead of null.
 */
using System;

namespace LorsaRix.Update
{
    public class UserCounter
    {
        public string MachineID { get; set; } = String.Empty;
        public string ProductID { get; set; } = String.Empty;
        public string ProductVersion { get; set; }  = String.Empty;
        public string UserDetails { get; set; } = String.Empty;
        public string LicenseStatus { get; set; } = String.Empty;

    }

}
