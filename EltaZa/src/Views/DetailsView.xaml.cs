/*
 * Shows one recording and lets the user pick either the whole recording or one session from
 * sectionBox. The constructor parses the file once into analysisFile, which lives as long as the
 * window and is disposed when it closes. Each selection re-runs AnalysisData for the chosen block
 * and formats its figures into sectionInfo.
 */
using DRATEREX.Analysis;
using EltaZa.Libs;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EltaZa.Views
{
    /// <summary>
    /// DetailsView.xaml 的交互逻辑: one recording, section by section
    /// </summary>
    public partial class DetailsView : Window
    {
        private readonly AnalysisFile analysisFile = new AnalysisFile { isDetailsView = true };

        public DetailsView(string path)
        {
            InitializeComponent();
            Title = Path.GetFileName(path);
            // Read as CaseListModel reads it, with the details of every section kept.
            if (Path.GetExtension(path) == ".ds3")
            {
                // The extension test is case-sensitive, so '.DS3' takes the other reader.
                analysisFile.AnalysisV3Data(path);
            }
            else
            {
                analysisFile.AnalysisData(path);
            }
            // The file joins the recent-files list that OpenRecordModel shows.
            Utils.SetRecord(path);
            Closed += (s, e) => analysisFile.Dispose();
            sectionBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Index 0 shows all blocks and index n the n-th session.
        /// </summary>
        private void Section_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = sectionBox.SelectedIndex;
            var blocks = analysisFile.BlockList.Where(b => b.ID != analysisFile.BlankID).ToList();
            // After the all-blocks entry, entries follow the non-blank blocks in order, so index n
            // maps to blocks[n - 1]. A cleared selection (-1) or an index past the list is
            // ignored.
            if (index < 0 || index > blocks.Count)
            {
                return;
            }
            analysisFile.AnalysisData(index == 0 ? 0 : blocks[index - 1].ID);

            TimeSpan duration = TimeSpan.FromSeconds(analysisFile.DrawPressList.Length / analysisFile.HZ);
            // Hours come from TotalHours, so they don't wrap at 24: 3 h 5 min 7 s shows as
            // 3:05:07. Pressure and leak values are divided by 10, so 98 shows as 9.8. At HZ 100
            // mAHI is shown, otherwise mAI.
            sectionInfo.Text = analysisFile.startTime.ToString("yyyy-MM-dd HH:mm:ss") + "\n"
                + (int)duration.TotalHours + ":" + duration.ToString("mm\\:ss") + "\n"
                + Application.Current.Resources["sPressure"] + ": " + (analysisFile.PressAvg / 10.0).ToString("0.0") + " / P95 " + (analysisFile.PressP95 / 10.0).ToString("0.0") + " cmH2O\n"
                + "Leak P95: " + (analysisFile.LeakageP95 / 10.0).ToString("0.0") + "\n"
                + "AHI: " + (analysisFile.HZ == 100 ? analysisFile.mAHI : analysisFile.mAI) + "  OSA " + analysisFile.mOSACount + "  CSA " + analysisFile.mCSACount + "  HI " + analysisFile.mHICount + "\n"
                + Application.Current.Resources[analysisFile.MaskFitState];
        }
    }
}
