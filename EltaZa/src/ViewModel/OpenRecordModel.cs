/*
 * Loads the list of recent record files and opens the OpenRecord dialog to show them. Each entry
 * from Utils.GetRecord is a path and a creation time joined by "@@". Only paths containing ".ds"
 * become rows in openData, which the command clears and refills on every run.
 */
using EltaZa.Libs;
using EltaZa.Views;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;

namespace EltaZa.ViewModel
{
    /// <summary>
    /// One row of the record list. Index is the entry's 1-based position in the full record list,
    /// not its position among the rows shown.
    /// </summary>
    public class OpenRecordModelData
    {
        public int Index { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public DateTime CreatedTime { get; set; }
    }

    public class OpenRecordModel : ViewModelBase
    {
        public RelayCommand ShowOpenRecordView
        {
            get { return new RelayCommand(_showOpenRecordView); }
        }

        private ObservableCollection<OpenRecordModelData> _openData;

        public ObservableCollection<OpenRecordModelData> openData
        {
            get { return _openData; }
            set
            {
                if (Equals(openData, value))
                    return;
                _openData = value;
                RaisePropertyChanged("ShowOpenRecordView");

                RaisePropertyChanged();
            }
        }

        private Visibility _vis;

        public Visibility vis
        {
            get { return _vis; }
            set
            {
                if (_vis == value)
                    return;
                _vis = value;
                RaisePropertyChanged();
            }
        }

        public OpenRecordModel()
        {
            openData = new ObservableCollection<OpenRecordModelData>();

        }

        /// <summary>
        /// For example, records [a.ds, b.txt, c.ds] give rows with Index 1 and 3.
        /// Convert.ToDateTime throws on an unparseable time part, and a ".ds" entry without "@@"
        /// throws on s[1]; either one stops the loop, keeping only the rows added so far.
        /// </summary>
        public void _showOpenRecordView()
        {
            vis = Visibility.Hidden;
            openData.Clear();
            List<string> recordStr = Utils.GetRecord();
            for (int i = 0; i < recordStr.Count; i++)
            {
                string[] s = Regex.Split(recordStr[i], "@@", RegexOptions.IgnoreCase);
                if (s[0].IndexOf(".ds") != -1)
                {
                    OpenRecordModelData record = new OpenRecordModelData();
                    record.Index = i + 1;

                    record.Name = Path.GetFileName(s[0]);

                    record.Path = s[0];

                    record.CreatedTime = Convert.ToDateTime(s[1]);
                    openData.Add(record);
                }
            }

            // ShowDialog blocks until the dialog closes; with no rows, the tips9 message is shown
            // instead.
            if (openData.Count!=0)
            {
                OpenRecord openRecord = new OpenRecord();
                openRecord.ShowDialog();

            }
            else
            {
                MyMessageBox.Show(App.Current.Resources["tips9"].ToString());
            }
            
        }
    }
}
