/*
 * Start window where the user picks a language, opens a local working folder or goes to sign-in,
 * and where a countdown runs on the verification-code button. Settings are stored in config.ini
 * under the program root through INIHelper. _getCode and timer1_Tick share the WinForms timer and
 * the second counter. The tick handler is attached on each request and detached when the countdown
 * ends.
 */
using EltaZa.Libs;
using EltaZa.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Libs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EltaZa.Views
{
    /// <summary>
    /// StartView.xaml 的交互逻辑
    /// </summary>
    public partial class StartView : Window
    {

        public StartView()
        {

            InitializeComponent();
            // Resets the index key of the Paragraph section to 0 in config.ini every time the
            // start window is built.
            INIHelper.Write("Paragraph", "index", "0", SimpleFilesTool.ProgramRootDirectory + @"\config.ini");
        }

        private void SetLanguage(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            // The button's Tag holds the culture name; it is saved to config.ini first and then
            // applied to the running application.
            String culture = btn.Tag.ToString();
            INIHelper.Write("Language", "language", culture, SimpleFilesTool.ProgramRootDirectory + @"\config.ini");
            (Application.Current as App).ChangeLanguage(culture);
        }

        public void showSigninView(String m)
        {
            SignInView signInView = new SignInView();
            // Opened modally, so this call returns only when the sign-in window closes.
            signInView.ShowDialog();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Created once per window and reused for every code request.
        /// </summary>
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        private void _getCode(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(PhoneText.Text))
            {
                MyMessageBox.Show(Application.Current.Resources["WrongPhone"].ToString());
            }
            else
            {
                // A request made while a countdown runs is ignored, which also keeps the Tick
                // handler from being attached twice.
                if (timer.Enabled)
                {
                    return;
                }
                codebtn.SetValue(Button.StyleProperty, new DynamicResourceExtension("bgButtonClose").ProvideValue(null));
                // Counts from 60 at 1000 ms per tick: the ticks show 59 down to 0, and the 61st
                // tick resets the button.
                second = 60;
                timer.Tick += new EventHandler(timer1_Tick);
                timer.Enabled = true;
                timer.Interval = 1000;
                timer.Start();
                // The code request itself goes out as a message once the countdown has started.
                Messenger.Default.Send<string>("", "GetCode");
            }
        }

        int second = 0;
        private void timer1_Tick(object sender, EventArgs e)
        {
            second--;
            if (second < 0)
            {
                timer.Stop();
                // Pairs with the attach in _getCode; a new delegate for the same method and target
                // compares equal, so the removal takes effect.
                timer.Tick -= new EventHandler(timer1_Tick);
                timer.Enabled = false;
                // Restores the localized label and the bgButtonOk style, ending the countdown.
                codebtn.SetValue(ContentControl.ContentProperty, new DynamicResourceExtension("GetValidCode").ProvideValue(null));
                codebtn.SetValue(Button.StyleProperty, new DynamicResourceExtension("bgButtonOk").ProvideValue(null));
            }
            else
            {
                codebtn.Content = second.ToString();
            }
        }


        private void NewlyBuild(object sender, RoutedEventArgs e)
        {
            // The folder stored under FilePath in config.ini seeds Utils.SelectedPath, and an
            // empty result is treated as a cancel.
            string selectedPath = Utils.SelectedPath(INIHelper.Read("FilePath", "filePath", "", SimpleFilesTool.ProgramRootDirectory + @"\config.ini"));
            if (selectedPath == "")
            {
                return;
            }
            // Open detail windows are closed before a new MainWindow is created with no file list.
            Utils.closeDetailsView(); ;
            var view = new MainWindow(selectedPath, null);
            view.Show();
            base.Close();
        }
        private void glBtnClick(object sender, RoutedEventArgs e)
        {
            // Without internet access the click does nothing.
            if (Utils.IsInternetAvailable() == false)
            {
                return;
            }
            var view = new SignInView();
            view.Show();
            this.window.Close();
        }

        private void SingnInClick(object sender, RoutedEventArgs e)
        {
            signInWrap.Visibility = Visibility.Visible;
        }

        private void signInBtnNo(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed, so the panel keeps its layout space.
            this.signInWrap.Visibility = Visibility.Hidden;
        }

        private void registerBtnNo(object sender, RoutedEventArgs e)
        {
            this.registerWrap.Visibility = Visibility.Hidden;
        }
    }
}
