/*
 * Holds the data for one chart series as a bindable object: category labels, axis labels, a
 * collection of numeric values and the fill, title, key, subtitle, unit and type strings. Every
 * setter compares the incoming value with the current one and returns early when they match.
 * RaisePropertyChanged, from the MvvmLight ViewModelBase, therefore fires only on a real change.
 * Views bound to the object see whole lists or strings being replaced through those notifications.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EltaZa.Model
{
    public class CaseColumnSeroes : GalaSoft.MvvmLight.ViewModelBase
    {
        string fill;
        string title;
        string key;
        string subtitle;
        string unit;
        string type;
        /// <summary>
        /// The lists start empty rather than null, so a binding can read Labels, YAxis and Values
        /// before anything has been assigned.
        /// </summary>
        List<string> labels = new List<string>();
        List<string> yAxis = new List<string>();
        ObservableCollection<double> values = new ObservableCollection<double>();

        /// <summary>
        /// X轴标签
        /// </summary>
        public List<string> Labels
        {
            get => labels;
            set
            {
                // Equals on a List compares references. Assigning a different list instance raises
                // a notification, but adding items to the current list raises nothing here.
                if (Equals(Labels, value))
                    return;
                labels = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Y轴标签
        /// </summary>
        public List<string> YAxis
        {
            get => yAxis;
            set
            {
                if (Equals(YAxis, value))
                    return;
                yAxis = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 数据值
        /// </summary>
        public ObservableCollection<double> Values
        {
            get => values;
            set
            {
                // Items added to the current collection reach bindings through
                // ObservableCollection's own change events. This notification covers only swapping
                // in a different collection.
                if (Equals(Values, value))
                    return;
                values = value;
                RaisePropertyChanged();
            }
        }

        public string Fill
        {
            get => fill;
            set
            {
                // string.Equals compares contents. Assigning an equal string, or null while the
                // field is already null, raises no event.
                if (string.Equals(fill, value))
                    return;
                fill = value;
                RaisePropertyChanged();
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value))
                    return;
                title = value;
                RaisePropertyChanged();
            }
        }

        public string Key
        {
            get => key;
            set
            {
                if (string.Equals(key, value))
                    return;
                key = value;
                RaisePropertyChanged();
            }
        }

        public string Subtitle
        {
            get => subtitle;
            set
            {
                if (string.Equals(subtitle, value))
                    return;
                subtitle = value;
                RaisePropertyChanged();
            }
        }

        public string Unit
        {
            get => unit;
            set
            {
                if (string.Equals(unit, value))
                    return;
                unit = value;
                RaisePropertyChanged();
            }
        }

        public string Type
        {
            get => type;
            set
            {
                if (string.Equals(type, value))
                    return;
                type = value;
                RaisePropertyChanged();
            }
        }
    }
}
