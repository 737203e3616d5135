// Stand-in for Dos.Common's log and SMS helpers. SmsHelper is an SMS gateway: here it only makes
// the code and writes it to the log.
using System;
using System.IO;

namespace Dos.Common
{
    public static class LogHelper
    {
        private static readonly object locker = new object();

        /// <summary>Appends one entry to log.txt beside the program.</summary>
        public static void Error(string message, string title, Exception e)
        {
            lock (locker)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + title + "] " + message + (e == null ? "" : " " + e) + Environment.NewLine);
            }
        }
    }

    public static class SmsHelper
    {
        private static readonly Random random = new Random();

        /// <summary>Makes a six-digit code valid for the given seconds, logs it and returns it.</summary>
        public static string SendSmsCode(string phone, int seconds)
        {
            string code = random.Next(0, 1000000).ToString("000000");
            LogHelper.Error("SMS to " + phone + ": " + code + " (valid " + seconds + " s)", "SmsHelper", null);
            return code;
        }
    }
}
