/*
 * Lists remote analysis records and opens them. A state-1 record opens a live view, and a state-2
 * record is fetched into the local download folder and then opened in a details window. A batch
 * button hands all state-2 records of a list to the main window. DownloadFile serves both paths:
 * it builds the local path and queues a download through AnalyseDataHelper when the local copy is
 * missing or short. Progress and errors come back through two callbacks that marshal onto the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EltaZa.Helper;
using EltaZa.Libs;
using EltaZa.ViewModel.SignInView;
using Dos.Common;
using DRATEREX.Model;
using GalaSoft.MvvmLight.Messaging;

namespace EltaZa.Views.Components.SignInView
{
    /// <summary>
    /// LongRangeControl.xaml 的交互逻辑
    /// </summary>
    public partial class LongRangeControl : UserControl
    {
        /// <summary>
        /// One helper instance is shared by every DownloadFile call made from this control.
        /// </summary>
        private AnalyseDataHelper dataHelper = new AnalyseDataHelper();
        /// <summary>
        /// Holds the last path built by DownloadFile; errorCallBack resets it to empty.
        /// </summary>
        string   path = string.Empty;
        public LongRangeControl()
        {
            InitializeComponent();
            // Requests the list through a message with an empty payload as soon as the control is
            // built.
            Messenger.Default.Send<string>("", "GetSNList");
        }


        private void PopButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the popup only if it is closed; a click while it is open leaves it as it is.
            if (!Pop.IsOpen)
                Pop.IsOpen = true;
        }

        private void DateCheckClick(object sender, RoutedEventArgs e)
        {
            Pop.IsOpen = false;
        }

      


        private void Details_Click(object sender, RoutedEventArgs e)
        {
            var dataInfo = ((Button)sender).Tag as AnalyseData;
            // UseState picks the action: 1 opens the live view, 2 downloads and then opens
            // details, and any other value does nothing.
            if (dataInfo.UseState == 1)
            {
                if (Utils.IsInternetAvailable() == false)
                {
                    return;
                }
                // Closes any RealTimeView already open, so only the one for this record remains.
                foreach (Window item in Application.Current.Windows)
                {
                    if (item is RealTimeView)
                    {
                        item.Close();
                    }
                }
                RealTimeView realTimeView = new RealTimeView(dataInfo.AnalyseId);
                realTimeView.Show();
            }
            else if (dataInfo.UseState == 2)
            {
                // Records smaller than the view model's invalidDataSize are refused with the
                // localized tips2 message before any download starts.
                if (dataInfo.FileSize < ((LongRangeControlViewModel)wrap.DataContext).invalidDataSize )
                {
                    MyMessageBox.Show(Application.Current.Resources["tips2"].ToString());
                    return;
                }
                  foreach (Window win in Application.Current.Windows)
                {
                    if (win is DetailsView)
                    {
                        win.Close();
                    }
                }
                // The loading overlay and the zeroed progress bar stay up until the continuation
                // below hides the overlay.
                myLoding.Visibility = Visibility.Visible;
                progressBar.Value = 0;


                string localDirPath = null;

                // The download runs off the UI thread. The continuation runs once it ends, whether
                // it faulted or not, and must go through the dispatcher to touch controls.
                Task.Run(() => {
                    
                    localDirPath = DownloadFile(dataInfo);
                }).ContinueWith(t =>
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            // An empty path means DownloadFile failed, so only the overlay is
                            // hidden.
                            if (!string.IsNullOrEmpty(localDirPath))
                            {
                                DetailsView detailsView = new DetailsView(localDirPath);
                                detailsView.Show();
                            }
                            myLoding.Visibility = Visibility.Collapsed;
                        }));
                    });
            }
        }

        /// <summary>
        /// Error callback passed to AddToDownList: shows the message on this control's dispatcher,
        /// then clears the shared path field.
        /// </summary>
        private void errorCallBack(string exeMessage)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                MyMessageBox.Show(exeMessage);
            }));
            path = string.Empty;
        }
        /// <summary>
        /// Progress callback passed to AddToDownList: marshals each percentage to the UI thread
        /// before setting the progress bar.
        /// </summary>
        private void downloadPercentage(double percentage)
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                progressBar.Value = percentage;
            }));
        }


        private string DownloadFile( AnalyseData  dataInfo)
        {
            string root = SysConfigHelper.DownFileDir;
            // Plain concatenation, so the root and filePath must already end with a separator; for
            // example root "C:\\down\\", filePath "a\\" and fileName "b.dat" give
            // "C:\\down\\a\\b.dat".
            path = root + dataInfo.filePath + dataInfo.fileName;
            FileInfo info = new FileInfo(path);

            // A download is queued only when the file is missing or shorter than the recorded
            // FileSize; a complete local copy is reused. The path field is returned as it stands,
            // and it is empty after a caught exception.
            if (!File.Exists(path) || info == null || info.Length < dataInfo.FileSize)
            {
                 try
                {
                    dataHelper.AddToDownList(dataInfo.AnalyseId, errorCallBack, downloadPercentage);
                }
                catch (Exception e)
                {
                    MyMessageBox.Show(e.Message);
                    path = "";
                }
            }
            return path;
        }
        /// <summary>
        /// Takes the record collection from the button's Tag and downloads each state-2 record
        /// where needed. The resulting files go to the main window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            
            Button button = (Button)sender;
            ObservableCollection<AnalyseData> dataList = (ObservableCollection < AnalyseData > )button.Tag;

            List<FileInfo> fileInfos = new List<FileInfo>();

            for (int i = 0; i < dataList.Count; i++)
                if(dataList[i].UseState==2)
                {
                    string filePath = DownloadFile(dataList[i]);
                    // Failed downloads return an empty path and are left out of the list.
                    if (!string.IsNullOrEmpty(filePath))
                        fileInfos.Add(new FileInfo(filePath));
                }

            bool mainWindowOpen = false;
            // Every open MainWindow receives the file list; a new one is created only when none is
            // open.
            foreach (Window item in Application.Current.Windows)
            {
                if (item is MainWindow)
                {
                    mainWindowOpen = true;

                    (item as MainWindow).CaseListViewDataLoad("C:\\", fileInfos.ToArray());
                }
            }
            if (mainWindowOpen == false)
            {
                MainWindow view = new MainWindow("C:\\", fileInfos.ToArray());
                view.Show();
            }
            // The window hosting this control closes after the hand-off.
            Window.GetWindow(this).Close();
        }

      
    }
}
