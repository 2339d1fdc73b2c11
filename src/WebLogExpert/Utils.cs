using System;
using System.IO;

namespace Jaltavan.WebLogExpert
{
    internal static class Utils
    {
        /// <summary>
        /// The product's subfolder under the common application data folder, shared by every
        /// account (the service runs as LocalSystem), ending with a directory separator.
        /// </summary>
        internal static string GetAppDataRelativePath(string productName, string subFolder)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), productName, subFolder);
            return path + Path.DirectorySeparatorChar;
        }
    }
}
