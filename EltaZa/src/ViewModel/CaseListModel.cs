/*
 * Builds a per-night summary of recording files for one view. When a FileInfo array arrives on the
 * messenger under the token "setCaseDataList", setDataList parses each recording file with
 * AnalysisFile into a CaseDataGrid row, keeps all rows in _caseList sorted newest first, and shows
 * the month of the newest row. The visible subset lives in caseList and is chosen either by month
 * (FilterCaseList, stepped by _switchMonth) or by the StartTime–EndTime range (_selectData). Each
 * change of the visible subset ends in SetSeriesCollection. It resets the chart description in
 * caseColumnSeroes, orders the rows oldest first and fills labels and values, then
 * InitCalculationAtt recomputes the summary strings and sends "DrawBarImg" on the UI thread.
 * getBitMapTime separately derives usage counts and percentages from the visible rows into
 * bitMapTime.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DRATEREX.Analysis;
using Dos.Common;
using EltaZa.Model;
using EltaZa.Views;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;


namespace EltaZa.ViewModel
{
    public class CaseListModel : ViewModelBase, INotifyPropertyChanged
    {
        private int _activeDtailsId;
        public int ActiveDtailsId
        {
            get { return _activeDtailsId; }
            set
            {
                if (_activeDtailsId == value) return;
                _activeDtailsId = value;
                RaisePropertyChanged();
            }
        }

          private DateTime _startTime = DateTime.Now;
        /// <summary>
        /// Start of the visible range: _selectData keeps rows whose Date is at or after it, and
        /// FilterCaseList sets it to the oldest shown row. A change also raises notifications for
        /// the three command properties. Their getters build a new RelayCommand on each read, so
        /// bound controls fetch fresh command objects.
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                // DateTime.Equals compares ticks only, so a value that differs only in Kind counts
                // as unchanged and raises nothing.
                if (DateTime.Equals(_startTime, value)) return;
                _startTime = value;
                RaisePropertyChanged("SetType");
                RaisePropertyChanged("SwitchMonth");
                RaisePropertyChanged("SelectData");
                RaisePropertyChanged();
            }
        }
         private DateTime _endTime;
        /// <summary>
        /// End of the visible range, inclusive in _selectData; FilterCaseList sets it to midnight
        /// after the newest shown day. Its initial value is DateTime.MinValue, so the first
        /// _selectData call finds StartTime later and swaps the two.
        /// </summary>
        public DateTime EndTime
        {
            get { return _endTime; }
            set
            {
                if (DateTime.Equals(_endTime, value)) return;
                _endTime = value;
                RaisePropertyChanged("SetType");
                RaisePropertyChanged("SwitchMonth");
                RaisePropertyChanged("SelectData");
                RaisePropertyChanged();
            }
        }
         private string _dateSection;
        /// <summary>
        /// Display text of the visible range, written by InitCalculationAtt as start and end in
        /// year/month/day form joined by " _ ".
        /// </summary>
        public string dateSection
        {
            get { return _dateSection; }
            set
            {
                if (string.Equals(_dateSection, value, StringComparison.Ordinal)) return;
                _dateSection = value;
                RaisePropertyChanged();
            }
        }
         private string _avgP95;
        /// <summary>
        /// This and the other avg* strings are written only by InitCalculationAtt as the mean over
        /// the visible rows, formatted with one decimal, avgHours with two.
        /// </summary>
        public string avgP95
        {
            get { return _avgP95; }
            set
            {
                if (string.Equals(_avgP95, value, StringComparison.Ordinal)) return;
                _avgP95 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgP90;
        public string avgP90
        {
            get { return _avgP90; }
            set
            {
                if (string.Equals(_avgP90, value, StringComparison.Ordinal)) return;
                _avgP90 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgP50;
        public string avgP50
        {
            get { return _avgP50; }
            set
            {
                if (string.Equals(_avgP50, value, StringComparison.Ordinal)) return;
                _avgP50 = value;
                RaisePropertyChanged();
            }
        }
         private string _allDay;
        /// <summary>
        /// Number of visible rows as text, placeholder rows included.
        /// </summary>
        public string allDay
        {
            get { return _allDay; }
            set
            {
                if (string.Equals(_allDay, value, StringComparison.Ordinal)) return;
                _allDay = value;
                RaisePropertyChanged();
            }
        }
         private string _avgAHI;
        public string avgAHI
        {
            get { return _avgAHI; }
            set
            {
                if (string.Equals(_avgAHI, value, StringComparison.Ordinal)) return;
                _avgAHI = value;
                RaisePropertyChanged();
            }
        }
         private string _avgHours;
        public string avgHours
        {
            get { return _avgHours; }
            set
            {
                if (string.Equals(_avgHours, value, StringComparison.Ordinal)) return;
                _avgHours = value;
                RaisePropertyChanged();
            }
        }
         private int _longHours = 0;
        /// <summary>
        /// Number of visible rows longer than 4 hours; shortHours counts every other row, so the
        /// two add up to allDay.
        /// </summary>
        public int longHours
        {
            get { return _longHours; }
            set
            {
                if (_longHours == value) return;
                _longHours = value;
                RaisePropertyChanged();
            }
        }
         private int _shortHours = 0;
        public int shortHours
        {
            get { return _shortHours; }
            set
            {
                if (_shortHours == value) return;
                _shortHours = value;
                RaisePropertyChanged();
            }
        }
         private string _TotalDuration;
        /// <summary>
        /// Sum of Hours over the visible rows, with two decimals.
        /// </summary>
        public string TotalDuration
        {
            get { return _TotalDuration; }
            set
            {
                if (string.Equals(_TotalDuration, value, StringComparison.Ordinal)) return;
                _TotalDuration = value;
                RaisePropertyChanged();
            }
        }
         private string _avgLeakage95;
        public string avgLeakage95
        {
            get { return _avgLeakage95; }
            set
            {
                if (string.Equals(_avgLeakage95, value, StringComparison.Ordinal)) return;
                _avgLeakage95 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgLeakage90;
        public string avgLeakage90
        {
            get { return _avgLeakage90; }
            set
            {
                if (string.Equals(_avgLeakage90, value, StringComparison.Ordinal)) return;
                _avgLeakage90 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgLeakage50;
        public string avgLeakage50
        {
            get { return _avgLeakage50; }
            set
            {
                if (string.Equals(_avgLeakage50, value, StringComparison.Ordinal)) return;
                _avgLeakage50 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgTV95;
        public string avgTV95
        {
            get { return _avgTV95; }
            set
            {
                if (string.Equals(_avgTV95, value, StringComparison.Ordinal)) return;
                _avgTV95 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgTV90;
        public string avgTV90
        {
            get { return _avgTV90; }
            set
            {
                if (string.Equals(_avgTV90, value, StringComparison.Ordinal)) return;
                _avgTV90 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgTV50;
        public string avgTV50
        {
            get { return _avgTV50; }
            set
            {
                if (string.Equals(_avgTV50, value, StringComparison.Ordinal)) return;
                _avgTV50 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgBPM95;
        public string avgBPM95
        {
            get { return _avgBPM95; }
            set
            {
                if (string.Equals(_avgBPM95, value, StringComparison.Ordinal)) return;
                _avgBPM95 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgBPM90;
        public string avgBPM90
        {
            get { return _avgBPM90; }
            set
            {
                if (string.Equals(_avgBPM90, value, StringComparison.Ordinal)) return;
                _avgBPM90 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgBPM50;
        public string avgBPM50
        {
            get { return _avgBPM50; }
            set
            {
                if (string.Equals(_avgBPM50, value, StringComparison.Ordinal)) return;
                _avgBPM50 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgIE95;
        public string avgIE95
        {
            get { return _avgIE95; }
            set
            {
                if (string.Equals(_avgIE95, value, StringComparison.Ordinal)) return;
                _avgIE95 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgIE90;
        public string avgIE90
        {
            get { return _avgIE90; }
            set
            {
                if (string.Equals(_avgIE90, value, StringComparison.Ordinal)) return;
                _avgIE90 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgIE50;
        public string avgIE50
        {
            get { return _avgIE50; }
            set
            {
                if (string.Equals(_avgIE50, value, StringComparison.Ordinal)) return;
                _avgIE50 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgMV95;
        public string avgMV95
        {
            get { return _avgMV95; }
            set
            {
                if (string.Equals(_avgMV95, value, StringComparison.Ordinal)) return;
                _avgMV95 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgMV90;
        public string avgMV90
        {
            get { return _avgMV90; }
            set
            {
                if (string.Equals(_avgMV90, value, StringComparison.Ordinal)) return;
                _avgMV90 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgMV50;
        public string avgMV50
        {
            get { return _avgMV50; }
            set
            {
                if (string.Equals(_avgMV50, value, StringComparison.Ordinal)) return;
                _avgMV50 = value;
                RaisePropertyChanged();
            }
        }
         private string _avgInspPress;
        public string avgInspPress
        {
            get { return _avgInspPress; }
            set
            {
                if (string.Equals(_avgInspPress, value, StringComparison.Ordinal)) return;
                _avgInspPress = value;
                RaisePropertyChanged();
            }
        }
         private string _avgExpPress;
        public string avgExpPress
        {
            get { return _avgExpPress; }
            set
            {
                if (string.Equals(_avgExpPress, value, StringComparison.Ordinal)) return;
                _avgExpPress = value;
                RaisePropertyChanged();
            }
        }
         private ObservableCollection<CaseDataGrid> _observableCaseList;
        /// <summary>
        /// Rows currently shown in the grid and chart; after SetSeriesCollection they are ordered
        /// oldest first. Several methods replace the whole collection rather than editing it, and
        /// this setter raises the change so bindings follow the new instance.
        /// </summary>
        public ObservableCollection<CaseDataGrid> caseList
        {
            get { return _observableCaseList; }
            set
            {
                if (Equals(_observableCaseList, value)) return;
                _observableCaseList = value;
                RaisePropertyChanged("SetType");
                RaisePropertyChanged("SwitchMonth");
                RaisePropertyChanged("SelectData");
                RaisePropertyChanged();
            }
        }
         private List<CaseDataGrid> __caseList;
        /// <summary>
        /// Every successfully parsed row, sorted newest first by setDataList; FilterCaseList,
        /// _selectData and _switchMonth all read or index into this order.
        /// </summary>
        private List<CaseDataGrid> _caseList
        {
            get { return __caseList; }
            set
            {
                if (Equals(__caseList, value)) return;
                __caseList = value;
                RaisePropertyChanged("SwitchMonth");
                RaisePropertyChanged("SelectData");
                RaisePropertyChanged();
            }
        }

         private CaseColumnSeroes _caseColumnSeroes;
        /// <summary>
        /// Chart description that InitSeriesOpt resets and SetSeriesCollection fills; its Type
        /// chooses which row value becomes the bar height.
        /// </summary>
        public CaseColumnSeroes caseColumnSeroes
        {
            get { return _caseColumnSeroes; }
            set
            {
                if (Equals(_caseColumnSeroes, value)) return;
                _caseColumnSeroes = value;
                RaisePropertyChanged("SetType");
                RaisePropertyChanged("SwitchMonth");
                RaisePropertyChanged("SelectData");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each read returns a new command bound to _setType, _switchMonth or _selectData.
        /// </summary>
        public RelayCommand<string> SetType
        {
            get { return new RelayCommand<string>(this._setType); }
        }
        public RelayCommand<string> SwitchMonth
        {
            get { return new RelayCommand<string>(_switchMonth); }
        }
        public RelayCommand SelectData
        {
            get { return new RelayCommand(_selectData); }
        }
         private string _imgMode = "";
        /// <summary>
        /// Payload of the "DrawBarImg" message; it is empty except while the two-argument _setType
        /// runs.
        /// </summary>
        private string imgMode
        {
            get { return _imgMode; }
            set
            {
                if (string.Equals(_imgMode, value, StringComparison.Ordinal)) return;
                _imgMode = value;
                RaisePropertyChanged("SetType");
                RaisePropertyChanged("SwitchMonth");
                RaisePropertyChanged("SelectData");
                RaisePropertyChanged();
            }
        }



        /// <summary>
        /// Starts with empty lists and the Duration chart, then subscribes setDataList to FileInfo
        /// arrays sent under the "setCaseDataList" token.
        /// </summary>
        public CaseListModel()
        {
            caseList = new ObservableCollection<CaseDataGrid>();
            _caseList = new List<CaseDataGrid>();
            caseColumnSeroes = new CaseColumnSeroes();
            caseColumnSeroes.Type = "Duration";
            Messenger.Default.Register<FileInfo[]>(this, "setCaseDataList", setDataList);
        }


        /// <summary>
        /// Usage summary filled by getBitMapTime. choice1 is the day span, choice2 the number of
        /// rows, choice3 the rows of 4 h or more and choice4 the rows under 4 h. The pro* fields
        /// give those counts as percentages of choice1, and the use* fields give mean hours per
        /// span day, per row, per long row and per short row.
        /// </summary>
        public struct BitMapTime
        {
            public int choice1;
            public int choice2;
            public int choice3;
            public int choice4;
            public string pro1;
            public string pro2;
            public string pro3;
            public string pro4;
            public string use1;
            public string use2;
            public string use3;
            public string use4;
            public double allTimeHours;       //总计时长(h)
            public List<int> exceedHour;      //超过多少小时 area
            public double avgHour;            //平均时长(h)
        }
        /// <summary>
        /// Holds default values until getBitMapTime runs, and is replaced as a whole on every call.
        /// </summary>
        public BitMapTime bitMapTime;


         private double _loadVal;
        /// <summary>
        /// Progress of setDataList from 0 to 100, updated after each file whether or not it parsed.
        /// </summary>
        public double loadVal
        {
            get { return _loadVal; }
            set
            {
                if (_loadVal == value) return;
                _loadVal = value;
                RaisePropertyChanged("loadVal");
            }
        }

        /// <summary>
        /// Rebuilds everything from the given files. It first empties both lists and runs
        /// _selectData so the chart and summaries reset. It then parses the files one by one,
        /// collects the names that failed into one message, sorts the rows newest first and shows
        /// the month of the newest row. A file with no usable content adds no row but still
        /// advances progress.
        /// </summary>
        private void setDataList(FileInfo[] inf)
        {
            _caseList.Clear();
            caseList = new ObservableCollection<CaseDataGrid>();
            _selectData();
            double num = 0;
            loadVal = 0;
            string errorMsg = "";
            for (int i = 0; i < inf.Length; i++)
            {
                try
                {
                    FileInfo f = inf[i];
                    // The test matches ".ds" anywhere in the full path, so .ds3 and other
                    // .ds-prefixed extensions pass; any other file is skipped without a warning
                    // but still counted in progress.
                    if (f.FullName.IndexOf(".ds") != -1)
                    {
                        {
                            string name_S = Path.GetFileNameWithoutExtension(f.FullName);
                            // File names hold the date as ddMMyyyy and are reordered for parsing.
                            // For example, "15032023" becomes "20230315". A name shorter than 8
                            // characters, or one that is not a date, throws. The catch below logs
                            // it and adds it to the warning, and the file is still counted in
                            // progress.
                            string name_yyyyMMdd = name_S.Substring(4, 4) + name_S.Substring(2, 2) + name_S.Substring(0, 2);
                            DateTime date = DateTime.ParseExact(name_yyyyMMdd, "yyyyMMdd",
                                System.Globalization.CultureInfo.CurrentCulture);

                            // The using block disposes the analysis object even when parsing
                            // throws, before the catch below records the file.
                            using (AnalysisFile analysisFile = new AnalysisFile())
                            {
                                analysisFile.isDetailsView = false;

                                // .ds3 files go to the V3 parser and every other matching
                                // extension goes to AnalysisData; exactly one of the two runs.
                                if (f.Extension == ".ds3")
                                {
                                    analysisFile.AnalysisV3Data(f.FullName);
                                }
                                if (f.Extension != ".ds3")
                                {
                                    analysisFile.AnalysisData(f.FullName);
                                }

                                // A row is built only when the analysis reports a positive
                                // duration and at least one block, because the row date is read
                                // from the first block; otherwise the file name joins the warning
                                // list.
                                if (analysisFile.mDuration > 0 & analysisFile.BlockList.Count > 0)
                                {
                                    var blockInfo = analysisFile.BlockList[0];

                                    CaseDataGrid caseRow = new CaseDataGrid();
                                    caseRow.ID = 0;
                                    // The row date comes from the start fields of the first block,
                                    // not from the file name, so rows sort by recording start time
                                    // within a day.
                                    caseRow.Date = new DateTime(blockInfo.iStartYear, blockInfo.iStartMon,
                                        blockInfo.iStartDay, blockInfo.iStartHour, blockInfo.iStartMinute,
                                        blockInfo.iStartSec);

                                    // Duration is the sample count divided by HZ in whole seconds.
                                    // For example, 108000 samples at 25 give 4320 s, so Duration
                                    // is "1:12:0" and Hours is 1 + 720/3600 = 1.2. Days are folded
                                    // into the hour count, so 100000 s reads "27:46:40", and
                                    // minutes and seconds are not zero-padded.
                                    TimeSpan timeSpan = new TimeSpan(0, 0, (analysisFile.DrawPressList.Length) / analysisFile.HZ);
                                    int hours = timeSpan.Days * 24 + timeSpan.Hours;
                                    caseRow.Duration = hours.ToString() + ":" + timeSpan.Minutes.ToString() + ":" + timeSpan.Seconds.ToString();
                                    caseRow.Hours = (hours + ((timeSpan.Minutes * 60 + timeSpan.Seconds) / (60d * 60d)));
                                    // Pressure, leakage and breath-rate values from the analysis
                                    // are divided by 10, so a raw 123 becomes 12.3. TV, IE and MV
                                    // are copied as they come, and IE is scaled later in
                                    // InitCalculationAtt.
                                    caseRow.AvgPress = analysisFile.PressAvg / 10.0;
                                    caseRow.MaxPress = analysisFile.PressMax / 10.0;
                                    caseRow.AHI = analysisFile.mAI;
                                    caseRow.Apnea = analysisFile.mOSACount + analysisFile.mCSACount;
                                    caseRow.P50 = analysisFile.PressP50 / 10.0;
                                    caseRow.P90 = analysisFile.PressP90 / 10.0;
                                    caseRow.P95 = analysisFile.PressP95 / 10.0;
                                    caseRow.Leakage95 = analysisFile.LeakageP95 / 10.0;
                                    caseRow.Leakage90 = analysisFile.LeakageP90 / 10.0;
                                    caseRow.Leakage50 = analysisFile.LeakageP50 / 10.0;
                                    caseRow.TV95 = analysisFile.TV_P95;
                                    caseRow.TV90 = analysisFile.TV_P90;
                                    caseRow.TV50 = analysisFile.TV_P50;
                                    caseRow.BPM95 = analysisFile.BPM_P95 / 10.0;
                                    caseRow.BPM90 = analysisFile.BPM_P90 / 10.0;
                                    caseRow.BPM50 = analysisFile.BPM_P50 / 10.0;
                                    caseRow.IE95 = analysisFile.IE_P95;
                                    caseRow.IE90 = analysisFile.IE_P90;
                                    caseRow.IE50 = analysisFile.IE_P50;
                                    caseRow.MV95 = analysisFile.MVV_P95;
                                    caseRow.MV90 = analysisFile.MVV_P90;
                                    caseRow.MV50 = analysisFile.MVV_P50;
                                    caseRow.InspPress = analysisFile.InspPresAvg / 10.0;
                                    caseRow.ExpPress = analysisFile.ExpPresAvg / 10.0;
                                    caseRow.Path = f.FullName;
                                    caseRow.LeakageAvg = analysisFile.LeakageAvg / 10f;
                                    // MaskFitState is used as a key into the application
                                    // resources, and that resource's text is stored. If the key is
                                    // absent the indexer gives null, ToString throws, and the file
                                    // goes to the warning list without a row.
                                    caseRow.MaskFit = Application.Current.Resources[analysisFile.MaskFitState].ToString();
                                    _caseList.Add(caseRow);
                                }
                                else
                                {
                                    errorMsg += f.Name + "\n";
                                }
                                analysisFile.Dispose();
                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                                GC.Collect();
                            }
                        }

                    }
                }
                catch (Exception)
                {
                    // Any exception from name parsing, analysis or row building ends here. The log
                    // text is fixed, so only the warning list names the file.
                    LogHelper.Error("列表数据解析错误", "日志", null);
                    errorMsg += inf[i].Name + "\n";
                }
                num++;
                // num is a double, so the ratio is not truncated: after 3 of 4 files, 3.0 / 4 *
                // 100 gives 75.
                loadVal = num / inf.Length * 100;
            }

            // Failed files are reported together in one box after the loop, one name per line
            // below the "tips10" resource text.
            if (errorMsg != "")
            {
                // The list is parsed on a pool thread, and a window can only open on the UI thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    MyMessageBox.Show(Application.Current.Resources["tips10"].ToString() + "\n" + errorMsg);
                }));
            }
            // Sorting newest first puts the latest recording at index 0, which the next call uses
            // to choose the month.
            sort(_caseList);
            // With no parsed rows nothing is filtered, and the view stays as the earlier
            // _selectData left it.
            if (_caseList != null && _caseList.Count != 0)
            {
                FilterCaseList(_caseList[0].Date.Year, _caseList[0].Date.Month);
            }
        }
        /// <summary>
        /// Sorts in place by Date, newest first, because the second argument is compared to the
        /// first.
        /// </summary>
        private void sort(List<CaseDataGrid> list)
        {
            list.Sort(delegate (CaseDataGrid st1, CaseDataGrid st2)
            {
                return st2.Date.CompareTo(st1.Date);
            });
        }


        /// <summary>
        /// Chart type switch used by the SetType command. Only the five types handled in
        /// InitSeriesOpt give the bars values.
        /// </summary>
        public void _setType(string type)
        {
            caseColumnSeroes.Type = type;
            SetSeriesCollection();
        }
        /// <summary>
        /// Same rebuild, but imgMode is set for its duration, so the "DrawBarImg" message sent from
        /// InitCalculationAtt carries the non-empty mode. It is cleared afterwards, so later
        /// rebuilds send an empty mode again.
        /// </summary>
        public void _setType(string type,string model)
        {
            imgMode = "下载图片";
            caseColumnSeroes.Type = type;
            SetSeriesCollection();
            imgMode = "";
        }

        /// <summary>
        /// Shows the rows whose Date lies between StartTime and EndTime, both ends inclusive, taken
        /// from _caseList in its newest-first order. A reversed range is swapped first through the
        /// property setters, so their notifications fire. Row times count: with EndTime at
        /// midnight, a row from 22:00 that same day falls outside.
        /// </summary>
        public void _selectData()
        {
            caseList.Clear();
            if (DateTime.Compare(StartTime, EndTime) > 0)
            {
                DateTime temp = StartTime;
                StartTime = EndTime;
                EndTime = temp;
            }

            foreach (var item in _caseList)
            {
                int curTime1 = DateTime.Compare(item.Date, StartTime);
                int curTime2 = DateTime.Compare(item.Date, EndTime);
                if (curTime1 >= 0 & curTime2 <= 0)
                    caseList.Add(item);
            }
            SetSeriesCollection();
        }

        /// <summary>
        /// Steps the visible month using neighbours in _caseList, which is newest first, while
        /// caseList is oldest first after SetSeriesCollection. "prev" takes the entry just after
        /// the oldest shown row, which is the next older recording, and shows its month. "next"
        /// takes the entry just before the newest shown row. Months without recordings are skipped,
        /// because the step follows rows, not the calendar.
        /// </summary>
        public void _switchMonth(string direction)
        {

            if (_caseList.Count == 0) return;
            // If nothing is shown, the newest month is shown instead of stepping.
            if (caseList.Count == 0)
            {
                FilterCaseList(_caseList[0].Date.Year, _caseList[0].Date.Month);
                return;
            }
            switch (direction)
            {
                case "prev":
                    {
                        // When IndexOf finds no match it gives -1, so "prev" lands on index 0, the
                        // newest month, while "next" gets -2 and returns.
                        int nextState = _caseList.IndexOf(caseList[0]) + 1;
                        // Stepping past the oldest entry leaves the view unchanged.
                        if (nextState < 0 || nextState >= _caseList.Count) return;
                        FilterCaseList(_caseList[nextState].Date.Year, _caseList[nextState].Date.Month);
                    }
                    break;
                case "next":
                    {

                        int nextState = _caseList.IndexOf(caseList[caseList.Count - 1]) - 1;
                        // Stepping past the newest entry leaves the view unchanged.
                        if (nextState < 0 || nextState >= _caseList.Count) return;
                        FilterCaseList(_caseList[nextState].Date.Year, _caseList[nextState].Date.Month);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows month m of year y. Matching rows keep the newest-first order of _caseList. If none
        /// match, one empty placeholder row per calendar day is shown instead, for example 29 rows
        /// for y=2024, m=2.
        /// </summary>
        public void FilterCaseList(int y, int m)
        {
            ObservableCollection<CaseDataGrid> lst = new ObservableCollection<CaseDataGrid>();
            foreach (var item in _caseList)
            {
                if (item.Date.Year == y && item.Date.Month == m)
                {
                    lst.Add(item);
                }
            }
            if (lst.Count <= 0)
            {
                int count = DateTime.DaysInMonth(y, m);
                for (int i = 0; i < count; i++)
                {
                    CaseDataGrid caseRow = new CaseDataGrid();
                    caseRow.ID = i;
                    caseRow.Path = "";
                    caseRow.Date = new DateTime(y, m, (i + 1));
                    caseRow.Duration = "0";
                    lst.Add(caseRow);
                }
            }
            // For real rows, which are newest first, StartTime becomes the oldest shown row's time
            // and EndTime becomes midnight after the newest shown day. Rows on 3 March 22:10 and
            // 20 March 23:00 give a range from 3 March 22:10 to 21 March 00:00.
            caseList = lst;
            StartTime = lst[lst.Count - 1].Date;
            EndTime = lst[0].Date;
            EndTime = EndTime.Date;
            EndTime = EndTime.AddDays(1);
            SetSeriesCollection();

        }
        /// <summary>
        /// Rebuilds the chart. It resets the axis and labels for the current Type, makes caseList
        /// oldest first, adds one "year/month/day" label and one value per row, and then recomputes
        /// the summaries. A Type outside the five cases gets labels but no values.
        /// </summary>
        public void SetSeriesCollection()
        {
            InitSeriesOpt();
            caseSort(1);
            foreach (var item in caseList)
            {
                caseColumnSeroes.Labels.Add(item.Date.Year.ToString()
                                            + "/" + item.Date.Month.ToString()
                                            + "/" + item.Date.Day.ToString());

                switch (caseColumnSeroes.Type)
                {
                    case "Duration":
                        // Hours is rounded to two decimals through a string round-trip in the
                        // current culture: 7.4567 becomes "7.46" and then 7.46.
                        caseColumnSeroes.Values.Add(Convert.ToDouble(item.Hours.ToString("0.00")));
                        break;
                    case "Pressure":
                        caseColumnSeroes.Values.Add(item.AvgPress);
                        break;
                    case "AHI":
                        caseColumnSeroes.Values.Add(item.AHI);
                        break;
                    case "P90":
                        caseColumnSeroes.Values.Add(item.P90);
                        break;
                    case "P95":
                        caseColumnSeroes.Values.Add(item.P95);
                        break;
                }
            }
            InitCalculationAtt();
        }

        /// <summary>
        /// Averages are plain means over every row in caseList, placeholder rows included. With no
        /// rows, count stays 0 and each division is 0/0, which yields NaN.
        /// </summary>
        public void InitCalculationAtt()
        {


            // A range from 3 March 2024 to 21 March 2024 gives "2024/3/3 _ 2024/3/21"; the times
            // of day are dropped.
            dateSection = StartTime.Year + "/" + StartTime.Month + "/" + StartTime.Day + " _ " + EndTime.Year + "/" +
                          EndTime.Month + "/" + EndTime.Day;
            double p50num = 0;
            double p90num = 0;
            double p95num = 0;
            double ahiNum = 0;
            double AvgPressNum = 0;
            double maxPressNum = 0;
            double apneaNum = 0;
            double hoursNum = 0;

            double Leakage95Num = 0;
            double Leakage90Num = 0;
            double Leakage50Num = 0;

            double TV95Num = 0;
            double TV90Num = 0;
            double TV50Num = 0;

            double BPM95Num = 0;
            double BPM90Num = 0;
            double BPM50Num = 0;

            double IE95Num = 0;
            double IE90Num = 0;
            double IE50Num = 0;

            double MV95Num = 0;
            double MV90Num = 0;
            double MV50Num = 0;

            double InspPressNum = 0;
            double ExpPressNum = 0;


            int longNum = 0;
            int shortNum = 0;
            double longAvgNum = 0;
            int count = 0;

            foreach (var item in caseList)
            {
                //P
                p95num += item.P95;
                p90num += item.P90;
                p50num += item.P50;

                //ahi
                ahiNum += item.AHI;

                //avp
                AvgPressNum += item.AvgPress;

                //apnea
                apneaNum += item.Apnea;

                //hours
                hoursNum += item.Hours;

                //leakage
                Leakage95Num += item.Leakage95;
                Leakage90Num += item.Leakage90;
                Leakage50Num += item.Leakage50;

                //tv
                TV95Num += item.TV95;
                TV90Num += item.TV90;
                TV50Num += item.TV50;

                //BPM
                BPM95Num += item.BPM95;
                BPM90Num += item.BPM90;
                BPM50Num += item.BPM50;

                //IE
                IE95Num += item.IE95;
                IE90Num += item.IE90;
                IE50Num += item.IE50;


                //MV
                MV95Num += item.MV95;
                MV90Num += item.MV90;
                MV50Num += item.MV50;


                //inspPres
                InspPressNum += item.InspPress;
                ExpPressNum += item.ExpPress;



                // More than 4 hours counts as long, so exactly 4 hours counts as short here,
                // unlike getBitMapTime, where 4 hours or more is in the long group.
                if (item.Hours > 4)
                {
                    longNum++;
                    longAvgNum += item.Hours;
                }
                else
                {
                    shortNum++;
                }

                if (item.MaxPress > maxPressNum) maxPressNum = item.MaxPress;

                count++;
            }
            avgP95 = (p95num / count).ToString("0.0");
            avgP90 = (p90num / count).ToString("0.0");
            avgP50 = (p50num / count).ToString("0.0");
            avgAHI = (ahiNum / count).ToString("0.0");
            avgHours = (hoursNum / count).ToString("0.00");

            TotalDuration = hoursNum.ToString("0.00");
            avgLeakage95 = (Leakage95Num / count).ToString("0.0");
            avgLeakage90 = (Leakage90Num / count).ToString("0.0");
            avgLeakage50 = (Leakage50Num / count).ToString("0.0");

            avgTV95 = (TV95Num / count).ToString("0.0");
            avgTV90 = (TV90Num / count).ToString("0.0");
            avgTV50 = (TV50Num / count).ToString("0.0");

            avgBPM95 = (BPM95Num / count).ToString("0.0");
            avgBPM90 = (BPM90Num / count).ToString("0.0");
            avgBPM50 = (BPM50Num / count).ToString("0.0");

            // IE sums were copied into the rows unscaled, so they are divided by 10 only here.
            avgIE95 = (IE95Num / count / 10).ToString("0.0");
            avgIE90 = (IE90Num / count / 10).ToString("0.0");
            avgIE50 = (IE50Num / count / 10).ToString("0.0");

            avgMV95 = (MV95Num / count).ToString("0.0");
            avgMV90 = (MV90Num / count).ToString("0.0");
            avgMV50 = (MV50Num / count).ToString("0.0");

            avgInspPress = (InspPressNum / count).ToString("0.0");
            avgExpPress = (ExpPressNum / count).ToString("0.0");

            allDay = count.ToString();
            longHours = longNum;
            shortHours = shortNum;

            // Dispatcher.Invoke runs the send synchronously on the UI thread, so receivers of
            // "DrawBarImg" are called before this method returns, even when it runs on the parsing
            // thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                Messenger.Default.Send<string>(imgMode, "DrawBarImg");
            }));
        }

        /// <summary>
        /// Clears the labels, values and Y-axis list, then sets the key, titles, unit, bar colour
        /// and Y-axis tick texts for the current Type, with ticks listed from the top of the axis
        /// down. An unknown Type keeps the earlier key, titles and colour with an empty Y-axis.
        /// </summary>
        public void InitSeriesOpt()
        {


            caseColumnSeroes.Labels.Clear();
            caseColumnSeroes.Values.Clear();
            caseColumnSeroes.YAxis.Clear();
            switch (caseColumnSeroes.Type)
            {
                case "Duration":
                    caseColumnSeroes.Key = "lvFileDuration";
                    caseColumnSeroes.Title = "Duration";
                    caseColumnSeroes.Subtitle = "Duration Bar";
                    caseColumnSeroes.Unit = "(Hours)";
                    caseColumnSeroes.Fill = "#20ff00";
                    caseColumnSeroes.YAxis = new List<string> { "24", "20", "16", "12", "8", "4", "0" };
                    break;
                case "Pressure":
                    caseColumnSeroes.Key = "lvFileAvgPress";
                    caseColumnSeroes.Title = "Avg Pressure";
                    caseColumnSeroes.Subtitle = "Avg Press Bar";
                    caseColumnSeroes.Unit = "(cmH2O)";
                    caseColumnSeroes.Fill = "#00fffc";
                    caseColumnSeroes.YAxis = new List<string> { "25","20", "15", "10", "5", "0" };
                    break;
                case "AHI":
                    caseColumnSeroes.Key = "lvFileAHI";
                    caseColumnSeroes.Title = "AHI";
                    caseColumnSeroes.Subtitle = "AHI Bar";
                    caseColumnSeroes.Unit = "";
                    caseColumnSeroes.Fill = "#008cff";
                    caseColumnSeroes.YAxis = new List<string> { "30", "25", "20", "15", "10", "5", "0" };
                    break;
                case "P90":
                    caseColumnSeroes.Key = "lvFileP90";
                    caseColumnSeroes.Title = "P90";
                    caseColumnSeroes.Subtitle = "Avg Press Bar";
                    caseColumnSeroes.Unit = "(cmH2O)";
                    caseColumnSeroes.Fill = "#ffa6ff";
                    caseColumnSeroes.YAxis = new List<string> { "25", "20", "15", "10", "5", "0" };
                    break;
                case "P95":
                    caseColumnSeroes.Key = "lvFileP95";
                    caseColumnSeroes.Title = "P95";
                    caseColumnSeroes.Subtitle = "Avg Press Bar";
                    caseColumnSeroes.Unit = "(cmH2O)";
                    caseColumnSeroes.Fill = "#FFE153";
                    caseColumnSeroes.YAxis = new List<string> { "25", "20", "15", "10", "5", "0" };
                    break;
                default:
                    break;
            }


        }

        /// <summary>
        /// Builds bitMapTime from caseList. Rows are counted in four hour bands: 5 h or more, 4 to
        /// under 5, 3 to under 4, and under 3. over3 sums the hours of the rows under 4 h, and
        /// exceedHour sums the rows of 4 h or more.
        /// </summary>
        public void getBitMapTime()
        {
            bitMapTime = new BitMapTime();
            bitMapTime.exceedHour = new List<int>();
            int atLeast5 = 0;
            int from4To5 = 0;
            int from3To4 = 0;
            int under3 = 0;
            double allTimeHours = 0;

            int choice2 = caseList.Count;

            int atLeast4 = 0;
            double exceedHour = 0;
            double over3 = 0;
            foreach (var item in caseList)
            {
                if (item.Hours >= 5)
                {
                    atLeast5++;
                }
                else if (item.Hours >= 4)
                {
                    from4To5++;
                }
                else if (item.Hours >= 3)
                {
                    from3To4++;
                    over3 += item.Hours;
                }
                else if (item.Hours < 3)
                {
                    under3++;
                    over3 += item.Hours;
                }
                // This counts nights of 4 h or more, so choice3 equals atLeast5 + from4To5.
                if (item.Hours >= 4)
                {
                    atLeast4++;
                    exceedHour += item.Hours;
                }
                allTimeHours += item.Hours;
            }
            int choice4 = from3To4 + under3;
            bitMapTime.allTimeHours = allTimeHours;
            // A single row counts as a one-day span; otherwise the span is the whole days between
            // the StartTime and EndTime dates. After FilterCaseList with rows on 3 and 20 March,
            // that is 21 March minus 3 March, which is 18 days.
            if (caseList.Count == 1)
            {
                bitMapTime.choice1 = 1;

            }
            else
            {
                TimeSpan timeSpan = EndTime.Date - StartTime.Date;
                bitMapTime.choice1 = Convert.ToInt32(timeSpan.TotalDays.ToString("0"));
            }
            bitMapTime.choice2 = choice2;
            bitMapTime.choice3 = atLeast4;
            bitMapTime.choice4 = choice4;
            bitMapTime.pro1 = "100.0";
            // Percentages are taken against the day span, not the row count: 2 rows over 18 days
            // give pro2 = 2 / 18 * 100 = "11.1". A zero count gives "0.0" without dividing.
            bitMapTime.pro2 = bitMapTime.choice2 == 0 ? "0.0" : ((bitMapTime.choice2 * 1.0) / (bitMapTime.choice1 * 1.0) * 100).ToString("0.0");
            bitMapTime.pro3 = bitMapTime.choice3 == 0 ? "0.0" : ((bitMapTime.choice3 * 1.0) / (bitMapTime.choice1 * 1.0) * 100).ToString("0.0");
            bitMapTime.pro4 = bitMapTime.choice4 == 0 ? "0.0" : ((bitMapTime.choice4 * 1.0) / (bitMapTime.choice1 * 1.0) * 100).ToString("0.0");
            // use1 spreads the total hours over every span day, use2 over the rows, use3 over the
            // rows of 4 h or more, and use4 over the rows under 4 h; a zero divisor gives "0".
            bitMapTime.use1 = bitMapTime.choice1 == 0 ? "0" : (allTimeHours / (bitMapTime.choice1 * 1.0)).ToString("0.00");
            bitMapTime.use2 = bitMapTime.choice2 == 0 ? "0" : (allTimeHours / (bitMapTime.choice2 * 1.0)).ToString("0.00");
            bitMapTime.use3 = bitMapTime.choice3 == 0 ? "0" : (exceedHour / (bitMapTime.choice3 * 1.0)).ToString("0.00");
            bitMapTime.use4 = bitMapTime.choice4 == 0 ? "0" : (over3 / (bitMapTime.choice4 * 1.0)).ToString("0.00");
            // Mean hours per row, rounded to two decimals through a string round-trip.
            bitMapTime.avgHour = double.Parse((allTimeHours / choice2).ToString("0.00"));
            // The four band counts are stored in order: 5 h or more, 4 to 5 h, 3 to 4 h, under 3
            // h.
            bitMapTime.exceedHour.Add(atLeast5);
            bitMapTime.exceedHour.Add(from4To5);
            bitMapTime.exceedHour.Add(from3To4);
            bitMapTime.exceedHour.Add(under3);

        }

        /// <summary>
        /// Orders caseList oldest first when state is 1 and newest first otherwise. Only the first
        /// two rows are compared, so the list must already be sorted one way or the other.
        /// Reversing replaces the collection, which raises caseList's change notification, and
        /// fewer than two rows are left as they are.
        /// </summary>
        private void caseSort(int state)
        {
            if (caseList.Count < 2) return;
            if (state == 1)
            {
                if (DateTime.Compare(caseList[0].Date, caseList[1].Date) > 0)
                {
                    caseList = new ObservableCollection<CaseDataGrid>(caseList.Reverse());
                }
            }
            else
            {
                if (DateTime.Compare(caseList[0].Date, caseList[1].Date) < 0)
                {
                    caseList = new ObservableCollection<CaseDataGrid>(caseList.Reverse());
                }
            }
        }

    }
}
