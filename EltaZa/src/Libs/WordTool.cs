using Libs;

namespace EltaZa.Libs
{
    public class WordTool
    {
        #region Paths
        /// <summary>
        /// 报告图片目录 (chart images, logo.png, logo1.png) beside the program
        /// </summary>
        public static string TestImagePath
        {
            get { return SimpleFilesTool.ProgramRootDirectory + "Images\\"; }
        }

        /// <summary>
        /// 报告模板目录 beside the program
        /// </summary>
        public static string WordTemplateDirectory
        {
            get { return SimpleFilesTool.ProgramRootDirectory + "Template\\"; }
        }
        #endregion
    }
}
