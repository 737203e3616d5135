/*
 * Shows the case list in the main window and loads the chosen case folder into it. The constructor
 * puts a CaseListView into the content control, listens for "setWinTitle" messages and starts
 * loading the given folder. CaseListViewDataLoad saves the folder path to config.ini, broadcasts
 * it and refreshes the title. It then lists the folder's files on a worker task and sends them as
 * "setCaseDataList", hiding the loading indicator afterwards on the UI thread. The filePath field
 * is shared by the loader, the title text and the Loaded check for info.ini. Closing this window
 * opens a StartView only if no DetailsView, StartView or SignInView is open.
 */
using EltaZa.Libs;
using EltaZa.Model;
using EltaZa.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EltaZa.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(string path, FileInfo[] inf = null)
        {
            this.InitializeComponent();
            CaseListView caseList = new CaseListView();
            myContentControl.Content = caseList;
            // The message's string payload is ignored, because setWinTitle builds the whole title
            // from the stored user info and filePath.
            Messenger.Default.Register<string>(this, "setWinTitle", setWinTitle);
            Loaded += new RoutedEventHandler(Window_Loaded);
            // Loading starts before the window is shown, and Window_Loaded later reads the case
            // list that this load fills.
            CaseListViewDataLoad(path, inf);
        }

        private string filePath = null;
        /// <summary>
        /// When inf is given it is sent as it is and path is not listed; otherwise every file
        /// directly in path is sent.
        /// </summary>
        public void CaseListViewDataLoad(string path, FileInfo[] inf = null)
        {
            filePath = path;
            // Saving the path here lets NewlyBuild open its folder picker at the folder that was
            // last loaded.
            INIHelper.Write("FilePath", "filePath", filePath, global::Libs.SimpleFilesTool.ProgramRootDirectory + "\\config.ini");
            Messenger.Default.Send(filePath, "setFilePath");
            // This must follow the assignment to filePath, because the title ends with the current
            // folder path.
            setWinTitle("");
            this.myLoding.Visibility = Visibility.Visible;
            Task.Run(() =>
            {

                DirectoryInfo folder = new DirectoryInfo(path);
                // This runs on the worker thread, so a folder that cannot be listed faults the
                // task, and the continuation reports it.
                inf = inf == null ? folder.GetFiles() : inf;
                Messenger.Default.Send(inf, "setCaseDataList");

            }).ContinueWith((t) =>
            {
                // The continuation does not run on the UI thread, so the indicator and message box
                // are reached through the dispatcher.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(delegate
                    {
                        this.myLoding.Visibility = Visibility.Hidden;
                        // A folder that could not be listed is reported.
                        if (t.IsFaulted) MyMessageBox.Show(t.Exception.InnerException.Message);
                        // After the load, the first collection queues finalizers, the wait lets
                        // them run, and the second collection frees what they released.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                    })
                );

            });
        }

        bool state = true;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The loading control's DataContext is the CaseListModel, so an empty case list skips
            // the profile prompt.
            CaseListModel model = (CaseListModel)myLoding.DataContext;
            if (model.caseList.Count == 0)
                return;

            // The profile is asked for when the open folder has no info.ini yet.
            string configPath = filePath + "\\info.ini";
            if (!File.Exists(configPath))
            {
                UserInfoView window = new UserInfoView();
                window.ShowDialog();
            }
        }

        public void setWinTitle(string s)
        {
            // The name and phone number come from the stored user profile, and they sit between
            // the version and the folder path.
            UserInfo userInfo = ((UserInfoModel)this.infoDataContext.DataContext).getUserConfig();
            string Version = " " + Application.Current.Resources["version"]?.ToString();
            this.Title = Application.Current.Resources["PlayBackTabSheet1"]?.ToString() + Version + " -" + userInfo.Name + " " + userInfo.Tel + " " +
                filePath;
        }
        private void NewlyBuild(object sender, RoutedEventArgs e)
        {
            // The picker starts at the path saved in config.ini, and an empty result leaves the
            // current folder loaded.
            string LoadPath = Libs.Utils.SelectedPath(INIHelper.Read("FilePath", "filePath", "", global::Libs.SimpleFilesTool.ProgramRootDirectory + "\\config.ini"));
            if (LoadPath == "") return;
            // Open details are closed before the new folder's cases replace the list.
            Libs.Utils.closeDetailsView();
            this.CaseListViewDataLoad(LoadPath);
        }

        private void ShowInfo_Click(object sender, RoutedEventArgs e)
        {
            UserInfoView window = new UserInfoView();
            window.ShowDialog();
        }

        private void window_Closing(object sender, CancelEventArgs e)
        {
            // state becomes false if any listed window is open, so a StartView is opened only when
            // none of them is.
            foreach (Window item in Application.Current.Windows)
            {
                if (item is DetailsView || item is StartView || item is SignInView)
                {
                    state = false;
                }
            }

            if (state)
            {
                StartView view = new StartView();
                view.Show();
            }
        }

        private void glBtnClick(object sender, RoutedEventArgs e)
        {
            // With no network nothing happens; otherwise every open SignInView is closed, so only
            // the new one remains.
            if (Libs.Utils.IsInternetAvailable() == false) return;
            foreach (Window item in Application.Current.Windows)
            {
                if (item is SignInView)
                {
                    item.Close();
                }
            }
            SignInView window = new SignInView();
            window.Show();
        }

        private void SingnInClick(object sender, RoutedEventArgs e)
        {
            // The sign-in and register overlays are panels inside this window and are only shown
            // or hidden, never recreated.
            this.signInWrap.Visibility = Visibility.Visible;
        }

        private void signInBtnNo(object sender, RoutedEventArgs e)
        {
            this.signInWrap.Visibility = Visibility.Hidden;

        }

        private void registerBtnNo(object sender, RoutedEventArgs e)
        {
            this.registerWrap.Visibility = Visibility.Hidden;

        }
    }
}
