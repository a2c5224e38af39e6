/*
 * Mutable property bag with no logic: a product ID, app name and version, update zip file name,
 * folder link, email, password and a CheckServer flag, each settable independently.
 */
using System;

namespace LorsaRix.Update
{
    public class UpdateSetting
    {
        public string ProductID
        {
            get; set;
        }
        public string AppName
        {
            get; set;
        }
        /// <summary>
        /// Version is the System type, the only reason for the using directive above.
        /// </summary>
        public Version AppVersion
        {
            get; set;
        }
        public string updateZipFileName
        {
            get; set;
        }
        public string megaFolderLink
        {
            get;set;
        }
        public string megaEmail
        {
            get; set;
        }
        public string megaPassword
        {
            get; set;
        }
        public bool CheckServer
        {
            get; set;
        }
    }
}
