using EltaZa.Libs;
using Libs;
using System;
using System.Linq;
using System.Windows;

namespace EltaZa
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Applies the language that StartView saved in config.ini before the first window opens.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ChangeLanguage(INIHelper.Read("Language", "language", "zh-CN", SimpleFilesTool.ProgramRootDirectory + "\\config.ini"));
        }

        #region ChangeLanguage
        /// <summary>
        /// 切换语言: swaps the language dictionary; any culture but "en-US" shows Chinese.
        /// </summary>
        public void ChangeLanguage(string culture)
        {
            string name = culture == "en-US" ? "en-US" : "zh-CN";
            ResourceDictionary old = Resources.MergedDictionaries.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.StartsWith("Languages/"));
            if (old != null)
            {
                Resources.MergedDictionaries.Remove(old);
            }
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("Languages/" + name + ".xaml", UriKind.Relative) });
        }
        #endregion
    }
}
