/*
 * Backs the remote-data query screen. After a "GetSNList" message it resets the filters to the
 * last month, loads the SNs of the current user's devices and queries the first one.
 * _CheckedSNData builds a filter string from the selected SN, the user ID and the date range,
 * fetches AnalyseData records through WebApi and fills DataList. Small records that are marked
 * unusable can be left out. The date, size, flag, data and SN properties all raise a change for
 * the CheckedSNData command name when set, so a view bound to that command re-reads it.
 */
using EltaZa.Libs;
using EltaZa.Model;
using EltaZa.Views;

using DRATEREX.Model;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace EltaZa.ViewModel.SignInView
{
    public class LongRangeControlViewModel : ViewModelBase
    {
        DateTime startTime;
        DateTime endTime;
        int invalidDataSizeLimit;
        bool hideInvalidData;
        ObservableCollection<AnalyseData> dataList;
        List<string> snList;
        string currentSN;

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime
        {
            get => startTime;
            set
            {
                if (DateTime.Equals(startTime, value))
                    return;
                startTime = value;
                RaisePropertyChanged("CheckedSNData");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime
        {
            get => endTime;
            set
            {
                if (DateTime.Equals(endTime, value))
                    return;
                endTime = value;
                RaisePropertyChanged("CheckedSNData");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 无效数据大小
        /// </summary>
        public int invalidDataSize
        {
            get => invalidDataSizeLimit;
            set
            {
                if (invalidDataSizeLimit == value)
                    return;
                invalidDataSizeLimit = value;
                RaisePropertyChanged("CheckedSNData");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 是否隐藏无效数据
        /// </summary>
        public bool HideInvalidData
        {
            get => hideInvalidData;
            set
            {
                if (hideInvalidData == value)
                    return;
                hideInvalidData = value;
                RaisePropertyChanged("CheckedSNData");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 显示的数据
        /// </summary>
        public ObservableCollection<AnalyseData> DataList
        {
            get => dataList;
            set
            {
                if (Equals(DataList, value))
                    return;
                dataList = value;
                RaisePropertyChanged("CheckedSNData");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// SN码列表
        /// </summary>
        public List<string> SNList
        {
            get => snList;
            set
            {
                if (Equals(SNList, value))
                    return;
                snList = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 当前选中的SN
        /// </summary>
        public string CurrentSN
        {
            get => currentSN;
            set
            {
                if (string.Equals(currentSN, value))
                    return;
                currentSN = value;
                RaisePropertyChanged("CheckedSNData");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 点击查询触发事件
        /// </summary>
        public RelayCommand<string> CheckedSNData => new RelayCommand<string>(_CheckedSNData);

        /// <summary>
        /// 构造函数
        /// </summary>
        public LongRangeControlViewModel()
        {
            Messenger.Default.Register<string>(this, "GetSNList", GetSNList);
        }

        /// <summary>
        ///  账户ID
        /// </summary>
        string userId;

        /// <summary>
        /// 用户账户
        /// </summary>
        /// <param name="str"></param>
        void GetSNList(string str = null)
        {
            StartTime = DateTime.Now.AddMonths(-1);
            EndTime = DateTime.Now;
            // The defaults are a one-month window ending now, a size threshold of 100000 and
            // invalid data hidden. They are applied again on every message, so earlier filter
            // choices are reset.
            invalidDataSize = 100000;
            HideInvalidData = true;
            DataList = new ObservableCollection<AnalyseData>();

            userId = INIHelper.UserID;

            // Only the SN strings of the user's devices are kept. When the list is not empty, the
            // first SN is queried at once so the screen opens with data.
            SNList = WebApi.GetUserEquipments(userId).Select(T => T.SN).ToList();
            if (SNList.Count == 0)
                CurrentSN = "";
            else
            {
                CurrentSN = SNList[0];
                _CheckedSNData(CurrentSN);
            }
        }

        /// <summary>
        /// 查询完成
        /// </summary>
        /// <param name="sn"></param>
        void _CheckedSNData(string sn)
        {
            if (!Utils.IsInternetAvailable())
                return;
            // The command parameter becomes the current SN, so the view can start a query for any
            // SN it passes.
            CurrentSN = sn;
            if (DataList != null)
                DataList.Clear();
            //数据查询条件
            string condition = $" EquipSN='{CurrentSN?.Replace("'", "''")}' AND CustomerId='{userId?.Replace("'", "''")}'";
            // Reversed dates are swapped, so a start later than the end still selects the range
            // between them instead of matching no rows.
            if (StartTime > EndTime)
            {
                DateTime dt = StartTime;
                StartTime = EndTime;
                EndTime = dt;
            }
            // The range covers whole days: BeginTime must be on or after the start date and no
            // later than 23:59:59 on the end date. A MinValue date adds no bound.
            if (StartTime != null && StartTime != DateTime.MinValue)
                condition += $" AND BeginTime>='{StartTime.ToString("yyyy-MM-dd")}'";
            if (EndTime != null && EndTime != DateTime.MinValue)
                condition += $" AND BeginTime<='{EndTime.ToString("yyyy-MM-dd")} 23:59:59'";

            #region 查询
            List<AnalyseData> lstData = WebApi.GetAnalyseDatas(condition);
            #endregion
            // A new empty collection replaces the cleared one before the records are checked, so
            // DataList stays empty when the query returns null.
            AnalyseData model = null;
            DataList = new ObservableCollection<AnalyseData>();
            if (lstData == null)
                return;
            //每条数据添加到列表
            for (int i = 0; i < lstData.Count; i++)
            {
                // With HideInvalidData on, a record whose UseState is not 1 is kept only if its
                // FileSize is larger than invalidDataSize. At the default of 100000, a record of
                // size 50000 with UseState 0 is dropped, while one of size 150000 is kept. Records
                // with UseState 1, and every record when the flag is off, are always added.
                model = lstData[i];
                //如果只显示有效数据
                if (HideInvalidData && model.UseState != 1)
                {
                    //数据大于指定的大小
                    if (lstData[i].FileSize > invalidDataSize)
                        DataList.Add(model);
                }
                else
                    DataList.Add(model);
            }
        }
    }
}
