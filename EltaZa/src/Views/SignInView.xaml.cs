/*
 * A device management window that first shows the BindingControl view and takes its title from the
 * version and a localized resource. Radio buttons swap the content between BindingControl and
 * LongRangeControl by their Tag, but only with network access. Closing opens a StartView unless a
 * DetailsView, StartView or MainWindow is still open.
 */
using EltaZa.Views.Components.SignInView;
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Controls;

namespace EltaZa.Views
{
    /// <summary>
    /// Interaction logic for SignInView.xaml
    /// </summary>
    public partial class SignInView : Window
    {
        public SignInView()
        {
            InitializeComponent();
            BindingControl bindingControl = new BindingControl();
            myContentControl.Content = bindingControl;
            InitLanguage();

        }

        private void InitLanguage()
        {
            string Version = " " + Application.Current.Resources["version"]?.ToString();
            window.Title = Application.Current.Resources["DeviceManagement"]?.ToString() + Version;
        }

        bool state = true;
        private void SwitchControl(object sender, RoutedEventArgs e)
        {
            if (Libs.Utils.IsInternetAvailable() == false) return;
            RadioButton rBtn = (RadioButton)sender;
            // Each switch creates a new control, and a Tag other than these two leaves the current
            // content in place.
            switch (rBtn.Tag.ToString())
            {
                case "BindingControl":
                    BindingControl bindingControl = new BindingControl();
                    myContentControl.Content = bindingControl;

                    break;

                case "LongRangeControl":
                    LongRangeControl longRangeControl = new LongRangeControl();
                    myContentControl.Content = longRangeControl;

                    break;
            }
        }

        /// <summary>
        /// state becomes false once any listed window is found, so a StartView opens only when none
        /// of them is open.
        /// </summary>
        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            foreach (Window item in Application.Current.Windows)
            {
                if (item is DetailsView || item is StartView || item is MainWindow)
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
    }
}
