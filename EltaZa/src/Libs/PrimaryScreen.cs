/*
 * Converts between device-independent units and pixels using the primary screen's DPI, read fresh
 * on each access from a Graphics on the desktop window.
 */
using System;
using System.Drawing;

namespace EltaZa.Libs
{
    /// <summary>
    /// 主屏幕DPI: converts between device-independent units (1/96 inch) and pixels.
    /// </summary>
    public class PrimaryScreen
    {
        #region Dpi
        public static double DpiX
        {
            get { using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) { return g.DpiX; } }
        }

        public static double DpiY
        {
            get { using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) { return g.DpiY; } }
        }
        #endregion

        #region Scale
        /// <summary>
        /// 设备无关单位转像素
        /// </summary>
        public static int GetScalePixel(double diu)
        {
            // Both directions use DpiX only. At 144 DPI, 100 units give 150 pixels, and 150 pixels
            // give back 100.
            return (int)Math.Round(diu * DpiX / 96.0);
        }

        /// <summary>
        /// 像素转设备无关单位
        /// </summary>
        public static double GetDIUFromPixel(double pixel)
        {
            return pixel * 96.0 / DpiX;
        }
        #endregion
    }
}
