using System;
using System.Collections.Generic;
using System.IO;

namespace EltaZa.Tests
{
    /// <summary>
    /// Writes recordings in the packet format that AnalysisFile reads: 4-byte packets, byte 0 =
    /// 1TTTTLLL, bytes 1 to 3 with 7 bits each, padded with zeros to whole 4096-byte pages.
    /// </summary>
    public class RecordingWriter
    {
        private readonly List<byte> bytes = new List<byte>();

        /// <summary>Samples written so far, as the parser counts them.</summary>
        public int Samples { get; private set; }

        public RecordingWriter Packet(int type, int l, int b1, int b2, int b3)
        {
            bytes.AddRange(new[] { (byte)(0x80 | type << 3 | l & 7), (byte)(b1 & 0x7F), (byte)(b2 & 0x7F), (byte)(b3 & 0x7F) });
            return this;
        }

        /// <summary>Type 0: L 0 on-date, 1 on-time, 2 off-date, 3 off-time.</summary>
        public RecordingWriter Switch(int l, int a, int b, int c) => Packet(0, l, a, b, c);

        public RecordingWriter On(DateTime t) => Switch(0, t.Year - 2000, t.Month, t.Day).Switch(1, t.Hour, t.Minute, t.Second);

        public RecordingWriter Off(DateTime t) => Switch(2, t.Year - 2000, t.Month, t.Day).Switch(3, t.Hour, t.Minute, t.Second);

        public RecordingWriter Param(int id, int value) => Packet(1, 0, id, value >> 7, value);

        /// <summary>Type 2, raw pressure and flow as the device sends them.</summary>
        public RecordingWriter RawSample(int pressure, int flow)
        {
            Samples++;
            return Packet(2, pressure >> 9, pressure >> 2, (pressure & 3) << 5 | flow >> 7 & 0x1F, flow);
        }

        /// <summary>
        /// An S1 sample in tenths, as the parser gives it after the DataVer 0 rescaling
        /// (raw pressure × 350 / 3250 − 5, raw flow × 1600 / 2600 − 300).
        /// </summary>
        public RecordingWriter S1Sample(double pressure, double flow) =>
            RawSample((int)Math.Round((pressure + 5) * 3250 / 350), (int)Math.Round((flow + 300) * 2600 / 1600));

        /// <summary>Type 3 with L 2: a device apnea of the given length.</summary>
        public RecordingWriter Apnea(int length) => Packet(3, 2, length, 0, 0);

        /// <summary>Types 5 (STATE) and 6 (SPO): an 8-bit field and a 16-bit value.</summary>
        public RecordingWriter Field(int type, int field, int value) =>
            Packet(type, field >> 5, (field & 0x1F) << 2 | value >> 14 & 3, value >> 7, value);

        /// <summary>A V3 breath: STATE fields 0 to 8, stored when ADDHUM arrives.</summary>
        public RecordingWriter Breath(int insp, int exp, int tv, int leak, int bpm)
        {
            int[] values = { insp, exp, tv, leak, bpm, 30, 40, 50, 1 };
            for (int i = 0; i < values.Length; i++) Field(5, i, values[i]);
            return this;
        }

        public void Save(string path)
        {
            var data = new List<byte>(bytes);
            while (data.Count % 4096 != 0) data.Add(0);
            File.WriteAllBytes(path, data.ToArray());
        }
    }
}
