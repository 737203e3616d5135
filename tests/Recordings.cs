using System;
using System.IO;

namespace EltaZa.Tests
{
    /// <summary>The nights the library tests read, written into a fresh folder.</summary>
    public static class Recordings
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "eltaza-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// One S1 session at 10 Hz: 4 s breaths, a pressure ramp over the first minute, a 20 s
        /// pause at 2:00 and a leak from 3:00 to 5:00.
        /// </summary>
        public static RecordingWriter S1Session(this RecordingWriter w, DateTime start, int seconds)
        {
            w.On(start).Param(4, 0).Param(5, 100);
            for (int i = 0; i < seconds * 10; i++)
            {
                double t = i / 10.0;
                double pressure = 40 + 60 * Math.Min(1, t / 60);
                double baseline = t >= 180 && t < 300 ? 900 : 300;
                double flow = t >= 120 && t < 140 ? baseline - 30 : baseline + 200 * Math.Sin(2 * Math.PI * i / 40);
                w.S1Sample(pressure, flow);
            }
            return w.Off(start.AddSeconds(seconds));
        }

        /// <summary>S1 sessions of 6 minutes from 22:30, each gap seconds after the one before ends.</summary>
        public static string S1Night(string dir, string name = "15032023.ds", int sessions = 1, int gap = 0)
        {
            var w = new RecordingWriter();
            DateTime start = new DateTime(2023, 3, 15, 22, 30, 0);
            for (int s = 0; s < sessions; s++)
            {
                w.S1Session(start, 360);
                start = start.AddSeconds(360 + gap);
            }
            string path = Path.Combine(dir, name);
            w.Save(path);
            return path;
        }

        /// <summary>
        /// One V3 session at 100 Hz: 4 s breaths reported by STATE packets, their tidal volume
        /// halved from 1:00 to 1:20, a device apnea at 2:00 and oximeter records every 10 s from
        /// 0:10 on, each with 100 waveform points.
        /// </summary>
        public static string V3Night(string dir, string name = "16032023.ds3")
        {
            var w = new RecordingWriter();
            DateTime start = new DateTime(2023, 3, 16, 23, 0, 0);
            w.On(start).Param(4, 0);
            int seconds = 300;
            for (int i = 0; i < seconds * 100; i++)
            {
                double t = i / 100.0;
                if (i % 400 == 0)
                {
                    w.Breath(15, 25, t >= 60 && t < 80 ? 250 : 500, 200, 15);
                }
                if (i == 12000)
                {
                    w.Apnea(120);
                }
                if (i % 1000 == 0 && i > 0)
                {
                    w.Field(6, 4, 0).Field(6, 5, 96).Field(6, 6, 70);
                    for (int k = 0; k < 100; k++) w.Field(6, 8, 1000 + k);
                    w.Field(6, 1, 1);
                }
                w.RawSample(100, 300 + (int)(200 * Math.Sin(2 * Math.PI * i / 400)));
            }
            w.Off(start.AddSeconds(seconds));
            string path = Path.Combine(dir, name);
            w.Save(path);
            return path;
        }
    }
}
