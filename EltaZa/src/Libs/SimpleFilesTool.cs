/*
 * Gives the application's base directory with a trailing separator, added only when missing, so
 * file names can be appended directly.
 */
using System;
using System.IO;

namespace Libs
{
    public class SimpleFilesTool
    {
        #region ProgramRootDirectory
        /// <summary>
        /// 程序根目录, ending with a separator
        /// </summary>
        public static string ProgramRootDirectory
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
            }
        }
        #endregion
    }
}
