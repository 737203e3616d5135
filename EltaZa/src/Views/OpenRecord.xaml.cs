/*
 * Window listing recorded files in a grid; double-clicking a row sends its Path to Utils.SetRecord
 * and, on true, replaces any open DetailsView with a new one for that path. On false, the tips6
 * resource text is shown in MyMessageBox and nothing opens.
 */
using EltaZa.Libs;
using EltaZa.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace EltaZa.Views
{
    /// <summary>
    /// OpenRecord.xaml 的交互逻辑
    /// </summary>
    public partial class OpenRecord : Window
    {
        public OpenRecord()
        {
            InitializeComponent();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking empty grid space leaves SelectedItem null, so nothing happens.
            if (exDataGrid.SelectedItem == null) return;
            string path = ((OpenRecordModelData)exDataGrid.SelectedItem).Path;
            bool recorded = Utils.SetRecord(path);
            if (!recorded)
            {
                MyMessageBox.Show(App.Current.Resources["tips6"].ToString());
                return;
            }
            // Closing every existing DetailsView first leaves just the new one open.
            foreach (var window in Application.Current.Windows)
            {
                if (window is DetailsView)
                {
                    (window as DetailsView).Close();
                }
            }
            DetailsView win = new DetailsView(path);
            win.Show();
        }
    }
}
