/*
 * Gives the download folder, read from the UploadPath app setting each time it is accessed.
 */
using EltaZa.Libs;
using System.Configuration;

namespace EltaZa.Helper
{
    public class SysConfigHelper
    {
        #region DownFileDir
        /// <summary>
        /// 下载文件路径
        /// </summary>
        public static string DownFileDir
        {
            get { return ConfigurationManager.AppSettings["UploadPath"]; }
        }
        #endregion
    }
}
