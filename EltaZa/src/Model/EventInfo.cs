/*
 * Groups a title with four integer lists, each created empty so items can be added at once;
 * replacing a list through its setter raises no notification.
 */
using System.Collections.ObjectModel;

namespace EltaZa.Model
{
    public class EventInfo
    {
        public ObservableCollection<int> OSAList { get; set; } = new ObservableCollection<int>();

        public ObservableCollection<int> CSAList { get; set; } = new ObservableCollection<int>();

        public ObservableCollection<int> SnoreList { get; set; } = new ObservableCollection<int>();


        public ObservableCollection<int> FlatList { get; set; } = new ObservableCollection<int>(); 

        public string Title { get; set; }
    }
}
