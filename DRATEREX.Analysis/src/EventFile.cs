/*
 * Reads and writes a file of fixed 13-byte event records, each being the packed in-memory layout
 * of TEvent, alongside plain data structs for breaths, oximeter samples and session blocks.
 * EventFile opens the stream only for an .EVT path and loads every record into a cached list. It
 * then appends, overwrites or marks records by seeking to iOrder × 13, and most writes finish with
 * ReloadEvents so the cache matches the disk. FindEvents reads only that cache, while ReadEvent
 * reads the disk directly. Deletion flags iValidation instead of removing bytes, so no record ever
 * changes position.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace DRATEREX.Analysis
{
    public struct V3Breath
    {
        public int V3Start { get; set; }
        public float V3iInsp { get; set; }
        public float V3NextxTime { get; set; }
        public float V3iExp { get; set; }
        public int V3TV { get; set; }
        public int V3Leakage { get; set; }
        public int V3BPM { get; set; }
        public int V3qTem { get; set; }
        public int V3qHum { get; set; }
        public int V3gHum { get; set; }
        public int V3AddHum { get; set; }
    }
    public struct Oximeter
    {
        public int Start { get; set; }
        public int SpO2 { get; set; }
        public int Pulse { get; set; }
        public int SpO2Reperfusio { get; set; }
        public List<float> PulseLineList { get; set; }
        public int Power { get; set; }
        public int Ver { get; set; }
    }
    /// <summary>
    /// The list properties hold references, so copying a TBlockInfo value gives two copies that
    /// share the same lists.
    /// </summary>
    public struct TBlockInfo
    {
        public int ID { get; set; }
        public int iStartYear { get; set; }
        public int iStartMon { get; set; }
        public int iStartDay { get; set; }
        public int iStartHour { get; set; }
        public int iStartMinute { get; set; }
        public int iStartSec { get; set; }
        public int iEndYear { get; set; }
        public int iEndMon { get; set; }
        public int iEndDay { get; set; }
        public int iEndHour { get; set; }
        public int iEndMinute { get; set; }
        public int iEndSec { get; set; }
        public int iRamp { get; set; }
        public int iHumidity { get; set; }
        public int iAutoOn { get; set; }
        public int iAutoOff { get; set; }
        public int iWorkMode { get; set; }
        public int iPressure { get; set; }
        public int iMaxPress { get; set; }
        public int iMinPress { get; set; }
        public int iIPAP { get; set; }
        public int iEPAP { get; set; }
        public int iBackRate { get; set; }
        public int iIE { get; set; }
        public int iInspTriggle { get; set; }
        public int iExpLevel { get; set; }
        public int iHz { get; set; }
        public int iSn { get; set; }
        public int iVer { get; set; }
        public int iInspSense { get; set; }
        public int iPWM4 { get; set; }
        public int iPWM10 { get; set; }
        public int iPWM25 { get; set; }
        public int iP0 { get; set; }
        public int iP4 { get; set; }
        public int iP10 { get; set; }
        public int iP25 { get; set; }
        public int iF0 { get; set; }
        public int iF4 { get; set; }
        public int iF10 { get; set; }
        public int iF25 { get; set; }
        public List<int> iModelList { get; set; }
        public List<float> PressList { get; set; }
        public List<float> FlowList { get; set; }
        public List<float> FlowBaseList { get; set; }
        public List<Oximeter> OximeterList { get; set; }
        public List<float> PCList { get; set; }
        public List<V3Breath> v3Breath { get; set; }
        public List<TEvent> v3Event { get; set; }
        public float[] Flow_f { get; set; }
        public float[] FlowBase_f { get; set; }
    }
    public class EventFile
    {
        public FileStream file;
        private byte[] data;
        private List<TEvent> Events { get; }
        public int RecordCount { get; set; }

        private static int EVTRECORD_SIZE = 13;

        /// <summary>
        /// The extension test ignores case; any other extension leaves file and Events null, and
        /// every member except Dispose needs them set.
        /// </summary>
        public EventFile(string fileName, FileMode mode)
        {
            string extension = Path.GetExtension(fileName).ToUpper();

            if (extension == ".EVT")
            {
                file = new FileStream(fileName, mode);
                Events = new List<TEvent>();
                ReloadEvents();
            }
        }

        /// <summary>
        /// Trailing bytes that don't fill a whole record are skipped: a 40-byte file gives
        /// RecordCount 3, and its last byte is never parsed.
        /// </summary>
        public void ReloadEvents()
        {
            RecordCount = (int)(file.Length / EVTRECORD_SIZE);

            data = new byte[file.Length];
            file.Seek(0, SeekOrigin.Begin);
            file.Read(data, 0, (int)file.Length);

            Events.Clear();
            var Evt = new TEvent();
            // One buffer is reused for every record, because RawDeserialize copies the bytes out
            // before it returns a new struct value.
            var rawdatas = new byte[EVTRECORD_SIZE];
            for (int i = 0; i < RecordCount; i++)
            {
                for (int j = 0; j < EVTRECORD_SIZE; j++)
                {
                    rawdatas[j] = data[i * EVTRECORD_SIZE + j];
                }
                Evt = RawDeserialize(rawdatas);
                Events.Add(Evt);
            }
        }

        /// <summary>
        /// Evt is a copy, so the caller never sees the iOrder assigned here, and the cached Events
        /// stay stale until ReloadEvents runs.
        /// </summary>
        public void AppendEventWithOutReload(TEvent Evt)
        {
            // The new record's order is the count of whole records already present: a 26-byte file
            // gives iOrder 2. The ushort cast wraps past 65535 records.
            Evt.iOrder = (ushort)(file.Length / EVTRECORD_SIZE);

            file.Seek(0, SeekOrigin.End);
            byte[] data = RawSerialize(Evt);
            file.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Same as the append above, but the caller's struct gets its iOrder back through ref, and
        /// the cache is rebuilt afterwards.
        /// </summary>
        public void AppendEvent(ref TEvent Evt)
        {
            Evt.iOrder = (ushort)(file.Length / EVTRECORD_SIZE);

            file.Seek(0, SeekOrigin.End);
            byte[] data = RawSerialize(Evt);
            file.Write(data, 0, data.Length);

            ReloadEvents();
        }

        /// <summary>
        /// iOrder serves as the record's position in the file, so Evt should come from ReadEvent or
        /// the cache; changing iOrder would overwrite a different record.
        /// </summary>
        public void ModifyEvent(TEvent Evt)
        {
            file.Seek(Evt.iOrder * EVTRECORD_SIZE, SeekOrigin.Begin);
            byte[] data = RawSerialize(Evt);
            file.Write(data, 0, data.Length);

            ReloadEvents();
        }

        /// <summary>
        /// A soft delete: the record is re-read from disk, only its validation byte changes, and
        /// FindEvents hides it from then on.
        /// </summary>
        public void DeleteEvent(int Order)
        {
            var Evt = new TEvent();
            ReadEvent(Order, ref Evt);
            Evt.iValidation = (byte)ValEvtEnum.VAL_EVT_DELETE;
            ModifyEvent(Evt);
        }

        /// <summary>
        /// Only iOrder is used from each passed event; the other fields are re-read from disk. Each
        /// item rewrites one record and reloads the whole file once.
        /// </summary>
        public void DeleteEvents(List<TEvent> events)
        {
            foreach (var evt in events)
            {
                var p = new TEvent();
                ReadEvent(evt.iOrder, ref p);
                p.iValidation = (byte)ValEvtEnum.VAL_EVT_DELETE;
                ModifyEvent(p);
            }
        }

        /// <summary>
        /// Empties the caller's list and refills it from the cached snapshot, leaving out records
        /// marked deleted.
        /// </summary>
        public void FindEvents(ref List<TEvent> Evts)
        {
            var Evt = new TEvent();
            Evts.Clear();
            for (int i = 0; i < Events.Count; i++)
            {
                Evt = Events[i];
                if (Evt.iValidation != (byte)ValEvtEnum.VAL_EVT_DELETE)
                {
                    Evts.Add(Evt);
                }
            }
        }

        public void FindEvents(int section, ref List<TEvent> Evts)
        {
            // The caller's original list object is emptied before the reference is replaced with a
            // new filtered list. So any other holder of the old list also sees it empty.
            Evts.Clear();
            Evts = Events
                .Where(T => T.BlockID == section
                && T.iValidation != (byte)ValEvtEnum.VAL_EVT_DELETE)
                .ToList();
        }

        /// <summary>
        /// Reads the disk rather than the cache, so it sees writes made without a reload. The
        /// buffer is zero-initialised, so bytes past the end of the file stay zero.
        /// </summary>
        public void ReadEvent(int Order, ref TEvent Evt)
        {
            file.Seek(Order * EVTRECORD_SIZE, SeekOrigin.Begin);
            byte[] rawdatas = new byte[Marshal.SizeOf(Evt)];
            file.Read(rawdatas, 0, EVTRECORD_SIZE);
            Evt = RawDeserialize(rawdatas);
        }

        /// <summary>
        /// Copies the struct's marshalled layout byte for byte in native byte order; for TEvent
        /// this yields exactly the 13 bytes written per record.
        /// </summary>
        public static byte[] RawSerialize(object obj)
        {
            int rawsize = Marshal.SizeOf(obj);
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(obj, buffer, false);
            byte[] rawdatas = new byte[rawsize];
            Marshal.Copy(buffer, rawdatas, 0, rawsize);
            Marshal.FreeHGlobal(buffer);
            return rawdatas;
        }

        /// <summary>
        /// A buffer shorter than TEvent's size returns an all-default event instead of throwing;
        /// only the first 13 bytes of a longer buffer are used.
        /// </summary>
        public static TEvent RawDeserialize(byte[] rawdatas)
        {
            Type anytype = typeof(TEvent);
            int rawsize = Marshal.SizeOf(anytype);
            if (rawsize > rawdatas.Length) { return default(TEvent); }
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.Copy(rawdatas, 0, buffer, rawsize);
            Object retobj = Marshal.PtrToStructure(buffer, anytype);
            Marshal.FreeHGlobal(buffer);
            return (TEvent)retobj;
        }

        /// <summary>
        /// The class declares no IDisposable, so this must be called explicitly to release the
        /// stream.
        /// </summary>
        public void Dispose()
        {
            if (file != null)
            {
                file.Close();
                file.Dispose();
            }
        }

    }

    public struct TBreath
    {
        public int blockId;
        public int iInsp;
        public int iExp;
        public int iNextInsp;
        public float iBPM;
        public int iTV;
        public float iMV;
        public float iLeak;
        public float iIpAvgFlow;
    }

    /// <summary>
    /// Pack = 1 removes padding, so the fields sum to 13 bytes, matching EVTRECORD_SIZE. Adding,
    /// removing or reordering fields changes the on-disk format.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TEvent
    {
        /// <summary>
        /// 0~1 單一事件的序列編號
        /// </summary>
        public ushort iOrder;
        /// <summary>
        ///  2~5 此事件開始的時間(距離此區開始時間的長度)
        /// </summary>
        public int iStart;
        /// <summary>
        /// 6~7 此事件持續的長度
        /// </summary>
        public ushort iLen;
        /// <summary>
        /// 8 事件類型(發生了什麼事件)
        /// </summary>
        public byte iType;
        /// <summary>
        ///  9 事件是否有效
        /// </summary>
        public byte iValidation;
        /// <summary>
        /// 10 此項事件發生在哪個區段(0xFE表示找不到或不存在)
        /// </summary>
        public byte BlockID;
        /// <summary>
        /// 11 事件參數1
        /// </summary>
        public byte iP1;
        /// <summary>
        /// 12 事件參數2
        /// </summary>
        public byte iP2;
    }
    public struct TRect
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }
    /// <summary>
    /// Stored in TEvent.iValidation as a byte; within this code, only the delete value is written
    /// or tested.
    /// </summary>
    public enum ValEvtEnum
    {
        VAL_EVT_AUTO = 0x00, /* 設定為有效且可自動分析的，所有在原廠軟體曾經被認為不可分析的事件，都會被設定成此模式 */
        VAL_EVT_CONFIRM,     /* 維持舊有功能，被使用者確認為可分析的 */
        VAL_EVT_DELETE,      /* 被使用者刪除的事件 */
    }
}
