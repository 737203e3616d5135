/*
 * Holds one record of case values for display: an integer ID, path, date, duration and MaskFit
 * text, and many numeric readings, several grouped as 95, 90 and 50 variants. Every property
 * follows one pattern inherited from ViewModelBase: the setter compares the incoming value with
 * its backing field and returns early when they are equal; otherwise it stores the value and
 * raises PropertyChanged with the property name as a literal string. There is no shared state or
 * required call order, and each property notifies only for itself.
 */
using System;

namespace EltaZa.Model
{
    /// <summary>
    /// 病例界面数据表格类
    /// </summary>
    public class CaseDataGrid : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Backing field for ID; like every field here, it is written only by its own property
        /// setter, so bindings are always notified of a change.
        /// </summary>
        private int id;

        /// <summary>
        /// Zero is the default until set, so assigning 0 to a fresh instance raises no notification
        /// because it already equals the field.
        /// </summary>
        public int ID
        {
            get { return id; }
            set
            {
                if (id == value)
                    return;

                id = value;
                // The string passed here must match the property name exactly; after a rename, a
                // stale string would leave bindings to the new name unrefreshed.
                RaisePropertyChanged("ID");
            }
        }

        private string path;

        public string Path
        {
            get { return path; }
            set
            {
                // Ordinal comparison is case-sensitive and culture-free, and two nulls count as
                // equal, so setting null on a fresh instance is silent while a change in letter
                // case alone still notifies.
                if (string.Equals(path, value, StringComparison.Ordinal))
                    return;

                path = value;
                RaisePropertyChanged("Path");
            }
        }

        private DateTime dateTime;

        public DateTime Date
        {
            get { return dateTime; }
            set
            {
                // DateTime equality compares ticks only, so a value differing solely in Kind
                // (local versus UTC) is treated as unchanged and raises nothing.
                if (DateTime.Equals(dateTime, value))
                    return;

                dateTime = value;
                RaisePropertyChanged("Date");
            }
        }

        private string duration;

        public string Duration
        {
            get { return duration; }
            set
            {
                // Duration is kept as text and is not checked against Hours or any other field;
                // any string, including an empty one, is stored as given.
                if (string.Equals(duration, value, StringComparison.Ordinal))
                    return;

                duration = value;
                RaisePropertyChanged("Duration");
            }
        }

        private double hours;

        public double Hours
        {
            get { return hours; }
            set
            {
                // With == on doubles, NaN never equals itself, so assigning NaN again still raises
                // PropertyChanged, while 0.0 and -0.0 compare equal and switching between them is
                // silent; every double setter below behaves the same way.
                if (hours == value)
                    return;

                hours = value;
                RaisePropertyChanged("Hours");
            }
        }

        private double avgPress;

        public double AvgPress
        {
            get { return avgPress; }
            set
            {
                // No range check is applied; negative or very large values are stored and
                // published unchanged.
                if (avgPress == value)
                    return;

                avgPress = value;
                RaisePropertyChanged("AvgPress");
            }
        }

        private double maxPress;

        public double MaxPress
        {
            get { return maxPress; }
            set
            {
                if (maxPress == value)
                    return;

                maxPress = value;
                RaisePropertyChanged("MaxPress");
            }
        }

        private double aHI;

        public double AHI
        {
            get { return aHI; }
            set
            {
                if (aHI == value)
                    return;

                aHI = value;
                RaisePropertyChanged("AHI");
            }
        }

        /// <summary>
        /// Apnea is an int, so every value compares exactly, and repeating the same assignment is
        /// always suppressed.
        /// </summary>
        private int apnea;

        public int Apnea
        {
            get { return apnea; }
            set
            {
                if (apnea == value)
                    return;

                apnea = value;
                RaisePropertyChanged("Apnea");
            }
        }

        /// <summary>
        /// LeakageAvg is a float, not a double; a double assigned here must be narrowed, which can
        /// round two different doubles to the same float, so the change is not reported.
        /// </summary>
        private float leakageAvg;

        public float LeakageAvg
        {
            get { return leakageAvg; }
            set
            {
                if (leakageAvg == value)
                    return;

                leakageAvg = value;
                RaisePropertyChanged("LeakageAvg");
            }
        }

        private string maskFit;

        public string MaskFit
        {
            get { return maskFit; }
            set
            {
                if (string.Equals(maskFit, value, StringComparison.Ordinal))
                    return;

                maskFit = value;
                RaisePropertyChanged("MaskFit");
            }
        }

        /// <summary>
        /// P95, P90 and P50 are independent values; nothing here enforces an order between them, so
        /// each is set on its own and raises its own notification.
        /// </summary>
        private double p95;

        public double P95
        {
            get { return p95; }
            set
            {
                if (p95 == value)
                    return;

                p95 = value;
                RaisePropertyChanged("P95");
            }
        }

        private double p90;

        public double P90
        {
            get { return p90; }
            set
            {
                if (p90 == value)
                    return;

                p90 = value;
                RaisePropertyChanged("P90");
            }
        }

        private double p50;

        public double P50
        {
            get { return p50; }
            set
            {
                if (p50 == value)
                    return;

                p50 = value;
                RaisePropertyChanged("P50");
            }
        }

        /// <summary>
        /// Leakage95, Leakage90 and Leakage50 are separate doubles and are not derived from
        /// LeakageAvg or from each other.
        /// </summary>
        private double leakage95;

        public double Leakage95
        {
            get { return leakage95; }
            set
            {
                if (leakage95 == value)
                    return;

                leakage95 = value;
                RaisePropertyChanged("Leakage95");
            }
        }

        private double leakage90;

        public double Leakage90
        {
            get { return leakage90; }
            set
            {
                if (leakage90 == value)
                    return;

                leakage90 = value;
                RaisePropertyChanged("Leakage90");
            }
        }

        private double leakage50;

        public double Leakage50
        {
            get { return leakage50; }
            set
            {
                if (leakage50 == value)
                    return;

                leakage50 = value;
                RaisePropertyChanged("Leakage50");
            }
        }

        /// <summary>
        /// TV95, TV90 and TV50 follow the same compare-store-notify pattern; the names passed to
        /// RaisePropertyChanged use the property spelling, not the field spelling.
        /// </summary>
        private double tV95;

        public double TV95
        {
            get { return tV95; }
            set
            {
                if (tV95 == value)
                    return;

                tV95 = value;
                RaisePropertyChanged("TV95");
            }
        }

        private double tV90;

        public double TV90
        {
            get { return tV90; }
            set
            {
                if (tV90 == value)
                    return;

                tV90 = value;
                RaisePropertyChanged("TV90");
            }
        }

        private double tV50;

        public double TV50
        {
            get { return tV50; }
            set
            {
                if (tV50 == value)
                    return;

                tV50 = value;
                RaisePropertyChanged("TV50");
            }
        }

        private double bPM95;

        public double BPM95
        {
            get { return bPM95; }
            set
            {
                if (bPM95 == value)
                    return;

                bPM95 = value;
                RaisePropertyChanged("BPM95");
            }
        }

        private double bPM90;

        public double BPM90
        {
            get { return bPM90; }
            set
            {
                if (bPM90 == value)
                    return;

                bPM90 = value;
                RaisePropertyChanged("BPM90");
            }
        }

        private double bPM50;

        public double BPM50
        {
            get { return bPM50; }
            set
            {
                if (bPM50 == value)
                    return;

                bPM50 = value;
                RaisePropertyChanged("BPM50");
            }
        }

        /// <summary>
        /// IE95, IE90 and IE50 are stored as plain doubles; this class applies no formatting or
        /// conversion to them.
        /// </summary>
        private double iE95;

        public double IE95
        {
            get { return iE95; }
            set
            {
                if (iE95 == value)
                    return;

                iE95 = value;
                RaisePropertyChanged("IE95");
            }
        }

        private double iE90;

        public double IE90
        {
            get { return iE90; }
            set
            {
                if (iE90 == value)
                    return;

                // The field is updated before PropertyChanged fires, so handlers that read IE90
                // during the event see the new value.
                iE90=  value;
                RaisePropertyChanged("IE90");
            }
        }

        private double iE50;

        public double IE50
        {
            get { return iE50; }
            set
            {
                if (iE50 == value)
                    return;

                iE50 = value;
                RaisePropertyChanged("IE50");
            }
        }


        private double mV95;

        public double MV95
        {
            get { return mV95; }
            set
            {
                if (mV95 == value)
                    return;

                mV95 = value;
                RaisePropertyChanged("MV95");
            }
        }

        private double mV90;

        public double MV90
        {
            get { return mV90; }
            set
            {
                if (mV90 == value)
                    return;

                mV90 = value;
                RaisePropertyChanged("MV90");
            }
        }

        private double mV50;

        public double MV50
        {
            get { return mV50; }
            set
            {
                if (mV50 == value)
                    return;

                mV50 = value;
                RaisePropertyChanged("MV50");
            }
        }

        /// <summary>
        /// InspPress and ExpPress are independent doubles; no relation between them, such as one
        /// exceeding the other, is checked.
        /// </summary>
        private double inspPress;

        public double InspPress
        {
            get { return inspPress; }
            set
            {
                if (inspPress == value)
                    return;

                inspPress = value;
                RaisePropertyChanged("InspPress");
            }
        }

        private double expPress;

        public double ExpPress
        {
            get { return expPress; }
            set
            {
                if (expPress == value)
                    return;

                // If a PropertyChanged handler throws, the field has already been changed, so the
                // new value stays in place even though notification failed.
                expPress = value;
                RaisePropertyChanged("ExpPress");
            }
        }
    }
}
