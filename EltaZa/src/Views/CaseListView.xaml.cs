/*
 * Draws a case list's bar chart and builds a Word report from it. Charts are drawn with GDI+
 * straight into the back buffer of a WPF WriteableBitmap. One routine either refreshes the
 * on-screen image or, when a "DrawBarImg" message carries the download text, renders a fixed-size
 * copy and saves it as a JPEG. ReportFormClick resets the isSaveImg counter and requests five
 * chart types with that text. The fifth download render then calls wordToTemplate, which draws a
 * pie chart and fills an Aspose.Words template with the user's data, the chart images and one
 * table row per case. The CaseListModel taken from the DataContext holds the data shared by all
 * these steps.
 */
using Aspose.Words.Tables;
using EltaZa.Libs;
using EltaZa.Model;
using EltaZa.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Libs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using NodeType = Aspose.Words.NodeType;
using Paragraph = Aspose.Words.Paragraph;
using ParagraphAlignment = Aspose.Words.ParagraphAlignment;
using Run = Aspose.Words.Run;

namespace EltaZa.Views
{
    /// <summary>
    /// CaseListView.xaml 的交互逻辑
    /// </summary>
    public partial class CaseListView : UserControl
    {
        /// <summary>
        /// Taken from the DataContext once in the constructor. Chart data, case rows, averages and
        /// pie data are all read from it.
        /// </summary>
        CaseListModel caseListModel;

        /// <summary>
        /// Counts download renders. It is set to 0 by ReportFormClick, and the fifth render after
        /// that starts the report. It is then parked at -100 so stray download renders cannot start
        /// it again.
        /// </summary>
        public int isSaveImg = -1;
        /// <summary>
        /// The chart type on screen when a report was started, restored once the report's charts
        /// are done.
        /// </summary>
        public string curentImgType = "";
        public CaseListView()
        {
            InitializeComponent();
            
            this.SizeChanged += new SizeChangedEventHandler(Window_Resize);
            // The cast throws if the DataContext is some other type.
            caseListModel = (CaseListModel)this.DataContext;
            caseListModel._setType("Duration");
             
            // Every "DrawBarImg" message sent to this view goes to newDrawBarImg, with the message
            // text deciding on-screen or download.
            Messenger.Default.Register<string>(this, "DrawBarImg", newDrawBarImg);
        }

        /// <summary>
        /// Resizes the image to its wrapper and redraws. DrawBarImg builds a new bitmap at the new
        /// pixel size, so the chart is redrawn rather than stretched.
        /// </summary>
        public void Window_Resize(object sender, SizeChangedEventArgs e)
        {
            barImg.Width = barImgWrap.ActualWidth;
            barImg.Height = barImgWrap.ActualHeight;
            DrawBarImg(barImg, caseListModel.caseColumnSeroes, "");
        }
         
        public void newDrawBarImg(string s)
        {
            // The download text marks an off-screen render. A detached Image fixed at 1046 x 280
            // gives the saved JPEG the same size whatever the window size, and barImg on screen is
            // left as it is.
            if (s == "下载图片")  //如果是单个图片下载
            {
                System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                img.Width = 1046;
                img.Height = 280;
                DrawBarImg(img, caseListModel.caseColumnSeroes, "downloadImg");
                return;
            }
            DrawBarImg(barImg, caseListModel.caseColumnSeroes, "");
        }

        public void DrawBarImg(System.Windows.Controls.Image img, global::EltaZa.Model.CaseColumnSeroes barConfig, string downloadImg = "")
        {
            var barValues = barConfig.Values;
            var labels = barConfig.Labels ;
            double offset_left = 40;//偏移left
            double offset_top = 40;//偏移top
            double right_required = 18;//右侧需要
            double bottom_required = 80;//底部需要
            int font_size = 9;//字体大小，根据Image大小调整

            // Download renders get a bigger font, a thinner right margin and more room at the
            // bottom for the rotated labels. Value labels above the bars are also left off for
            // them further down.
            if (downloadImg != "")
            {
                offset_left = 40;
                right_required = 2;
                bottom_required = 100;
                font_size = 12;
            }

            // The sizes go through PrimaryScreen's scale before the margins are taken off. Width
            // and Height, capitalised, are the plot area left inside the margins.
            double width = PrimaryScreen.GetScalePixel(img.Width);
            double height = PrimaryScreen.GetScalePixel(img.Height);

            double Width = width - offset_left - right_required;
            double Height = height - offset_top - bottom_required;
            
            // Bgr24 and GDI+'s Format24bppRgb lay out each pixel as the same three bytes, blue,
            // green, red. That lets the GDI+ Bitmap below draw straight into this buffer.
            var wit = new WriteableBitmap((int)width, (int)height, PrimaryScreen.DpiX, PrimaryScreen.DpiY, System.Windows.Media.PixelFormats.Bgr24, null);
            img.Source = wit;

            // The back buffer may only be written between Lock and Unlock. The GDI+ bitmap wraps
            // its memory and stride, so all drawing through g lands in the WPF image.
            wit.Lock();
            using (var bmp = new System.Drawing.Bitmap((int)width, (int)height, wit.BackBufferStride, System.Drawing.Imaging.PixelFormat.Format24bppRgb, wit.BackBuffer))
            {
                var g = System.Drawing.Graphics.FromImage(bmp);
                g.Clear(System.Drawing.Color.White);
                var yAxisLabels = barConfig.YAxis;
                //Left
                Font font = new Font("微软雅黑", font_size);

                // The title is the localised resource text under barConfig.Key, centred over the
                // plot area and within the top margin.
                var leftAxisText = System.Windows.Application.Current.Resources[barConfig.Key].ToString();
                
                SizeF sf = g.MeasureString(leftAxisText, font); //测试打印出的汉字所占的区域大小，  



                DrawText(g, leftAxisText, Width/2 + offset_left - sf.Width/2, offset_top /2 - sf.Height /2, "#000", font_size);

                // Labels are spread evenly from top to bottom, with YAxis[0] at the top. For
                // example, 5 labels on a 200-pixel plot sit at y = 40, 90, 140, 190 and 240.
                double sectionHeight = Height / (yAxisLabels.Count - 1);
                for (int i = 0; i < yAxisLabels.Count; i++)
                {
                    double iy = sectionHeight * i + offset_top;
                    // The last label lies on the plot's bottom edge, which the frame rectangle
                    // draws, so no dashed line is drawn there.
                    if(i != yAxisLabels.Count -1)
                        DrawdLine(g, offset_left, iy, offset_left + Width, iy, "#999", true);
                    sf = g.MeasureString(yAxisLabels[i], font);
                    // Each label is right-aligned 2 pixels left of the plot and centred on its
                    // grid line.
                    DrawText(g, yAxisLabels[i], offset_left - sf.Width - 2, iy - sf.Height /2 , "#999", font_size);
                }

                //plot
                double offsetLeft = 10;
                double barWidth = 0;
                // Below 31 bars, the width is sized as if there were 31 bars, then the spare space
                // is split evenly into n+1 gaps. For example, Width 500 with 10 bars gives a bar
                // width of (500-100)/31 ≈ 12.9 and gaps of (500-129)/11 ≈ 33.7.
                if (barValues.Count < 31)
                {
                    barWidth = (Width - offsetLeft * barValues.Count) / 31;
                    offsetLeft = (Width - barWidth * barValues.Count) /(barValues.Count + 1);
                }else
                {
                    // From 31 bars up there are no gaps and the bars share the width equally, for
                    // example 62 bars in 620 pixels are 10 wide.
                    offsetLeft = 0;
                    barWidth = (Width - offsetLeft * barValues.Count) / barValues.Count;
                }

                var fontBrush = new SolidBrush(ColorTranslator.FromHtml("#999"));

                // The top y label is the scale's maximum, so it must parse as an integer. Bar
                // heights and colours are both measured against it.
                int maxYaxis = int.Parse(barConfig.YAxis[0]);
                //绘制标签
                for (int i = 0; i < barValues.Count; i++)
                {
                    // The left margin, plus i+1 gaps, plus the i bars before this one.
                    var x = offsetLeft*(i+1)+barWidth*(i) + offset_left;
                    // For example, with a maximum of 10 and a 160-pixel plot, a value of 5 gives
                    // 80 pixels. Values above the maximum are capped at the plot height so the bar
                    // stays inside the frame.
                    var barValue_height = Height/maxYaxis*barValues[i];//高度
                    barValue_height = barValue_height > Height ? Height : barValue_height;
                    
                    // The bar colour is read from fillColor.png in the program folder. The value's
                    // share of the maximum picks a column, kept from 1 to width-1 so it stays
                    // inside the image, and the pixel in row 10 of that column is used.
                    using (Bitmap fillColor = new Bitmap(SimpleFilesTool.ProgramRootDirectory +"\\fillColor.png"))
                    {
                        var scaleValue = barValues[i] * fillColor.Width / maxYaxis;
                        scaleValue = scaleValue < 1 ? 1 : scaleValue;
                        scaleValue = (scaleValue > fillColor.Width - 1) ? fillColor.Width - 1 : scaleValue;

                        Color barColor = fillColor.GetPixel((int)scaleValue, 10);
                         
                        var b = new SolidBrush(barColor);
                        var re = new System.Drawing.Rectangle((int)x, (int)(Height + offset_top - barValue_height), (int)barWidth, (int)barValue_height);
                        g.FillRectangle(b, re);
                        b.Dispose();
                    }
                    if (downloadImg == "")
                    { 
                        // Value labels appear only on screen, only with more than 30 pixels free
                        // above the bar, and only with fewer than 55 bars.
                        if (Height - barValue_height > 30 && barValues.Count < 55)
                        {
                            sf = g.MeasureString(barValues[i].ToString(), font); //测试打印出的汉字所占的区域大小，  
                            DrawText(g, barValues[i].ToString(), x + barWidth / 2 - sf.Width / 2, offset_top + Height - barValue_height - 20, "#999", font_size);
                        }
                    }

                    sf = g.MeasureString(labels[i], font); //测试打印出的汉字所占的区域大小，  

                    // After the 270° turn the text reads upward. Its end sits on the plot's bottom
                    // edge and it runs down from there by its own length. Taking half the text
                    // height off the bar centre centres it under the bar.
                    System.Drawing.Point point = new System.Drawing.Point((int)(x- sf.Height/2+barWidth/2), (int)(Height + offset_top + sf.Width/2));
                    DrawStringAndRotateAt(g,font,fontBrush,labels[i],point);
                }

                DrawRectangle(g, offset_left, offset_top, Width, Height, "#999");
                // Download renders save the picture and count toward starting the report.
                if (downloadImg != "")
                {
                    try
                    {
                        // The file is named after the chart's title, and wordToTemplate loads the
                        // charts by those names. A failed save is ignored and the count still
                        // advances.
                        bmp.Save(WordTool.TestImagePath + barConfig.Title + ".jpg");
                    }
                    catch(Exception )
                    {
 
                    }

                    // After ReportFormClick sets 0, the five renders see 0, 1, 2, 3 and 4, so the
                    // fifth one starts the report. Its own JPEG is already saved by then.
                    if(isSaveImg >3)
                    {
                        wordToTemplate();
                        isSaveImg = -100;
                        // Brings the screen back to the chart type shown before the report.
                        caseListModel._setType(this.curentImgType);
                    }

                    isSaveImg++;
                }
                g.Flush();

                g.Dispose();
                g = null;
            }
            // Marks the whole bitmap as changed so WPF redraws it after Unlock.
            wit.AddDirtyRect(new System.Windows.Int32Rect(0, 0, (int)width, (int)height));
            wit.Unlock();
        }


        //绘制坐标系的虚线和坐标标签
        public void DrawdLine(System.Drawing.Graphics graphics, double x1, double y1, double x2, double y2, string color, bool dashed, double lineWt = 1.0)
        {
            Pen pen_d = new Pen(System.Drawing.ColorTranslator.FromHtml(color), (float)lineWt);

            if (dashed)
            {
                // 创建两值交替的浮点数值数组。 这些数字指定破折线或虚线和空格的长度。
                float[] vals = { 5, 5 };  //下划线-空格-下划线 
                // Gives 5 units of line and 5 of gap, scaled by the pen width.
                pen_d.DashPattern = vals;    //这句增加何时使其成为虚线，改变dashpattern  
            }
            graphics.DrawLine(pen_d, (float)x1, (float)y1, (float)x2, (float)y2);
            pen_d.Dispose();
        }

        //坐标表示的文字
        public void DrawText(System.Drawing.Graphics graphics, string str, double x, double y, string color, int fontSize)
        {
            // Creates and disposes its own font and brush on each call. The x and y values place
            // the top-left corner of the text.
            using (Font StringFont = new Font("微软雅黑", fontSize))
            using (var fontBrush = new SolidBrush(ColorTranslator.FromHtml(color)))
                graphics.DrawString(str, StringFont, fontBrush, (float)x, (float)y);
        }

        //旋转文字
        public static void DrawStringAndRotateAt(System.Drawing.Graphics g, Font font, System.Drawing.SolidBrush brush, string strChar, System.Drawing.Point rotatePoint )
        {
            SizeF sf = g.MeasureString(strChar, font); //测试打印出的汉字所占的区域大小，  
            System.Drawing.Drawing2D.Matrix mat = new System.Drawing.Drawing2D.Matrix();
            // Turns the drawing 270° about the label point. Text drawn starting half its width
            // left of the point then runs upward, ending half its width above the point.
            mat.RotateAt(270, rotatePoint);
            g.Transform = mat; //这一行是关键代码，用以设置Graphics类新呈现图形的转换矩阵。 
            g.DrawString(strChar, font, brush, rotatePoint.X - sf.Width/2, rotatePoint.Y);


            // Adding 90° about the same point makes a full turn, so the transform set next leaves
            // later drawing unrotated.
            mat.RotateAt(90, rotatePoint);
            g.Transform = mat; //这一行是关键代码，用以设置Graphics类新呈现图形的转换矩阵。 

            mat.Dispose();
        }
        //坐标矩阵
        public void DrawRectangle(System.Drawing.Graphics graphics, double left, double top, double wt, double ht, string color)
        {
            Pen pen_d = new Pen(System.Drawing.ColorTranslator.FromHtml(color));

            // The coordinates are cut down to whole pixels.
            var rect = new System.Drawing.Rectangle((int)left, (int)top, (int)wt, (int)ht);
            graphics.DrawRectangle(pen_d, rect);
            pen_d.Dispose();
        }

        /*************数据表格双击事件*******************/
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {//打开重新测试案例
            // Does nothing when no row is selected. The selected row must be a CaseDataGrid.
            if (exDataGrid.SelectedItem == null) return;
            string file = ((CaseDataGrid)exDataGrid.SelectedItem).Path;
            // Shows the tips6 message and stops when the path is empty, null or names no file.
            if (file == "" || file == null || !File.Exists(file))//文件目录不存在
            {
                MyMessageBox.Show(System.Windows.Application.Current.Resources["tips6"].ToString());
                return;
            }

            //窗口每次始终只有一个  
            foreach (Window item in Application.Current.Windows)
            {
                if (item is DetailsView)
                {
                    item.Close();
                }
            }
            // The detail window opens on the selected case's file.
            var detailsView = new DetailsView(file);
            detailsView.Show();
        }

        /// <summary>
        /// 点击报告
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ReportFormClick(object sender, RoutedEventArgs e)
        {
            // With no cases there is nothing to report, which also keeps wordToTemplate from
            // reading CaseList[0] of an empty list.
            if (caseListModel.caseList.Count == 0) return;
            // Restarts the render count and remembers the current chart type so it can be put back
            // after the fifth chart.
            isSaveImg = 0;
            curentImgType = caseListModel.caseColumnSeroes.Type;
            List<string> types = new List<string> { "Duration", "Pressure", "AHI", "P90", "P95" };

            for (int i = 0; i < types.Count; i++)
            {
                // Each type is requested with the download text, one after another, in this order.
                caseListModel._setType(types[i],"下载图片");
            }
        }


        //从报告保存为模板
        private void wordToTemplate()
        {
            //////获取病例数据
            var userInfo = ((UserInfoModel)caseUserInfo.DataContext).userInfo;
            var CaseList = caseListModel.caseList;
            // An empty or null folder ends the report with nothing written.
            var dir = Utils.SelectedPath("");//日期文件夹目录
            if (dir == "" || dir == null) { return; }
            var repListReport = System.Windows.Application.Current.Resources["repListReport"].ToString();
             
            // The output file takes the localised report name, like the template it is built from.
            string outPath = dir + "\\" + repListReport + ".docx";

            // Stops with the tips3 message when the output file is already in use.
            bool inUse = Utils.IsFileInUse(outPath);
            if (inUse)
            {
                MyMessageBox.Show(System.Windows.Application.Current.Resources["tips3"].ToString());
                return;
            }


            // Draws and saves pieTimeImg.jpg before the template is filled. BitMap(true) also
            // refreshes bitMapTime, which is read next.
            BitMap(true);
            var allTime = caseListModel.bitMapTime;
            //获取duration图片长宽
            System.Drawing.Bitmap img = new System.Drawing.Bitmap(WordTool.TestImagePath + "Duration.jpg");
            // Half the saved Duration chart's pixel size is used for all five bar charts in the
            // document. At a scale of 1, a 1046 x 280 chart is placed at 523 x 140.
            int imgWidth = img.Width / 2;
            int imgHeight = img.Height / 2;
            img.Dispose();



            // Each key is paired with a text value for word.Execute.
            var data = new Dictionary<string, string>();
                data.Add("name", userInfo.Name);
                data.Add("age", userInfo.Age.ToString());
                data.Add("sex", Utils.TranSex(userInfo.Sex));
                data.Add("prescoco", userInfo.Neck.ToString());

                data.Add("tel", userInfo.Tel);
                data.Add("e_mail", userInfo.E_mail);
                data.Add("weight", userInfo.Weight);
                data.Add("height", userInfo.Height);
                // The date range runs from the first to the last entry, in list order.
                data.Add("dateSection", CaseList[0].Date.ToString("dd-MM-yyyy") + " _ " + CaseList[CaseList.Count - 1].Date.ToString("dd-MM-yyyy"));
                data.Add("avgP95", caseListModel.avgP95);
                data.Add("avgP90", caseListModel.avgP90);
                data.Add("avgP50", caseListModel.avgP50);
                data.Add("avgLeakage95", caseListModel.avgLeakage95);
                data.Add("avgLeakage90", caseListModel.avgLeakage90);
                data.Add("avgLeakage50", caseListModel.avgLeakage50);
                data.Add("avgTV95", caseListModel.avgTV95);
                data.Add("avgTV90", caseListModel.avgTV90);
                data.Add("avgTV50", caseListModel.avgTV50);
                data.Add("avgBPM95", caseListModel.avgBPM95);
                data.Add("avgBPM90", caseListModel.avgBPM90);
                data.Add("avgBPM50", caseListModel.avgBPM50);
                data.Add("avgIE95", caseListModel.avgIE95);
                data.Add("avgIE90", caseListModel.avgIE90);
                data.Add("avgIE50", caseListModel.avgIE50);
                data.Add("avgMV95", caseListModel.avgMV95);
                data.Add("avgMV90", caseListModel.avgMV90);
                data.Add("avgMV50", caseListModel.avgMV50);
                data.Add("avgInspPress", caseListModel.avgInspPress);
                data.Add("avgExpPress", caseListModel.avgExpPress);
                data.Add("avgAHI", caseListModel.avgAHI);
                data.Add("allDay", caseListModel.allDay);
                data.Add("longHours", caseListModel.longHours.ToString());
                data.Add("shortHours", caseListModel.shortHours.ToString());
                data.Add("avgHours", caseListModel.avgHours);
                data.Add("TotalDuration", caseListModel.TotalDuration);
                // Total hours get one decimal; the four a_day counts are shown as whole numbers.
                data.Add("allTimeHours", allTime.allTimeHours.ToString("0.0"));

                data.Add("a_day1", allTime.choice1.ToString("0"));
                data.Add("a_day2", allTime.choice2.ToString("0"));
                data.Add("a_day3", allTime.choice3.ToString("0"));
                data.Add("a_day4", allTime.choice4.ToString("0"));
                data.Add("a_pro1", allTime.pro1);
                data.Add("a_pro2", allTime.pro2);
                data.Add("a_pro3", allTime.pro3);
                data.Add("a_pro4", allTime.pro4);
                data.Add("a_time1", allTime.use1);
                data.Add("a_time2", allTime.use2);
                data.Add("a_time3", allTime.use3);
                data.Add("a_time4", allTime.use4);

            var word = new AsposeWordHelper();

            string TempAddress = WordTool.WordTemplateDirectory + repListReport + ".docx";
            word.OpenTempelte(TempAddress);
            //截图
            word.AddImage(WordTool.TestImagePath + "logo.png", "logo", 90, 26);
            word.AddImage(WordTool.TestImagePath + "logo1.png", "logo1", 90, 26);
            word.AddImage(WordTool.TestImagePath + "pieTimeImg.jpg", "pieTimeImg", 280, 140);
            word.AddImage(WordTool.TestImagePath + "Duration.jpg", "Duration", imgWidth, imgHeight);
            word.AddImage(WordTool.TestImagePath + "Avg Pressure.jpg", "Avg", imgWidth, imgHeight);
            word.AddImage(WordTool.TestImagePath + "AHI.jpg", "AHI", imgWidth, imgHeight);
            word.AddImage(WordTool.TestImagePath + "P90.jpg", "P90", imgWidth, imgHeight);
            word.AddImage(WordTool.TestImagePath + "P95.jpg", "P95", imgWidth, imgHeight);

            //表格

            if (CaseList != null && CaseList.Count > 0)
            {
                int dataSourceCount = CaseList.Count;
                int rowIndex = 1;
                var tables = word.GetAllTable();
                var curentLanguage = System.Windows.Application.Current.Resources["language"].ToString();

                // The case table is the fifth table in the template. Row 0 is the header and row 1
                // the first data row.
                int ordered_index = 4;
                Table table = tables[ordered_index];

                // Adds one row for each case after the first. For example, 3 cases add 2 rows, so
                // rows 1 to 3 hold the data.
                for (int rowCountIndex = 1; rowCountIndex < dataSourceCount; rowCountIndex++)
                {
                    //格式复制
                    Row row = new Row(table.Document);
                    table.Rows.Add(row);

                    for (int colCountIndex = 0; colCountIndex < 10; colCountIndex++)
                    {
                        // New rows get 10 empty cells, one for each column filled below.
                        row.AppendChild(new Cell(table.Document));
                    }
                }

                //赋值
                foreach (CaseDataGrid caseRow in CaseList)
                {
                    Paragraph paragraph;
                    paragraph = CreateCellParagraph(table);
                    paragraph.AppendChild(new Run(table.Document, caseRow.Date.ToString("dd-MM-yyyy")));
                    // Each cell is emptied before its new paragraph goes in, so template text or
                    // leftovers never sit beside the value.
                    table.Rows[rowIndex].Cells[0].RemoveAllChildren();
                    table.Rows[rowIndex].Cells[0].AppendChild(paragraph);

                    paragraph = CreateCellParagraph(table);
                    paragraph.AppendChild(new Run(table.Document, caseRow.Duration.ToString()));
                    table.Rows[rowIndex].Cells[1].RemoveAllChildren();
                    table.Rows[rowIndex].Cells[1].AppendChild(paragraph);

                    paragraph = CreateCellParagraph(table);
                    paragraph.AppendChild(new Run(table.Document, caseRow.AvgPress.ToString()));
                    table.Rows[rowIndex].Cells[2].RemoveAllChildren();
                    table.Rows[rowIndex].Cells[2].AppendChild(paragraph);

                    paragraph = CreateCellParagraph(table);
                    paragraph.AppendChild(new Run(table.Document, caseRow.MaxPress.ToString()));
                    table.Rows[rowIndex].Cells[3].RemoveAllChildren();
                    table.Rows[rowIndex].Cells[3].AppendChild(paragraph);

                    paragraph = CreateCellParagraph(table);
                    paragraph.AppendChild(new Run(table.Document, caseRow.AHI.ToString()));
                    table.Rows[rowIndex].Cells[4].RemoveAllChildren();
                    table.Rows[rowIndex].Cells[4].AppendChild(paragraph);

                    paragraph = CreateCellParagraph(table);
                    paragraph.AppendChild(new Run(table.Document, caseRow.Apnea.ToString()));
                    table.Rows[rowIndex].Cells[5].RemoveAllChildren();
                    table.Rows[rowIndex].Cells[5].AppendChild(paragraph);

                    paragraph = CreateCellParagraph(table);
                    paragraph.AppendChild(new Run(table.Document, caseRow.P90.ToString()));
                    table.Rows[rowIndex].Cells[6].RemoveAllChildren();
                    table.Rows[rowIndex].Cells[6].AppendChild(paragraph);

                    paragraph = CreateCellParagraph(table);
                    paragraph.AppendChild(new Run(table.Document, caseRow.P95.ToString()));
                    table.Rows[rowIndex].Cells[7].RemoveAllChildren();
                    table.Rows[rowIndex].Cells[7].AppendChild(paragraph);

                    paragraph = CreateCellParagraph(table);
                    // Leakage is shown with one decimal; the other values use their default text
                    // form.
                    paragraph.AppendChild(new Run(table.Document, caseRow.LeakageAvg.ToString("0.0")));
                    table.Rows[rowIndex].Cells[8].RemoveAllChildren();
                    table.Rows[rowIndex].Cells[8].AppendChild(paragraph);

                    paragraph = CreateCellParagraph(table);
                    paragraph.AppendChild(new Run(table.Document, caseRow.MaskFit.ToString()));
                    table.Rows[rowIndex].Cells[9].RemoveAllChildren();
                    table.Rows[rowIndex].Cells[9].AppendChild(paragraph);

                    // The row's text is set in 9-point 微软雅黑 on its own runs.
                    foreach (Run run in table.Rows[rowIndex].GetChildNodes(NodeType.Run, true))
                    {
                        run.Font.Name = "微软雅黑";
                        run.Font.Size = 9;
                    }
                    rowIndex++;
                }
            }

            // Merging and saving run off the UI thread. Only once they succeed is the output opened
            // with its associated program.
            Task.Run(() =>
            {
                word.Execute(data);
                word.Save(outPath, Aspose.Words.SaveFormat.Docx);
            }).ContinueWith((t) =>
            {
                System.Diagnostics.Process.Start(outPath);
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }


        /// <summary>
        /// Draws a 560 x 280 pie chart with a four-entry legend and saves it as a JPEG. When
        /// isDuration is true it uses bitMapTime's bands and saves it as pieTimeImg.jpg.
        /// </summary>
        private void BitMap(bool isDuration = false)
        {
            List<int> exceedHour = null;
            int allHoursRate = 0;
            string avgHourString = "";
            string allhour = " " + System.Windows.Application.Current.Resources["sHours"]?.ToString();
            List<string> satisfytop = new List<string> ();
            string imgName = isDuration? "pieTimeImg": "pieAhiImg";

            if (isDuration)
            {
                // exceedHour must hold one value for each of the four bands A to D, to match the
                // four brushes and the four legend rows.
                caseListModel.getBitMapTime();
                var allTime = caseListModel.bitMapTime;
                exceedHour = allTime.exceedHour;
                allHoursRate = exceedHour.Sum();
                avgHourString = System.Windows.Application.Current.Resources["lsuAvgDuration"].ToString() + " " + allTime.avgHour.ToString() + allhour;

                satisfytop.Add("(A)>=5" + allhour);
                satisfytop.Add("(B)>=4" + allhour);
                satisfytop.Add("(C)>=3" + allhour);
                satisfytop.Add("(D)<3" + allhour);
            }


            int width = 560;
            int height = 280;

            int x_left = 20;
            int y_top = 50;

            // The pie fills a 200 x 200 box with its top-left corner at (20, 50).
            int radius_length = 200;
            int re_height = 200;


            Bitmap bitmap = new Bitmap(width, height);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.Clear(System.Drawing.Color.White);
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;


            Brush sbrush = new SolidBrush(System.Drawing.Color.Black);
            Brush[] brushs = new Brush[4] { new SolidBrush(System.Drawing.Color.Green), new SolidBrush(System.Drawing.Color.LawnGreen), new SolidBrush(System.Drawing.Color.NavajoWhite), new SolidBrush(System.Drawing.Color.Orange) };
            float startAngle = 0;
            Font fontTop = new Font("微软雅黑", 14);
            Font fontRate = new Font("微软雅黑", 10);


            for (int i = 0; i < exceedHour.Count; i++)
            {
                // Each band's slice is its share of 360°. For example, the bands 10, 5, 3 and 2
                // give sweeps of 180°, 90°, 54° and 36°, drawn one after another from 0°.
                float sweepAngle = Convert.ToSingle((360f / Convert.ToSingle(allHoursRate)) * Convert.ToSingle(exceedHour[i]));
                graphics.FillPie(brushs[i], x_left, y_top, radius_length, re_height, startAngle, sweepAngle);
                startAngle += sweepAngle;
            }

            SizeF sf = graphics.MeasureString(avgHourString, fontTop); //测试打印出的汉字所占的区域大小，  
            // Places the average-hours line in the top margin, roughly over the pie.
            graphics.DrawString(avgHourString, fontTop, sbrush, x_left + (radius_length - sf.Width) / 4 +5, (y_top - sf.Height) / 2);

            int leftIndex = 20;//左间距
            // Legend rows are 50 pixels apart and sit at y = 75, 125, 175 and 225, each with a
            // 15-pixel colour box to the right of the pie.
            int batHeight = radius_length / 4;
            //绘制标签
            for (int i = 0; i < 4; i++)
            {
                int y_top_1 = y_top + i * batHeight + batHeight / 2;


                Rectangle rect = new Rectangle(x_left + radius_length + leftIndex, y_top_1, 15, 15);
                graphics.FillRectangle(brushs[i], rect);

                // Each row shows its band's share as a percentage, for example 10 of 20 gives
                // "50.0%".
                string rateString = satisfytop[i] + "   " + (exceedHour[i] * 1.0 / allHoursRate * 100).ToString("0.0") + "%";
                graphics.DrawString(rateString, fontRate, sbrush, x_left + radius_length + leftIndex + 15, y_top_1 - 3);

            }

            // Saved before the GDI+ objects are released. wordToTemplate reads this file right
            // after the call.
            bitmap.Save(WordTool.TestImagePath + imgName + ".jpg");
            foreach (Brush brush in brushs) brush.Dispose();
            sbrush.Dispose();
            fontTop.Dispose();
            fontRate.Dispose();
            graphics.Dispose();
            bitmap.Dispose();

        }


        #region 新增表格

        /// <summary>
        /// Builds one centred paragraph for a table cell. A new paragraph is made for every cell
        /// because a node can sit in only one place in the document. Its text gets its 9-point font
        /// on the runs, since the paragraph's style is shared by the whole document.
        /// </summary>
        internal static Paragraph CreateCellParagraph(Table table)
        {
            Paragraph paragraph = new Paragraph(table.Document);
            paragraph.ParagraphFormat.LineSpacing = 18;
            paragraph.ParagraphFormat.Alignment = ParagraphAlignment.Center;
            return paragraph;
        }
        #endregion
    }
}
