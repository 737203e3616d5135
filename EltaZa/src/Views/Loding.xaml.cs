/*
 * User control whose code only loads its XAML layout; it has no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace EltaZa.Views
{
    /// <summary>
    /// Loding.xaml 的交互逻辑
    /// </summary>
    public partial class Loding : UserControl
    {
        public Loding()
        {
            this.InitializeComponent();
        }
    }
}
