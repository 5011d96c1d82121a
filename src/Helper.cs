using System;
using System.IO;

namespace SyraTix
{
    class Helper
    {
        public static string CreateGetCommonAppDirectory()
        {
            // Creates the folder on every call if it is missing, so callers never need to check it
            // exists first.
            string commonDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "iniWatcher");
            Directory.CreateDirectory(commonDataDir);

            return commonDataDir;
        }
    }
}
