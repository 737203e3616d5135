/*
 * Plays back analysis data as a scrolling chart. After the window loads, a DispatcherTimer ticks
 * every 0.01 s. On each tick with network access, it sends "GetRealTimeData" with AnalyseId and
 * redraws. DrawApicture draws with System.Drawing straight into a WriteableBitmap's back buffer.
 * Each term of the RealTimeViewModel gets its own horizontal band with its title, unit, grid and a
 * PageWide-point line starting at sample idx. Each redraw then moves idx forward by 100 samples.
 * Breaths that start within the next 100 samples past the page are sent as "SetV3State". Closing
 * the window stops the timer.
 */
using EltaZa.Helper;
using EltaZa.Libs;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

namespace EltaZa.Views
{
    /// <summary>
    /// Interaction logic for RealTimeView.xaml
    /// </summary>
    public partial class RealTimeView : Window
    {
        /// <summary>
        /// Drawing objects are shared fields and are recreated on every redraw; each is disposed
        /// before it is replaced.
        /// </summary>
        private System.Drawing.Font font;
        private System.Drawing.SolidBrush solidBrush;

        private System.Drawing.Pen pen;

        public string AnalyseId { get; set; }

        /**
         *  图表每页宽度
         */
        private int PageWide = 3000;

        /**
         *  绘制下标
         */
        private int idx = 0;
        /// <summary>
        /// Created on the first load only, and it is the sole driver of fetching and redrawing.
        /// </summary>
        private DispatcherTimer mDataTimer = null;
        private AnalyseDataHelper dataHelper = new AnalyseDataHelper();
        /// <summary>
        /// analyseId is sent with each tick's "GetRealTimeData" request.
        /// </summary>
        public RealTimeView(string analyseId)
        {
            InitializeComponent();
            AnalyseId = analyseId;
            Loaded += new RoutedEventHandler(RealTimeView_Loaded);
            Closed += new EventHandler(RealTimeView_Closed);

        }


        public RealTimeView()
        {
            InitializeComponent();
            AnalyseId = "1111111111111";
            Loaded += new RoutedEventHandler(RealTimeView_Loaded);
            Closed += new EventHandler(RealTimeView_Closed);

        }

        private void RealTimeView_Loaded(object sender, RoutedEventArgs e)
        {

            InitTimer();
            StartTimer();
            // The timer is already running when "RealTimeViewInit" is sent.
            Messenger.Default.Send("", "RealTimeViewInit");

        }

        private void RealTimeView_Closed(object sender, EventArgs e)
        {
            StopTimer();
        }
        /// <summary>
        /// The guards make repeated stops and starts harmless, and StartTimer does nothing before
        /// InitTimer has created the timer.
        /// </summary>
        public void StopTimer()
        {
            if (null != mDataTimer && mDataTimer.IsEnabled)
            {
                mDataTimer.Stop();

            }
        }
        public void StartTimer()
        {
            if (null != mDataTimer && !mDataTimer.IsEnabled)
            {
                mDataTimer.Start();

            }
        }

        private void InitTimer()
        {
            if (null == mDataTimer)
            {
                // The null check means a second InitTimer call cannot attach getData to Tick
                // twice.
                mDataTimer = new DispatcherTimer();//初始回化计时器
                //滴答时事件处理显示图像
                mDataTimer.Tick += new EventHandler(getData);
                //滴答间隔设为0.01s
                mDataTimer.Interval = TimeSpan.FromSeconds(0.01);


            }
        }


        public void getData(object sender, EventArgs e)
        {
            // Without network the 30 px warning strip is shown and nothing is fetched or drawn, so
            // idx stays where it is.
            if(Utils.IsInternetAvai() == false)
            {
                this.networkWrap.Height = 30;
            } else
            {
                this.networkWrap.Height = 0;
                Messenger.Default.Send(AnalyseId, "GetRealTimeData");
                DrawApicture();
            }
            
            
        }

        public void DrawApicture()
        {
            ViewModel.RealTimeViewModel model = (ViewModel.RealTimeViewModel)Wrap.DataContext;
            ObservableCollection<ViewModel.RealTimeViewModel.Term> list = model.TermList;
            // size is the smallest sample count among the first three terms, so the term list must
            // hold at least three entries; it limits the scrolling below.
            int size = list[0].LineValues.Count;
            if (size > list[1].LineValues.Count) size = list[1].LineValues.Count;
            if (size > list[2].LineValues.Count) size = list[2].LineValues.Count;

            // Before layout the wrapper has zero size, and the early return then skips the frame
            // without advancing idx.
            int bmpWidth = PrimaryScreen.GetScalePixel(ChartImgWrap.ActualWidth);
            int bmpHeight = PrimaryScreen.GetScalePixel(ChartImgWrap.ActualHeight);

            if (bmpWidth == 0 || bmpHeight == 0) return;

            int paddingTop = 10;
            int paddingRight = 10;
            int paddingBottom = 10;
            int paddingLeft = 130;
            // Each term gets an equal band; for example, a height of 600 with 3 terms gives 200 px
            // bands.
            int y_item = bmpHeight / list.Count;
            font = NewFont("微软雅黑", 10.0f);
            solidBrush?.Dispose();
            solidBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Gray);
            pen?.Dispose();
            pen = new System.Drawing.Pen(System.Drawing.Color.Gray);

            // The GDI+ bitmap writes straight into the WPF back buffer with the same stride, so it
            // must stay locked until drawing ends. GDI+'s 24bpp RGB format stores bytes as blue,
            // green, red, which matches Bgr24.
            System.Windows.Media.Imaging.WriteableBitmap bitMap = new System.Windows.Media.Imaging.WriteableBitmap(
                bmpWidth, bmpHeight, PrimaryScreen.DpiX, PrimaryScreen.DpiY, System.Windows.Media.PixelFormats.Bgr24, null);
            bitMap.Lock();
            using (System.Drawing.Bitmap Bmp = new System.Drawing.Bitmap(bmpWidth, bmpHeight, bitMap.BackBufferStride, System.Drawing.Imaging.PixelFormat.Format24bppRgb, bitMap.BackBuffer))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(Bmp))
                {

                    
                    g.Clear(System.Drawing.ColorTranslator.FromHtml("#fff"));

                    g.DrawLine(pen, paddingLeft, paddingTop, paddingLeft, bmpHeight - paddingBottom);
                    g.DrawLine(pen, bmpWidth - paddingRight, paddingTop, bmpWidth - paddingRight, bmpHeight - paddingBottom);

                    // ot places the title near the band's middle; with 200 px bands ot is 85, so
                    // band 1's title is at y 285 and its unit 25 px lower, at y 310.
                    int ot = y_item / 2 - 15;
                    try
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            //文字绘制
                            font = NewFont("微软雅黑", 13.0f);
                            System.Drawing.SizeF stringSize = g.MeasureString(list[i].Title, font);
                            // Labels are placed at a quarter of the space left in the 130 px left
                            // margin.
                            g.DrawString(list[i].Title, font, solidBrush, (paddingLeft - stringSize.Width) / 4, i * y_item + ot);
                            font = NewFont("微软雅黑", 10.0f);
                            System.Drawing.SizeF addStringSize = g.MeasureString(list[i].Unit, font);
                            g.DrawString(list[i].Unit, font, solidBrush, (paddingLeft - addStringSize.Width) / 4, i * y_item + ot + 25);


                            //存储Y轴2个点位置
                            list[i].Y1 = y_item * i + paddingTop;
                            // These are the band's top and bottom plot limits; with 200 px bands,
                            // band 0 spans 10 to 190. The branch below insets band 1 by 15 px
                            // instead, so it spans 215 to 385.
                            list[i].Y2 = y_item * i - paddingRight + y_item;
                            if (i == 1)
                            {
                                list[i].Y1 = y_item * i + (int)(paddingTop * 1.5);
                                list[i].Y2 = y_item * i - (int)(paddingTop * 1.5) + y_item;
                            }

                            //背景竖线绘制
                            pen.Dispose();
                            pen = new System.Drawing.Pen(System.Drawing.Color.White);
                            pen.DashPattern = new float[] { 5, 5 };
                            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
                            for (int a = 1; a <= 60; a++)
                            {
                                pen.Color = a % 6 == 0 ? System.Drawing.Color.Gray : System.Drawing.Color.Silver;
                                g.DrawLine(pen, (bmpWidth - paddingLeft - paddingRight) * a / 60 + paddingLeft, list[i].Y1, (bmpWidth - paddingLeft - paddingRight) * a / 60 + paddingLeft, list[i].Y2);
                            }


                            int ylength = list[i].Yaxis.Count;
                            // The Yaxis labels are spaced evenly from Y1 to Y2, so at least two
                            // labels are needed. They are read in reverse, so the last label is
                            // drawn at the top.
                            int yPanding = (list[i].Y2 - list[i].Y1) / (ylength - 1);
                            for (int y = 0; y < ylength; y++)
                            {
                                //当前Y轴在的高度
                                int y_height = list[i].Y1 + yPanding * y;

                                pen.Dispose();
                                pen = new System.Drawing.Pen(System.Drawing.Color.Gray);

                                //文字绘制
                                font = NewFont("微软雅黑", 10.0f);
                                System.Drawing.SizeF yLabelSize = g.MeasureString(list[i].Yaxis[ylength - y - 1], font);

                                // The PPG band gets grid lines but no value labels or tick marks.
                                if (list[i].Title != "PPG")
                                {
                                    g.DrawString(list[i].Yaxis[ylength - y - 1], font, solidBrush, paddingLeft - 15 - yLabelSize.Width, (y_height - yLabelSize.Height / 2));
                                    g.DrawLine(pen, paddingLeft, y_height, paddingLeft - 13, y_height);
                                }
                                // The pen is recreated for each label, so only the inner grid
                                // lines are dashed and the top and bottom lines stay solid.
                                if (y != 0 && y != ylength - 1) pen.DashPattern = new float[] { 5, 5 };

                                g.DrawLine(pen, paddingLeft, y_height, bmpWidth - paddingRight, y_height);
                            }

                        


                            // Each of the PageWide samples from idx is placed evenly across the
                            // plot width. Its value is scaled from Y2 upward against Max and
                            // clamped to the band. With Y1 10, Y2 190 and Max 100, a value of 50
                            // gives y 190 - 50*180/100 = 100.
                            System.Drawing.PointF[] points = new System.Drawing.PointF[PageWide];
                            for (int x = 0; x < PageWide; x++)
                            {
                                int x_width = paddingLeft + x * (bmpWidth - paddingLeft - paddingRight) / PageWide;

                                // If idx + x runs past a term's LineValues, the exception is
                                // caught below, and the remaining bands are left undrawn for this
                                // frame.
                                int y_height = list[i].Y2 - list[i].LineValues[idx + x] * (list[i].Y2 - list[i].Y1) / list[i].Max;
                                y_height = y_height < list[i].Y1 ? list[i].Y1 : y_height;
                                y_height = y_height > list[i].Y2 ? list[i].Y2 : y_height;
                                points[x].X = x_width;
                                points[x].Y = y_height;
                            }

                            g.DrawLines(System.Drawing.Pens.Black, points);
                        }


                    } catch
                    {

                    } 

                    g.Flush();

                }
                // Marking the whole bitmap dirty before unlocking makes WPF show the pixels GDI+
                // wrote.
                bitMap.AddDirtyRect(new System.Windows.Int32Rect(0, 0, bmpWidth, bmpHeight));
                bitMap.Unlock();

            }


            ChartImg.Source = bitMap;




            // The breaths reported are those whose V3Start lies from the first sample after the
            // page to 100 samples later, the range the next step brings in.
            for (int i = 0; i < model.V3BreathList.Count; i++)
            {
                
                if (model.V3BreathList[i].V3Start >= (idx + PageWide) && model.V3BreathList[i].V3Start <= (idx + PageWide + 100))
                {
                    Messenger.Default.Send(model.V3BreathList[i], "SetV3State");
                }

            }


            // idx advances only while the page stays inside size. For example, with size 5000, idx
            // 1800 moves to 1900, and 1900 stops because 4900 is not below 4899. The last page
            // then ends at sample 4899.
            if (idx + PageWide < (size - 101))
            {
                idx += 100;
            }
            

        }





        /// <summary>
        /// The text is drawn rotated 270 degrees about rotatePoint over a white box sized to the
        /// text. A further 90 degree turn brings the transform back to a full 360 degrees before
        /// the matrix is disposed.
        /// </summary>
        public static void DrawStringAndRotateAt(System.Drawing.Graphics g, System.Drawing.Font font, System.Drawing.SolidBrush brush, string strChar, System.Drawing.Point rotatePoint)
        {
            //求文本框大小
            System.Drawing.SizeF sizeF = g.MeasureString(strChar, font);
            //transform动态变换矩阵
            System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix();
            matrix.RotateAt(270, rotatePoint);
            g.Transform = matrix;
            //重置背景
            using (System.Drawing.SolidBrush white = new System.Drawing.SolidBrush(System.Drawing.Color.White))
                g.FillRectangle(white, rotatePoint.X - sizeF.Width / 2, rotatePoint.Y, sizeF.Width, sizeF.Height);
            //填充字体
            g.DrawString(strChar, font, brush, rotatePoint.X - sizeF.Width / 2, rotatePoint.Y);
            matrix.RotateAt(90, rotatePoint);
            g.Transform = matrix;
            matrix.Dispose();
        }
        /// <summary>
        /// 在WPF按象素创建Font实例，兼容高DPI
        /// </summary>
        /// <param name="familyName">字体名</param>
        /// <param name="emSize">字体点数，单位象素</param>
        /// <param name="style">字体风格「可选」</param>
        /// <returns></returns>
        private System.Drawing.Font NewFont(string familyName, float emSize, System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular)
        {


            // The pixel size is converted to device-independent units so text keeps its pixel size
            // at high DPI. The previous font in the shared field is disposed, so a font returned
            // earlier must not be used after the next call.
            float drawSize = (float)PrimaryScreen.GetDIUFromPixel(emSize);
            font?.Dispose();
            font = new System.Drawing.Font(familyName, drawSize, style);
            return font;
        }



    }
}
