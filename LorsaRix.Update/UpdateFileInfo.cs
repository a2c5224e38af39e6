/*
 * Describes a file by name, modification time and size, and defines equality for such records:
 * equal names and modification times that agree to the whole second, with size ignored. The
 * comparer suits LINQ set operations such as Except or Distinct.
 */
using System;
using System.Collections.Generic;

namespace LorsaRix.Update
{
    public class zFile
    {
        public string FileName { get; set; }
        public DateTime ModifiedDate { get; set; }
        public long Size { get; internal set; }
    }

    public class zFileComparer : IEqualityComparer<zFile>
    {

        /// <summary>
        /// Hashes only the name, consistent with Equals because equal records share a name; null
        /// hashes to 0.
        /// </summary>
        public int GetHashCode(zFile co)
        {
            if (co == null)
            {
                return 0;
            }
            return
                co.FileName.GetHashCode();
        }

        public bool Equals(zFile x1, zFile x2)
        {
            //Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(x1, x2)) return true;

            //Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(x1, null) || Object.ReferenceEquals(x2, null))
                return false;

            // Rebuilding from parts drops sub-second ticks, so 10:00:00.400 and 10:00:00.900
            // compare equal.
            DateTime dt1 = new DateTime(x1.ModifiedDate.Year, x1.ModifiedDate.Month, x1.ModifiedDate.Day, x1.ModifiedDate.Hour,
                x1.ModifiedDate.Minute, x1.ModifiedDate.Second);

            DateTime dt2 = new DateTime(x2.ModifiedDate.Year, x2.ModifiedDate.Month, x2.ModifiedDate.Day, x2.ModifiedDate.Hour,
               x2.ModifiedDate.Minute, x2.ModifiedDate.Second);

            return x1.FileName == x2.FileName && DateTime.Compare(dt1, dt2) == 0;
        }

    }


}
