/*
 * Turns a live byte stream from a breathing device into chart samples and displayed readings for
 * the real-time view, driven by Messenger messages. "RealTimeViewInit" resets every value and
 * builds the four traces. Each "GetRealTimeData" message pulls the next chunk through
 * AnalyseDataHelper at filePosition and hands it to Analysis. Analysis scans the chunk for
 * four-byte frames, appends decoded samples to the traces in TermList, updates the SpO2 readings,
 * and builds breaths in the v3 field until each one is added to V3BreathList. "SetV3State" turns a
 * finished breath's raw fields into the shown breath values. Init has to run before the first data
 * message, because the helper, the byte list and the traces exist only after it.
 */
using DRATEREX.Analysis;
using EltaZa.Helper;
using EltaZa.Views;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace EltaZa.ViewModel
{
    public class RealTimeViewModel : ViewModelBase
    {
        /// <summary>
        /// Sub-ids carried in type 6 frames, as split out by DecodeSPO. Analysis acts on SPO2,
        /// PLUSE, PORTINTO and PLUSELINE, ignores STATE and POWER, and does nothing for any other
        /// id.
        /// </summary>
        public const int FF_ID_SPO_VER = 0x00;
        public const int FF_ID_SPO_POWER = 0x01;
        public const int FF_ID_SPO_REDBRIGHTNESS = 0x02;
        public const int FF_ID_SPO_IRLED = 0x03;
        public const int FF_ID_SPO_STATE = 0x04;
        public const int FF_ID_SPO_SPO2 = 0x05;
        public const int FF_ID_SPO_PLUSE = 0x06;
        public const int FF_ID_SPO_PORTINTO = 0x07;
        public const int FF_ID_SPO_PLUSELINE = 0x08;

        /// <summary>
        /// Shown trigger mode, set by Analysis from type 4 frames to the SelfTrigger or TimeTrigger
        /// resource text. The ordinal check means only a change in the exact characters notifies
        /// the view.
        /// </summary>
        public string Model
        {
            get => _Model;
            set
            {
                if (string.Equals(_Model, value, StringComparison.Ordinal))
                    return;
                _Model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        public double Pressure
        {
            get => _Pressure;
            set
            {
                // This and the other double setters compare with ==, so assigning NaN always
                // notifies, since NaN never equals itself.
                if (_Pressure == value)
                    return;
                _Pressure = value;
                RaisePropertyChanged(nameof(Pressure));
            }
        }

        /// <summary>
        /// Exhale, Inhale, Frequency, Moisture, Ventilate and Leak are filled only by the
        /// SetV3State handler and are zeroed by Init.
        /// </summary>
        public double Exhale
        {
            get => _Exhale;
            set
            {
                if (_Exhale == value)
                    return;
                _Exhale = value;
                RaisePropertyChanged(nameof(Exhale));
            }
        }

        public double Inhale
        {
            get => _Inhale;
            set
            {
                if (_Inhale == value)
                    return;
                _Inhale = value;
                RaisePropertyChanged(nameof(Inhale));
            }
        }

        public double Frequency
        {
            get => _Frequency;
            set
            {
                if (_Frequency == value)
                    return;
                _Frequency = value;
                RaisePropertyChanged(nameof(Frequency));
            }
        }

        public double Moisture
        {
            get => _Moisture;
            set
            {
                if (_Moisture == value)
                {
                    return;
                }
                _Moisture = value;
                RaisePropertyChanged(nameof(Moisture));
            }
        }

        public double Ventilate
        {
            get => _Ventilate;
            set
            {
                if (_Ventilate == value)
                    return;
                _Ventilate = value;
                RaisePropertyChanged(nameof(Ventilate));
            }
        }

        public double Leak
        {
            get => _Leak;
            set
            {
                if (_Leak == value)
                    return;
                _Leak = value;
                RaisePropertyChanged(nameof(Leak));
            }
        }

        /// <summary>
        /// Spo2, Pulse and PI come from type 6 frames in Analysis, and Init does not reset them.
        /// </summary>
        public double Spo2
        {
            get => _Spo2;
            set
            {
                if (_Spo2 == value)
                    return;
                _Spo2 = value;
                RaisePropertyChanged(nameof(Spo2));
            }
        }

        /// <summary>
        /// Besides being displayed, a Pulse above zero lets Analysis pad the PPG trace to the
        /// length of trace 0.
        /// </summary>
        public double Pulse
        {
            get => _Pulse;
            set
            {
                if (_Pulse == value)
                    return;
                _Pulse = value;
                RaisePropertyChanged(nameof(Pulse));
            }
        }

        public double PI
        {
            get => _PI;
            set
            {
                if (_PI == value)
                    return;
                _PI = value;
                RaisePropertyChanged(nameof(PI));
            }
        }

        public int UniformGridColumns
        {
            get => _UniformGridColumns;
            set
            {
                if (_UniformGridColumns == value)
                    return;
                _UniformGridColumns = value;
                RaisePropertyChanged(nameof(UniformGridColumns));
            }
        }

        /// <summary>
        /// The four chart traces built by InitMyTerm, which Analysis reads by index. They are
        /// titled from the resources sPressure, sAirflow and Capacity, plus the text PPG. The
        /// setter compares references, so assigning any new collection notifies.
        /// </summary>
        public ObservableCollection<Term> TermList
        {
            get => _TermList;
            set
            {
                if (object.Equals(TermList, value))
                    return;
                _TermList = value;
                RaisePropertyChanged(nameof(TermList));
            }
        }

        /// <summary>
        /// Completed breaths in arrival order; Analysis adds one each time a type 5 frame with
        /// sub-id 0x08 arrives.
        /// </summary>
        public ObservableCollection<V3Breath> V3BreathList
        {
            get => _V3BreathList;
            set
            {
                if (object.Equals(V3BreathList, value))
                    return;
                _V3BreathList = value;
                RaisePropertyChanged(nameof(V3BreathList));
            }
        }

        /// <summary>
        /// One breath's raw integer fields from type 5 frames, filled by sub-ids 0x00 to 0x08 in
        /// declaration order. V3Start is the index of the newest trace 0 sample when the breath
        /// began. Because this is a struct, adding it to V3BreathList stores a copy, so later
        /// changes to the v3 field leave stored breaths untouched.
        /// </summary>
        public struct V3Breath
        {
            public int V3Start { get; set; }
            public float V3iInsp { get; set; }
            public float V3iExp { get; set; }
            public int V3TV { get; set; }
            public int V3Leakage { get; set; }
            public int V3BPM { get; set; }

            public int V3qTem { get; set; }
            public int V3qHum { get; set; }
            public int V3gHum { get; set; }
            public int V3AddHum { get; set; }
        }
        public struct Oximeter
        {
            public int Start { get; set; }
            public int SpO2 { get; set; }
            public int Pulse { get; set; }

            public int SpO2Reperfusio { get; set; }

            public List<float> PulseLineList { get; set; }

            public int Power { get; set; }
        }
        /// <summary>
        /// One chart trace: its title, unit and axis labels, plus the sample list Analysis appends
        /// to. LineValues is a plain List, so appends to it raise no collection change notification
        /// of their own.
        /// </summary>
        public class Term
        {
            public System.Collections.Generic.List<string> Yaxis { get; set; } = new System.Collections.Generic.List<string>();
            public System.Collections.Generic.List<int> LineValues { get; set; } = new System.Collections.Generic.List<int>();
            public int Y1 { get; set; } = 0;
            public int Y2 { get; set; } = 0;

            public int Id { get; set; }
            public string Title { get; set; }
            public int Max { get; set; }
            public string Unit { get; set; }
            public string Value { get; set; }
        }
        /// <summary>
        /// Every byte received since Init, appended chunk by chunk. Analysis decodes only the
        /// current chunk, not this list.
        /// </summary>
        private List<byte> DataList
        {
            get => _DataList;
            set
            {
                if (object.Equals(DataList, value))
                    return;
                _DataList = value;
                RaisePropertyChanged(nameof(DataList));
            }
        }
        /// <summary>
        /// Created by Init; each call reads the next chunk and advances filePosition.
        /// </summary>
        AnalyseDataHelper dataHelper = null;
        // The breath being filled in, kept across chunks until its field 0x08 arrives.
        V3Breath v3 = new V3Breath();

        int num = 3000;
        bool isAdd = false;
        /// <summary>
        /// Registrations are keyed by token strings, so senders must use the same tokens and
        /// payload types: a string for RealTimeViewInit and GetRealTimeData, and a V3Breath for
        /// SetV3State.
        /// </summary>
        public RealTimeViewModel()
        {
            MessengerInstance.Register<string>(this, "RealTimeViewInit", Init);
            // Breath values arrive in tenths, e.g. V3iInsp 125 shows 12.5, and leakage 125 shows
            // 12.5 too.
            MessengerInstance.Register<V3Breath>(this, "SetV3State", (v) =>
            {
                Exhale = v.V3iExp * 1.0 / 10.0;
                Inhale = v.V3iInsp * 1.0 / 10.0;
                // V3TV is shown unscaled, unlike the tenths values around it.
                Moisture = v.V3TV;
                Leak = v.V3Leakage / 10.0;
                Frequency = v.V3BPM * 1.0 / 10.0;
                // This reads back the Moisture and Frequency just set, so it must stay after them.
                // For example, V3TV 500 and V3BPM 150 give 500 × 15.0 / 1000 = 7.5. The string
                // round trip rounds to one decimal, and both steps use the current culture, so the
                // text parses back.
                Ventilate = Convert.ToDouble(((Moisture) * (Frequency) / 1000).ToString("0.0"));
            });
            MessengerInstance.Register<string>(this, "GetRealTimeData", (analyseId) =>
            {
                try
                {
                    // Invoke shows the message box on the UI thread, whatever thread calls the
                    // callback. filePosition is passed by ref so the helper can advance it.
                    var chunk = dataHelper.GetRealTimeData(analyseId, (err) =>
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                        {
                            MyMessageBox.Show(err);
                        }));
                    }, ref filePosition);
                    // The helper has already moved the position past these bytes, so every chunk
                    // that holds any is read now, however short.
                    if (chunk == null || chunk.Length == 0)
                        return;
                    // DataList and dataHelper are null until Init runs. The resulting exception,
                    // like any thrown by the helper or Analysis, ends in the empty catch, and the
                    // chunk is dropped.
                    DataList.AddRange(chunk);
                    Analysis(chunk);
                }
                catch (Exception)
                {
                }
            });
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Model;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Pressure;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Exhale;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Inhale;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Frequency;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Moisture;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Ventilate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Leak;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Spo2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Pulse;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _PI;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _UniformGridColumns;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<Term> _TermList;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<V3Breath> _V3BreathList;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<byte> _DataList;
        string TimeTrigger, SelfTrigger;
        void Init(string str)
        {
            Model = "";
            Pressure = 0;
            Exhale = 0;
            Inhale = 0;
            Frequency = 0;
            Moisture = 0;
            Leak = 0;
            Ventilate = 0;
            TermList = new ObservableCollection<Term>();
            InitMyTerm();
            V3BreathList = new ObservableCollection<V3Breath>();
            DataList = new List<byte>();
            v3 = new V3Breath();
            filePosition = 0;
            dataHelper = new AnalyseDataHelper();
        }

        /// <summary>
        /// Walks the chunk with index m. A frame is four bytes: the first has the high bit set and
        /// the other three have it clear. A matching frame is decoded and skipped as a whole; any
        /// other byte is skipped alone to resync. For example, 0x05 0x91 0x05 0x23 0x10 skips the
        /// stray 0x05, then decodes a type 2 frame at m = 1.
        /// </summary>
        void Analysis(byte[] chunk)
        {
            byte[] frame = new byte[6];
            int i, d1, d2, type;

            int m = 0;
            int length = chunk.Length;
            // Stops once fewer than four bytes remain, so only a partial frame at the end is left
            // unread.
            while (m + 3 < length)
            {
                frame[0] = chunk[m];
                frame[1] = chunk[m + 1];
                frame[2] = chunk[m + 2];
                frame[3] = chunk[m + 3];
                if (frame[0] >= 128 && frame[1] < 128 && frame[2] < 128 && frame[3] < 128)
                {
                    // Gives a type from 0 to 15; only types 2, 4, 5 and 6 change anything.
                    type = DecodeType(frame);
                    switch (type)
                    {
                        case 0:
                            break;
                        case 1:
                            break;
                        case 2:
                            // Type 2 carries two 12-bit samples, one for trace 0 and one for trace
                            // 1, so within Analysis these two traces always grow together.
                            DecodePA(frame, out d1, out d2);
                            TermList[0].LineValues.Add(d1);
                            TermList[1].LineValues.Add(d2);
                            break;
                        case 3:
                            break;
                        case 4:
                            DecodeCP(frame, out d1, out d2);
                            // Trace 2 gets d1 scaled by ten, so 40 becomes 400. A d2 of zero
                            // selects the SelfTrigger text; any other value selects TimeTrigger.
                            TermList[2].LineValues.Add(d1 * 10);
                            Model = d2 == 0 ? SelfTrigger : TimeTrigger;
                            break;
                        case 5:
                            // Type 5 frames carry a sub-id and a 16-bit value; the sub-id picks
                            // which breath field to fill.
                            DecodeSTATE(frame, out i, out d1);
                            switch (i)
                            {
                                case 0x00:
                                    // v3 is a field, so a breath split across two chunks keeps
                                    // its opening fields.
                                    v3 = new V3Breath();
                                    // With the 3000 zeros that InitMyTerm seeds, the smallest
                                    // start index possible is 2999.
                                    v3.V3Start = TermList[0].LineValues.Count - 1;
                                    v3.V3iInsp = d1;
                                    break;
                                case 0x01:
                                    v3.V3iExp = d1;
                                    break;
                                case 0x02:
                                    v3.V3TV = d1;
                                    break;
                                case 0x03:
                                    v3.V3Leakage = d1;
                                    break;
                                case 0x04:
                                    v3.V3BPM = d1;
                                    break;
                                case 0x05:
                                    v3.V3qTem = d1;
                                    break;
                                case 0x06:
                                    v3.V3qHum = d1;
                                    break;
                                case 0x07:
                                    v3.V3gHum = d1;
                                    break;
                                case 0x08:
                                    v3.V3AddHum = d1;
                                    // Sub-id 0x08 closes the breath and stores a copy of it;
                                    // sub-ids above 0x08 fall to the default and are ignored.
                                    V3BreathList.Add(v3);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case 6:
                            // Type 6 uses the same bit layout as type 5, with the sub-ids named by
                            // the FF_ID_SPO constants.
                            DecodeSPO(frame, out i, out d1);
                            switch (i)
                            {
                                case FF_ID_SPO_STATE:
                                    break;
                                case FF_ID_SPO_SPO2:
                                    Spo2 = d1;
                                    break;
                                case FF_ID_SPO_PLUSE:
                                    Pulse = d1;
                                    break;
                                case FF_ID_SPO_PORTINTO:
                                    // The raw value is in tenths, so 35 shows as 3.5.
                                    PI = d1 / 10.0;
                                    break;
                                case FF_ID_SPO_PLUSELINE:
                                    TermList[3].LineValues.Add(d1);
                                    break;
                                case FF_ID_SPO_POWER:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    m = m + 4;
                }
                else
                {
                    m = m + 1;
                }
            }

            // After the chunk, trace 3 is padded at the front with zeros to match the length of
            // trace 0, so the newest samples of both line up at the end. For example, counts 3100
            // and 3060 give dV 40, and 40 zeros are inserted. Padding waits until Pulse is above
            // zero, and a trace 3 that is already longer is left as it is.
            int dV = TermList[0].LineValues.Count - TermList[3].LineValues.Count;
            if (Pulse > 0 && dV > 0)
            {
                for (int C = 0; C < dV; ++C)
                {
                    TermList[3].LineValues.Insert(0, 0);
                }
            }
        }

        /// <summary>
        /// Takes bits 6 to 3 of the first byte: for 0x91, (0x91 &amp; 0x78) &gt;&gt; 3 gives 2.
        /// </summary>
        int DecodeType(byte[] data)
        {
            int i = (data[0] & 0x78) >> 3;
            return i;
        }

        /// <summary>
        /// d1 joins the first byte's low 3 bits, the second byte's 7 data bits and bits 6 to 5 of
        /// the third byte. d2 joins the third byte's low 5 bits and the fourth byte's 7 bits. Both
        /// therefore range from 0 to 4095. For 0x91 0x05 0x23 0x10, d1 = 512 + 20 + 1 = 533 and d2
        /// = 384 + 16 = 400.
        /// </summary>
        void DecodePA(byte[] data, out int d1, out int d2)
        {
            d1 = ((data[0] & 0x07) << 9) + (data[1] << 2) + ((data[2] & 0x60) >> 5);
            d2 = ((data[2] & 0x1f) << 7) + (data[3]);
        }

        /// <summary>
        /// ty joins the first byte's low 3 bits with bits 6 to 2 of the second, giving 0 to 255. d1
        /// joins the second byte's low 2 bits with the 7 bits of the third and fourth bytes, giving
        /// 0 to 65535. For 0xA8 0x04 0x01 0x2C, the type is 5, ty is 1 and d1 = 128 + 44 = 172, an
        /// exhale field that SetV3State shows as 17.2.
        /// </summary>
        void DecodeSTATE(byte[] data, out int ty, out int d1)
        {
            ty = ((data[0] & 0x07) << 5) + ((data[1]&0x7C)>>2);
            d1 = ((data[1] & 0x03) << 14) + (data[2] << 7) + (data[3]);
        }

        /// <summary>
        /// Same bit layout as DecodePA, applied to type 4 frames.
        /// </summary>
        void DecodeCP(byte[] data, out int d1, out int d2)
        {
            d1 = ((data[0] & 0x07) << 9) + (data[1] << 2) + ((data[2] & 0x60) >> 5);
            d2 = ((data[2] & 0x1f) << 7) + (data[3]);
        }
        /// <summary>
        /// Same bit layout as DecodeSTATE, applied to type 6 frames.
        /// </summary>
        void DecodeSPO(byte[] data, out int ty, out int d1)
        {
            ty = ((data[0] & 0x07) << 5) + ((data[1] & 0x7C) >> 2);
            d1 = ((data[1] & 0x03) << 14) + (data[2] << 7) + (data[3]);
        }
        /// <summary>
        /// Reads the trigger texts and trace titles from the application resources, then builds the
        /// four traces. TermList must already exist, because the traces are added to it.
        /// </summary>
        void InitMyTerm()
        {
            TimeTrigger = App.Current.Resources["TimeTrigger"].ToString();
            SelfTrigger = App.Current.Resources["SelfTrigger"].ToString();
            Term t1 = new Term();
            Term t2 = new Term();
            Term t3 = new Term();
            Term t4 = new Term();
            t1.Title = App.Current.Resources["sPressure"].ToString();
            t1.Id = 1;
            t1.Unit = "cmH20";
            t1.Value = "0.1";
            t1.Yaxis.Add("0");
            t1.Yaxis.Add("10");
            t1.Yaxis.Add("20");
            t1.Yaxis.Add("30");
            t1.Max = 300;


            t2.Title = App.Current.Resources["sAirflow"].ToString();
            t2.Id = 2;
            t2.Unit = "L/min";
            t2.Value = "0";
            t2.Yaxis.Add("0");
            t2.Yaxis.Add("100");
            t2.Yaxis.Add("200");
            t2.Yaxis.Add("300");
            t2.Max = 3000;

            t3.Title = App.Current.Resources["Capacity"].ToString();
            t3.Id = 3;
            t3.Unit = "length";
            t3.Value = "0";
            t3.Yaxis.Add("0");
            t3.Yaxis.Add("500");
            t3.Yaxis.Add("1000");
            t3.Max = 10000;
            t4.Title = "PPG";
            t4.Id = 4;
            t4.Unit = "";
            t4.Value = "0";
            t4.Yaxis.Add("0");
            t4.Yaxis.Add("150");
            t4.Yaxis.Add("300");
            t4.Max = 4095;

            // Seeds every trace with 3000 zeros, so all four start at the same length and trace 0
            // is never empty when a breath start reads its last index.
            for (int i = 0; i < 3000; ++i)
            {
                    t1.LineValues.Add(0);
                    t2.LineValues.Add(0);
                    t3.LineValues.Add(0);
                    t4.LineValues.Add(0);
            }

            // The order of these adds fixes the indexes Analysis uses, 0 to 3.
            TermList.Add(t1);
            TermList.Add(t2);
            TermList.Add(t3);
            TermList.Add(t4);
        }

        /// <summary>
        /// Read offset shared with the helper through ref; only Init resets it.
        /// </summary>
        private long filePosition;
    }
}
