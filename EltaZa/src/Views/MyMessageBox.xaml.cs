/*
 * Modal message dialog: each static Show overload builds a new window, puts the text into its
 * label and blocks in ShowDialog until a button handler sets DialogResult and closes the window.
 * Show then returns that result, true from Yes_Button and false from No_Button.
 */
using GalaSoft.MvvmLight.Ioc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EltaZa.Views
{
    /// <summary>
    /// MyMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class MyMessageBox : Window
    {
        public string Message
        {
            get
            {
                return lblMsg.Text;
            }
            set
            {
                lblMsg.Text = value;
            }
        }

        /// <summary>
        /// Visibility of btnCloseVis; only Show(msg, true) changes it, so when showCancel is false
        /// the XAML default stands.
        /// </summary>
        public Visibility Vis
        {
            get
            {
                return btnCloseVis.Visibility;
            }
            set
            {
                btnCloseVis.Visibility = value;
            }
        }

        public MyMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DragMove needs the left mouse button held down, which this event ensures; it lets the
        /// window be dragged by this border.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        public static bool? Show(string msg)
        {
            MyMessageBox win = new MyMessageBox();
            win.Message = msg;
            return win.ShowDialog();
        }

        /// <summary>
        /// With showCancel false this matches Show(msg), and only OK and × are shown.
        /// </summary>
        public static bool? Show(string msg, bool showCancel)
        {
            MyMessageBox win = new MyMessageBox();
            win.Message = msg;
            if (showCancel)
            {
                win.Vis = Visibility.Visible;
            }
            return win.ShowDialog();
        }

        private void No_Button(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes the waiting ShowDialog call return false.
            this.DialogResult = false;
            this.Close();
        }

        private void Yes_Button(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
