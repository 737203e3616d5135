/*
 * Static helpers for the WPF client: screen capture, recent-file records, file and network checks,
 * and window handling. The recent-file helpers share config.ini under the program root. GetRecord
 * creates the file when it is missing and reads up to ten RecentFile keys, and SetRecord rewrites
 * all ten. The network checks only resolve the WebApi host name through DNS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DRATEREX.Analysis;
using DRATEREX.Model;
using EltaZa.Views;
using Libs;

namespace EltaZa.Libs
{
    public class Utils
    {
        #region GetPicFromControl
        /// <summary>
        /// 从控件中截图
        /// </summary>
        /// <param name="element">控件对象</param>
        /// <param name="type">截图类型</param>
        /// <param name="outputPath">输出路径</param>
        public static void GetPicFromControl(FrameworkElement element, string type, string outputPath)
        {
            // A control not yet laid out has ActualWidth 0, and nothing is written in that case.
            if (element.ActualWidth <= 0)
                return;
            double width = element.ActualWidth;
            double height = element.ActualHeight;

            //定义RenderTargetBitmap 
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);

            BitmapEncoder encoder = null;
            // Unknown types such as "gif" fall back to PNG; a null type throws.
            switch (type.ToUpper())
            {
                case "BMP":
                    encoder = new BmpBitmapEncoder();
                    break;
                case "JPEG":
                    encoder = new JpegBitmapEncoder();
                    break;
                case "PNG":
                    encoder = new PngBitmapEncoder();
                    break;
                case "TIFF":
                    encoder = new TiffBitmapEncoder();
                    break;
                default:
                    encoder = new PngBitmapEncoder();
                    break;
            }
            // Drawing through a VisualBrush at (0,0) captures the control from its own top-left
            // corner rather than at its offset within its parent.
            VisualBrush brush = new VisualBrush(element);
            DrawingVisual visual = new DrawingVisual(); 
            DrawingContext context = visual.RenderOpen();
            using (context)
            {
                context.DrawRectangle(brush, null, new Rect(new System.Windows.Point(0, 0), new System.Windows.Point(width, height)));
            }

            bmp.Render(visual);
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            // FileMode.Create replaces any existing file at outputPath.
            FileStream stream = new FileStream(outputPath, FileMode.Create);
            encoder.Save(stream);
            stream.Close();
        }
        #endregion

        #region TranSex
        /// <summary>
        /// 转换性别
        /// </summary>
        /// <param name="value">0男 其他女</param>
        /// <returns></returns>
        public static string TranSex(object value)
        {
            if (value == null || value == "") return "";
            // Unlike SexConverter, the text comes from application resources, so it follows the
            // loaded language.
            return value.ToString() == "0" ? Application.Current.Resources["sPatientInfoM"].ToString() : Application.Current.Resources["sPatientInfoW"].ToString();
        }
        #endregion

        #region SelectedPath
        /// <summary>
        /// 选择文件夹
        /// </summary>
        /// <param name="path">文件夹路径</param>
        /// <returns></returns>
        public static string SelectedPath(string path)
        {
            // With ShowNewFolderButton false only existing folders can be picked. Cancel returns
            // an empty string.
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = path,
                ShowNewFolderButton = false
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dlg.SelectedPath;
            }

            return "";
        }
        #endregion

        #region Record
        /// <summary>
        /// 获取最近文件列表
        /// </summary>
        /// <returns></returns>
        public static List<string> GetRecord()
        {
            string path = SimpleFilesTool.ProgramRootDirectory + "\\config.ini";
            List<string> list = new List<string>();

            // An empty config.ini is created when it is missing; reads from it then return the ""
            // default.
            if (!File.Exists(path))
            {
                File.Create(path).Close();
            }
            
            //读取10条最近记录
            for (int i = 0; i < 10; i++)
            {
                // Blank keys are skipped, so the list may hold fewer than ten entries, with later
                // ones moved up.
                string s = INIHelper.Read("path", "RecentFile" + (i + 1), "", path);
                if (s != "")
                {
                    list.Add(s);
                }
            }
            return list;
        }

        /// <summary>
        /// 设置最近文件
        /// </summary>
        /// <param name="path">文件路径</param>
        public static bool SetRecord(String path)
        {
            //根目录下的Config.INI文件
            string config_path = SimpleFilesTool.ProgramRootDirectory + "\\config.ini";

            // A path that no longer exists is not recorded, and false is returned.
            if (!File.Exists(path))
            {
                return false;
            }

            //读取当前所有记录
            List<string> list = GetRecord();
            //添加现在增加的记录
            list.Insert(0, path + "@@" + DateTime.Now);

            //遍历删除不符合的记录
            for (int i = 1; i < list.Count; i++)
            {
                // Each older entry whose path part (the text before the first '@') equals the new
                // path is blanked, so the path appears once, at the top.
                string[] item = list[i].Split("@@".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (item[0] == path)
                {
                    list[i] = "";
                }
            }

            string val = "";
            for (int i = 0; i < 10; i++)
            {
                // All ten keys are written. Positions past the list and blanked duplicates are
                // stored as empty, so with up to ten old entries plus the new one, the oldest
                // falls off.
                val = i < list.Count ? list[i] : "";
                INIHelper.Write("path", "RecentFile" + (i + 1), val, config_path);
            }

            return true;
        }
        #endregion

        #region FileIsInUse
        /// <summary> 
        /// 文件是否被占用, 占用返回true 
        /// </summary> 
        /// <param name="fileName"></param> 
        /// <returns></returns> 
        public static bool IsFileInUse(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    //文件不存在
                    return false;
                }

                // FileShare.None fails while any other handle is open on the file. Any exception,
                // including access denied, counts as in use.
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    fs.Close();
                }
            }
            catch
            {
                //文件可能被其他程序占用
                return true;
            }

            return false;
        }
        #endregion

        #region 是否眶周
        /// <summary>
        /// 是否为眶周电极
        /// </summary>
        /// <param name="asFile"></param>
        /// <returns></returns>
        public static bool getMachineModel(AnalysisFile asFile)
        {
            //0:BIPAP CPAP 1:眼周电极部署方式 2:BIPAP CPAP 3:iPAP AutoAPAP
            int workMode = asFile.ShowBlockInfo.iWorkMode;
            int HZ = asFile.HZ;
            // Which mode codes count depends on HZ: when it is 10, modes 2 and 3 return true; at
            // any other value, modes 0 and 1 do.
            if (HZ == 10)
            {
                if (workMode == 2 || workMode == 3)
                {
                    return true;
                }
            }
            else
            {
                if (workMode == 0 || workMode == 1)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region IsInternetAvailable
        /// <summary>
        /// Returns whether an internet connection is available.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            try
            {
                // Only DNS resolution of the WebApi host is tested, not a connection. A missing or
                // malformed setting throws something other than SocketException, which is not
                // caught here.
                System.Net.Dns.GetHostEntry(new Uri(System.Configuration.ConfigurationManager.AppSettings["WebApi"]).Host);
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                // This version also shows the NetworkException message; IsInternetAvai makes the
                // same check silently.
                MyMessageBox.Show(Application.Current.Resources["NetworkException"].ToString());
                return false;
            }
        }

        public static bool IsInternetAvai()
        {
            try
            {
                System.Net.Dns.GetHostEntry(new Uri(System.Configuration.ConfigurationManager.AppSettings["WebApi"]).Host);
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }
        #endregion

        #region GetLanguagePath
        /// <summary>
        /// 获取语言配置文件
        /// </summary>
        /// <returns></returns>
        public static string GetLanguagePath()
        {
            // The language defaults to "Chinese" when config.ini has no entry. The name is joined
            // directly to the program root to form the .ini path.
            string language = INIHelper.Read("Language", "language", "Chinese", SimpleFilesTool.ProgramRootDirectory + "\\config.ini");
            //语言配置文件
            string path = SimpleFilesTool.ProgramRootDirectory + language + ".ini";

            return path;
        }
        #endregion

        #region closeDetailsView
        /// <summary>
        /// 关闭详情界面
        /// </summary>
        public static void closeDetailsView()
        {
            //关闭详情界面
            foreach (Window window in Application.Current.Windows)
            {
                // Every open DetailsView window is closed, not just the first.
                if (window is DetailsView)
                {
                    window.Close();
                }
            }
        }
        #endregion
    }
}
