/*
 * Holds the metadata of one uploaded update file and compares such records. The comparer treats
 * two records as the same file when their paths match and their modification times agree to the
 * whole second. Hashing uses only the path, which stays consistent with Equals because equal
 * records always share a path.
 */
using System;
using System.Collections.Generic;

namespace LorsaRix.Update
{
    public class UpdateFile
    {
        public int id { get; set; }
        public DateTime UploadDate { get; set; }
        public string ProductID { get; set; }
        public string FileNamePath { get; set; }
        public DateTime ModificationDate { get; set; }
        public long Size { get; set; }
        public string Link { get; set; }

        public string FileVersion { get; set; }

    }

    public class UpdateFileComparer : IEqualityComparer<UpdateFile>
    {

        public int GetHashCode(UpdateFile co)
        {
            if (co == null)
            {
                return 0;
            }
            return
                co.FileNamePath.GetHashCode();
        }

        public bool Equals(UpdateFile x1, UpdateFile x2)
        {
            //Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(x1, x2)) return true;

            //Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(x1, null) || Object.ReferenceEquals(x2, null))
                return false;

            // Rebuilding from components drops sub-second ticks, so 10:15:30.250 and 10:15:30.900
            // both become 10:15:30 and compare equal.
            DateTime dt1 = new DateTime(x1.ModificationDate.Year, x1.ModificationDate.Month, x1.ModificationDate.Day, x1.ModificationDate.Hour,
                x1.ModificationDate.Minute, x1.ModificationDate.Second);

            DateTime dt2 = new DateTime(x2.ModificationDate.Year, x2.ModificationDate.Month, x2.ModificationDate.Day, x2.ModificationDate.Hour,
               x2.ModificationDate.Minute, x2.ModificationDate.Second);

            // The path test is ordinal and case-sensitive.
            return x1.FileNamePath == x2.FileNamePath && DateTime.Compare(dt1, dt2) == 0;
        }

    }

}
