/*
 * Shows and hides a serial-number binding panel through MVVM Light messages: construction requests
 * the user's equipment list, and a "ShowSNBindingBox" message makes the panel visible until a
 * click handler collapses it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EltaZa.Libs;
using EltaZa.ViewModel;
using EltaZa.ViewModel.SignInView;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

namespace EltaZa.Views.Components.SignInView
{
    /// <summary>
    /// BindingControl.xaml 的交互逻辑
    /// </summary>
    public partial class BindingControl : UserControl
    {
        public BindingControl()
        {
            InitializeComponent();      
            Messenger.Default.Send<string>("", "GetUsersEquipmentList");
            Messenger.Default.Register<string>(this, "ShowSNBindingBox", _ShowSNBindingBox);
        }

        /// <summary>
        /// The string payload is ignored, so any message sent under this token shows the panel.
        /// </summary>
        private void _ShowSNBindingBox(string s)
        {
            SNBingdingBox.Visibility = Visibility.Visible;
        }

        public void CloseBindingBox(object sender, RoutedEventArgs e)
        {
            SNBingdingBox.Visibility = Visibility.Collapsed;
        }
    }
}
