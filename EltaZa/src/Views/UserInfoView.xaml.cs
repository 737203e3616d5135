/*
 * Edits the user's profile in a dialog. The settings are loaded from the view model held by
 * infoDataContext and bound as the window's DataContext. They are sent back through an MVVM Light
 * message only when the confirm button is pressed.
 */
using EltaZa.Model;
using EltaZa.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EltaZa.Views
{
    /// <summary>
    /// UserInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoView : Window
    {
        UserInfo userInfo;
        public UserInfoView()
        {
            InitializeComponent();
            var dataContext = this.infoDataContext.DataContext as UserInfoModel;
            userInfo = dataContext.getUserConfig();
            // Bindings edit this UserInfo object directly, so Button_Click sends the same instance
            // the form changed, while Close_Click sends nothing.
            this.DataContext = userInfo;
            InitLanguage();
        }

        void InitLanguage()
        {
            List<string> items = new List<string>();
            items.Add(Application.Current.Resources["sPatientInfoM"].ToString());
            items.Add(Application.Current.Resources["sPatientInfoW"].ToString());
            bomboxSex.ItemsSource = items;
        }

        public void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<UserInfo>(userInfo, "setUserInfo");
            Close();
        }
    }
}
