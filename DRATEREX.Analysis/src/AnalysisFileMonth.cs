/*
 * Reads a device recording made of four-byte records and splits it into power-on blocks, with
 * blank gap blocks between them. It then turns each block's pressure, flow, breath, event and
 * oximeter data into draw arrays and summary statistics. AnalysisData(string) reads 10 Hz files in
 * 4096-byte pages, and AnalysisV3Data reads 100 Hz files by scanning for a sync byte; both fill
 * BlockList and then call AnalysisData(int). That method copies one block or all blocks into the
 * Draw arrays, loads events from a matching .EVT file or detects and saves them, and then runs the
 * breath, pressure, index and mask-fit calculations. HZ, BlockList, ShowBlockInfo and the Draw
 * arrays are shared state, so a file method must run before a section is shown, and HZ decides
 * which branch every later step takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DRATEREX.Analysis
{
    public class AnalysisFileMonth : IDisposable
    {

        #region 字段定义

        /// <summary>
        /// Record type codes that DecodeType returns from bits 3-6 of a record's first byte. Every
        /// case of the parse switches is picked by one of these, and a type with no case is
        /// skipped.
        /// </summary>
        private const int FF_ID_SWITCH = 0;
        private const int FF_ID_PARAM = 1;
        private const int FF_ID_P_A = 2;
        private const int FF_ID_EVENT = 3;
        private const int FF_ID_CP = 4;
        private const int FF_ID_STATE = 5;
        private const int FF_ID_SPO = 6;


        /// <summary>
        /// Sub-types of a switch record, taken from the low three bits of byte 0. A power-on date
        /// opens a new block, and the other three fill in its start time and its end date and time.
        /// </summary>
        private const int FF_ID_SWITCH_ONDATE = 0;
        private const int FF_ID_SWITCH_ONTIME = 1;
        private const int FF_ID_SWITCH_OFFDATE = 2;
        private const int FF_ID_SWITCH_OFFTIME = 3;

        private const int FF_ID_CP_ML = 2;

        /// <summary>
        /// Sub-types of a state record from DecodeSTATE. Each one sets one field of the V3 breath
        /// that is being built.
        /// </summary>
        private const int FF_ID_STATE_ABSORBTIME = 0;
        private const int FF_ID_STATE_CALLTIME = 1;
        private const int FF_ID_STATE_TV = 2;
        private const int FF_ID_STATE_LEAKAGE = 3;
        private const int FF_ID_STATE_FREQUENCY = 4;
        private const int FF_ID_STATE_QTEM = 5;
        private const int FF_ID_STATE_QHUM = 6;
        private const int FF_ID_STATE_GHUM = 7;
        private const int FF_ID_STATE_ADDHUM = 8;


        /// <summary>
        /// Parameter IDs carried whole in byte 1 of a parameter record. An ID that matches none of
        /// these values falls through the switch, and the record is ignored.
        /// </summary>
        private const int FF_ID_PARAM_RampTime = 0;
        private const int FF_ID_PARAM_HumidityLevel = 1;
        private const int FF_ID_PARAM_AutoOn = 2;
        private const int FF_ID_PARAM_AutoOff = 3;
        private const int FF_ID_PARAM_WorkMode = 4;
        private const int FF_ID_PARAM_Pressure = 5;
        private const int FF_ID_PARAM_MaxPress = 6;
        private const int FF_ID_PARAM_MinPress = 7;
        private const int FF_ID_PARAM_IPAP = 8;
        private const int FF_ID_PARAM_EPAP = 9;
        private const int FF_ID_PARAM_BackRate = 10;
        private const int FF_ID_PARAM_InspTime = 11;
        private const int FF_ID_PARAM_InspTriggle = 12;
        private const int FF_ID_PARAM_ExpLevel = 13;
        private const int FF_ID_PARAM_HZ = 14;
        private const int FF_ID_PARAM_SN = 15;
        private const int FF_ID_PARAM_VER = 16;
        private const int FF_ID_PARAM_InspSense = 17;
        private const int FF_ID_PARAM_PWM_4 = 20;
        private const int FF_ID_PARAM_PWM_10 = 24;
        private const int FF_ID_PARAM_PWM_25 = 28;
        private const int FF_ID_PARAM_P_0 = 32;
        private const int FF_ID_PARAM_P_4 = 36;
        private const int FF_ID_PARAM_P_10 = 40;
        private const int FF_ID_PARAM_P_25 = 44;
        private const int FF_ID_PARAM_F_0 = 48;
        private const int FF_ID_PARAM_F_4 = 52;
        private const int FF_ID_PARAM_F_10 = 56;
        private const int FF_ID_PARAM_F_25 = 60;


        /// <summary>
        /// Sub-types of an event record from DecodeEvent. In the V3 parser only the apnea sub-type
        /// stores anything.
        /// </summary>
        private const int FF_ID_EVENT_SNORE = 0;
        private const int FF_ID_EVENT_FLAT = 1;
        private const int FF_ID_EVENT_APNEA = 2;
        private const int FF_ID_EVENT_HYP = 3;
        private const int FF_ID_EVENT_FH = 5;


        /// <summary>
        /// Event type codes written into TEvent.iType and counted by GetAI and GetV3AI. They are a
        /// separate numbering from the FF_ID_EVENT record sub-types above, so an apnea record
        /// (sub-type 2) ends up as ET_OSA or ET_CSA rather than ET_APNEA.
        /// </summary>
        public const int ET_APNEA = 2;
        public const int ET_SNORE = 3;
        public const int ET_FLAT = 4;
        public const int ET_OSA = 21;
        public const int ET_CSA = 22;
        public const int ET_HI = 23;
        public const int ET_ODI = 24;


        /// <summary>
        /// Sub-types of an SpO2 record from DecodeSPO. The state sub-type opens a new oximeter
        /// item, the power sub-type closes it, and the rest fill its fields.
        /// </summary>
        public const int FF_ID_SPO_VER = 0;
        public const int FF_ID_SPO_POWER = 1;
        public const int FF_ID_SPO_REDBRIGHTNESS = 2;
        public const int FF_ID_SPO_IRLED = 3;
        public const int FF_ID_SPO_STATE = 4;
        public const int FF_ID_SPO_SPO2 = 5;
        public const int FF_ID_SPO_PLUSE = 6;
        public const int FF_ID_SPO_PORTINTO = 7;
        public const int FF_ID_SPO_PLUSELINE = 8;

        /// <summary>
        /// FileName is also parsed for a date in AnalysisV3Data when samples arrive before any
        /// power-on. DataVer picks the tidal-volume divisor in CalIsnpExp and whether
        /// AnalysisData(string) rescales raw pressure and flow.
        /// </summary>
        private string FileName;
        private int DataVer = 0;
        /// <summary>
        /// Set at the end of AnalysisData(int) to the padded length of DrawPressList. GetAI and
        /// GetV3AI compute their per-hour indices only while it is positive.
        /// </summary>
        public double mDuration = 0;
        /// <summary>
        /// The pulse-line samples of all oximeter items, padded with zeros by CalOximeter so that
        /// its positions line up with DrawPressList.
        /// </summary>
        public List<float> DrawPulseLineList = new List<float>();


        /// <summary>
        /// The open recording. Each parse method creates it, and Dispose releases it again when it
        /// is still set.
        /// </summary>
        FileStream sfStream = null;
        /// <summary>
        /// In S1 files this is filled by CalIsnpExp, one entry per detected breath. CalEvents,
        /// GetInspExpPress and SetMaskState then read it.
        /// </summary>
        public List<TBreath> BreathList = null;
        public List<Oximeter> OximeterList;
        /// <summary>
        /// Apnea and hypopnea events for the current view. They come either from the .EVT file or
        /// from CalEvents or CalV3Events.
        /// </summary>
        public List<TEvent> EventList = null;
        /// <summary>
        /// The draw arrays are sized by getMax, so their length is a whole number of 30-second
        /// pages. The tail past the real samples stays zero.
        /// </summary>
        public float[] DrawPressList = null;
        public float[] DrawFlowList = null;
        public float[] DrawFlowBaseList = null;
        /// <summary>
        /// The block shown for a section. getMax sets it from the section ID, and AnalysisData(0)
        /// sets it to the first block.
        /// </summary>
        public TBlockInfo ShowBlockInfo;
        public float[] DrawPCList = null;
        /// <summary>
        /// Breaths of the current view built by CalV3Breath from the blocks' raw V3 breath records.
        /// </summary>
        public List<V3Breath> V3BreathList = new List<V3Breath>();
        /// <summary>
        /// One device-mode value per CP record, copied from the blocks' iModelList.
        /// </summary>
        public int[] DrawLineColorList = null;

        /// <summary>
        /// Filtered flow and filtered baseline for the whole S1 view. The breath detector compares
        /// them sample by sample.
        /// </summary>
        public float[] Flow_f;
        public float[] FlowBase_f;
        /// <summary>
        /// One marker per sample, set by the breath detector: 1 at an inspiration start, 2 at an
        /// expiration start, 0 elsewhere.
        /// </summary>
        private float[] InspExpList;

        /// <summary>
        /// Event counts and per-hour indices. GetAI fills them for S1 files and GetV3AI fills them
        /// for V3 files.
        /// </summary>
        public int PressMin = 0, mOSACount = 0, mCSACount = 0, mSnoreCount = 0, mFlatCount = 0, mHICount = 0, mODICount = 0;
        public double mAI = 0, mOSAIndex = 0, mCSAIndex = 0, mSnoreIndex = 0, mFlatIndex = 0, mAHI = 0, mHI = 0, mODIIndex = 0;
        public int mMaxSecOSA = 0, mAVGSecOSA = 0, mSumMinOSA = 0;
        /// <summary>
        /// Pressure histogram with one bin per whole pressure value from 0 to 300. CalPress
        /// replaces both arrays on each call.
        /// </summary>
        public int[] PressBar = new int[301], PressCount = new int[301];
        public int PressMax = 0, LeakageMax = 0, TV_Max = 0, BPM_Max = 0, IE_Max = 0, MVV_Max = 0;
        public int PressAvg = 0, TV_Avg = 0, BPM_Avg = 0, IE_Avg = 0, MVV_Avg = 0;
        public int PressP50 = 0, LeakageP50 = 0, TV_P50 = 0, BPM_P50 = 0, IE_P50 = 0, MVV_P50 = 0;
        public int PressP90 = 0, LeakageP90 = 0, TV_P90 = 0, BPM_P90 = 0, IE_P90 = 0, MVV_P90 = 0;
        public int PressP95 = 0, LeakageP95 = 0, TV_P95 = 0, BPM_P95 = 0, IE_P95 = 0, MVV_P95 = 0;
        public int InspPresAvg, InspPresMax, ExpPresAvg, ExpPresMin, InspPresP90, ExpPresP90;
        public int PulseMax = 0, PulseMin = 0, PulseAvg = 0, Spo2Max = 0, Spo2Min = 0, Spo2Avg = 0;
        /// <summary>
        /// HZ is the sample rate, 10 or 100, and every later branch tests it. BlankID is the ID
        /// given to gap blocks, and every filter that leaves out gaps compares against it.
        /// </summary>
        public int LeakageAvg = 0, HZ = 10, BlankID = 9999;
        /// <summary>
        /// Real blocks and blank gap blocks in file order. A blank block is inserted before every
        /// real block except the first.
        /// </summary>
        public List<TBlockInfo> BlockList = new List<TBlockInfo>();

        /// <summary>
        /// The number of 30-second pages in the current view. endTime is startTime plus that many
        /// pages.
        /// </summary>
        public int FPageCount;
        public DateTime startTime;
        public DateTime endTime;


        /// <summary>
        /// The leakage threshold that the mask-state methods set to 300 before they count breaths
        /// above it.
        /// </summary>
        private int maskFitNum;

        /// <summary>
        /// Holds one of the three state names set by SetMaskState or SetV3MaskState.
        /// </summary>
        public string MaskFitState = "";

        /// <summary>
        /// The recording path. AnalysisData(int) swaps its extension to .EVT to find or create the
        /// event file.
        /// </summary>
        private string sfFilePath;

        /// <summary>
        /// The event file opened or created by AnalysisData(int). AddEvent, DeleteEvent and
        /// ModifyEvent all act on it.
        /// </summary>
        public EventFile evsFile;

        #endregion 字段定义

        #region Construct and Destruct

        /// <summary>
        /// Does nothing, so every statistic keeps its field default until AnalysisData(string) or
        /// AnalysisV3Data has run.
        /// </summary>
        public AnalysisFileMonth()
        {
        }
        #endregion



        /// <summary>
        /// 分析s1文件的数据
        /// </summary>
        /// <param name="filePath"></param>
        public void AnalysisData(string filePath)
        {
            // The path is kept so that AnalysisData(int) can look for the matching .EVT file
            // beside the recording.
            sfFilePath = filePath;

            // blockNum counts real and blank blocks together, so BlockList[blockNum - 1] is always
            // the slot of the block being filled.
            int blockNum = 0;
            int sampleCount = 0;

            // Scratch outputs shared by all the decoders. Their meaning depends on the record type
            // that was just decoded.
            int type, d1, d2, d3, bytes_type;
            // Only the first four bytes are filled and read by the decoders.
            byte[] bytes = new byte[6];
            byte[] readBytes = new byte[4096];


            // A new TBlockInfo has ID 0, so the final write-back after the loop is skipped when no
            // power-on record was ever seen.
            TBlockInfo blockInfo = new TBlockInfo();
            // HZ is set to 10, the S1 sample rate. Later code tells S1 from V3 by checking whether
            // HZ is 10 or 100.
            HZ = 10;
            // The lists are replaced, not cleared, so a second call on the same object starts from
            // nothing.
            BreathList = new List<TBreath>();
            EventList = new List<TEvent>();
            BlockList = new List<TBlockInfo>();

            FileName = Path.GetFileName(filePath);
            // Any file name whose last character is the digit 1 gives DataVer 1. Every other name
            // gives DataVer 0.
            if (FileName.Substring(FileName.Length - 1, 1) == "1")
            {
                DataVer = 1;
            }
            else
            {
                DataVer = 0;
            }



            // The stream is opened outside the try block, so a missing or locked file throws to
            // the caller before any state except the lists and HZ has changed.
            sfStream = new FileStream(filePath, FileMode.Open);
            byte[] firstBytes = new byte[2];
            try
            {
                sfStream.Read(firstBytes, 0, 2);

                // A first byte of 0xaa or 0x55 marks a command file. This path closes the stream and
                // returns before any analysis runs.
                if (firstBytes[0] == 0xaa || firstBytes[0] == 0x55)
                {
                    //CMD文件
                    sfStream.Close();
                    return;
                }

                // The stream is rewound because the marker test above consumed two bytes. The
                // first page is then parsed from offset 0.
                sfStream.Seek(0, SeekOrigin.Begin);
                // Only whole 4096-byte pages are read. Any bytes after the last full page are
                // ignored.
                for (int i = 0; i < sfStream.Length / (4096); i++)
            {
                // The count that Read returns is not checked. The loop bound already limits the
                // reads to whole pages.
                sfStream.Read(readBytes, 0, 4096);

                // Each page holds 1024 four-byte records, and records never span two pages.
                for (int j = 0; j < (4096) / 4; j++)
                {
                    bytes[0] = readBytes[j * 4];
                    bytes[1] = readBytes[j * 4 + 1];
                    bytes[2] = readBytes[j * 4 + 2];
                    bytes[3] = readBytes[j * 4 + 3];


                    // The type comes from bits 3-6 of the first byte, so one decoder call is
                    // enough to choose the branch.
                    bytes_type = this.DecodeType(bytes);

                    // In S1 files only switch, parameter and pressure-flow records are handled.
                    // Records of any other type fall through without a case.
                    switch (bytes_type)
                    {
                        case FF_ID_SWITCH://电源开关机命令
                            // For date and time sub-types, d1 to d3 are bytes 1 to 3 taken as they
                            // are: year offset, month and day, or hour, minute and second.
                            this.DecodeSwitch(bytes, out type, out d1, out d2, out d3);//参数OK
                            {
                                switch (type)
                                {
                                    case FF_ID_SWITCH_ONDATE:
                                        // A power-on date with a zero year, month or day part is
                                        // ignored, so no block opens and the records that follow
                                        // go to the previous block.
                                        if (d1 != 0 && d2 != 0 && d3 != 0)
                                        {
                                            // Every power-on after the first one inserts a BlankID
                                            // block between the earlier session and the new one.
                                            // This is why blockNum grows by two here and why the
                                            // slot at blockNum-1 is always the block being filled.
                                            if (BlockList.Count > 0)//判断是否是新旧块衔接
                                            {
                                                // The block is a value that gets edited locally, so
                                                // it has to be written back into the list before a
                                                // new one replaces it.
                                                BlockList[blockNum - 1] = blockInfo;
                                                // A blank block gets empty sample lists so that the
                                                // later Sum, CopyTo and filter calls see zero
                                                // samples instead of null.
                                                blockInfo = new TBlockInfo();
                                                blockInfo.ID = BlankID;
                                                blockInfo.PressList = new List<float>();
                                                blockInfo.FlowList = new List<float>();
                                                blockInfo.FlowBaseList = new List<float>();
                                                blockNum++;
                                                BlockList.Add(blockInfo);
                                            }

                                            blockNum++;
                                            blockInfo = new TBlockInfo();
                                            // Real block IDs skip the numbers used up by blank
                                            // slots. The first power-on gives ID 1; the second
                                            // adds a blank block at blockNum 2 and then a real
                                            // block with ID 3.
                                            blockInfo.ID = blockNum;
                                            // The device stores the year as an offset, so 2000 is
                                            // added to it. For example, 23 becomes 2023.
                                            blockInfo.iStartYear = 2000 + d1;
                                            blockInfo.iStartMon = d2;
                                            blockInfo.iStartDay = d3;
                                            // The end second is set to zero explicitly. The other
                                            // end fields keep their defaults until off records
                                            // arrive.
                                            blockInfo.iEndSec = 0;
                                            blockInfo.PressList = new List<float>();
                                            blockInfo.FlowList = new List<float>();
                                            blockInfo.FlowBaseList = new List<float>();
                                            BlockList.Add(blockInfo);

                                        }
                                        break;
                                    case FF_ID_SWITCH_ONTIME:
                                        // Time records that come before any power-on date are
                                        // dropped, because there is no block to hold them.
                                        if (blockNum > 0)
                                        {
                                            blockInfo.iStartHour = d1;
                                            blockInfo.iStartMinute = d2;
                                            blockInfo.iStartSec = d3;
                                        }
                                        break;
                                    case FF_ID_SWITCH_OFFDATE:
                                        if (blockNum > 0)
                                        {
                                            blockInfo.iEndYear = 2000 + d1;
                                            blockInfo.iEndMon = d2;
                                            blockInfo.iEndDay = d3;
                                        }
                                        break;
                                    case FF_ID_SWITCH_OFFTIME:
                                        if (blockNum > 0)
                                        {
                                            blockInfo.iEndHour = d1;
                                            blockInfo.iEndMinute = d2;
                                            blockInfo.iEndSec = d3;
                                        }
                                        break;
                                }
                            }
                            break;
                        case FF_ID_PARAM://参数设置命令
                            // Parameter records carry a 14-bit value in d1, and the ID comes whole
                            // from byte 1.
                            this.DecodeParam(bytes, out type, out d1);
                            {
                                // Parameters read before the first power-on are dropped.
                                if (blockNum > 0)
                                {
                                    switch (type)
                                    {
                                        case FF_ID_PARAM_RampTime:
                                            blockInfo.iRamp = d1;
                                            break;
                                        case FF_ID_PARAM_HumidityLevel:
                                            blockInfo.iHumidity = d1;
                                            break;
                                        case FF_ID_PARAM_AutoOn:
                                            blockInfo.iAutoOn = d1;
                                            break;
                                        case FF_ID_PARAM_AutoOff:
                                            blockInfo.iAutoOff = d1;
                                            break;
                                        case FF_ID_PARAM_WorkMode:
                                            blockInfo.iWorkMode = d1;
                                            break;
                                        case FF_ID_PARAM_Pressure:
                                            blockInfo.iPressure = d1;
                                            break;
                                        case FF_ID_PARAM_MaxPress:
                                            blockInfo.iMaxPress = d1;
                                            break;
                                        case FF_ID_PARAM_MinPress:
                                            blockInfo.iMinPress = d1;
                                            break;
                                        case FF_ID_PARAM_IPAP:
                                            blockInfo.iIPAP = d1;
                                            break;
                                        case FF_ID_PARAM_EPAP:
                                            blockInfo.iEPAP = d1;
                                            break;
                                        case FF_ID_PARAM_BackRate:
                                            blockInfo.iBackRate = d1;
                                            break;
                                        case FF_ID_PARAM_InspTime:
                                            blockInfo.iIE = d1;
                                            break;
                                        case FF_ID_PARAM_InspTriggle:
                                            blockInfo.iInspTriggle = d1;
                                            break;
                                        case FF_ID_PARAM_ExpLevel:
                                            blockInfo.iExpLevel = d1;
                                            break;
                                        // The device's own rate is only recorded on the block. All
                                        // timing in this class keeps using the HZ field.
                                        case FF_ID_PARAM_HZ:
                                            blockInfo.iHz = d1;
                                            break;
                                        case FF_ID_PARAM_SN:
                                            blockInfo.iSn = d1;
                                            break;
                                        case FF_ID_PARAM_VER:
                                            blockInfo.iVer = d1;
                                            break;
                                        case FF_ID_PARAM_InspSense:
                                            blockInfo.iInspSense = d1;
                                            break;
                                        //新增V2.1上位机参数
                                        case FF_ID_PARAM_PWM_4:
                                            blockInfo.iPWM4 = d1;
                                            break;
                                        case FF_ID_PARAM_PWM_10:
                                            blockInfo.iPWM10 = d1;
                                            break;
                                        case FF_ID_PARAM_PWM_25:
                                            blockInfo.iPWM25 = d1;
                                            break;
                                        case FF_ID_PARAM_P_0:
                                            blockInfo.iP0 = d1;
                                            break;
                                        case FF_ID_PARAM_P_4:
                                            blockInfo.iP4 = d1;
                                            break;
                                        case FF_ID_PARAM_P_10:
                                            blockInfo.iP10 = d1;
                                            break;
                                        case FF_ID_PARAM_P_25:
                                            blockInfo.iP25 = d1;
                                            break;
                                        case FF_ID_PARAM_F_0:
                                            blockInfo.iF0 = d1;
                                            break;
                                        case FF_ID_PARAM_F_4:
                                            blockInfo.iF4 = d1;
                                            break;
                                        case FF_ID_PARAM_F_10:
                                            blockInfo.iF10 = d1;
                                            break;
                                        case FF_ID_PARAM_F_25:
                                            blockInfo.iF25 = d1;
                                            break;
                                    }
                                }
                            }
                            break;
                        case FF_ID_P_A://压力流量命令
                            // d1 is the 12-bit pressure value and d2 the 12-bit flow value, both
                            // unpacked by DecodePA.
                            this.DecodePA(bytes, out d1, out d2);
                            {
                                if (DataVer == 0)
                                {
                                    // Version-0 files store raw counts. These lines rescale them
                                    // to the units that version-1 files use, and flow is then
                                    // clamped from below at 10.
                                    d1 = (int)Math.Round((double)d1 * 350 * 1 / 3250 - 5);
                                    // Worked numbers: a raw flow of 2600 gives 2600*1600/2600 -
                                    // 300 = 1300, and a raw pressure of 3250 on the line above
                                    // gives 3250*350/3250 - 5 = 345.
                                    d2 = (int)Math.Round((double)d2 * 1600 * 1 / 2600 - 300);
                                    if (d2 < 10) d2 = 10;
                                }
                                // Samples that arrive before any block exists are counted in
                                // sampleCount but stored nowhere.
                                if (blockNum > 0)
                                {
                                    blockInfo.PressList.Add((UInt16)d1);
                                    // Flow goes into both lists unchanged. They only diverge when
                                    // the filtering pass below smooths them with different
                                    // strengths.
                                    blockInfo.FlowList.Add(d2);
                                    blockInfo.FlowBaseList.Add(d2);
                                }
                                sampleCount++;
                            }
                            break;
                    }
                }
            }
            // This writes the last block back, because the loop only stores a block when the next
            // power-on appears.
            if (blockInfo.ID > 0)
            {
                BlockList[blockNum - 1] = blockInfo;
            }

            }
            catch (Exception ex)
            {
                // An exception thrown while reading or parsing is absorbed after the stream is
                // disposed. Analysis then goes on with whatever blocks were collected before the
                // failure.
                sfStream.Dispose();
            }

            if (sfStream != null)
            {
                sfStream.Close();
                sfStream.Dispose();
            }

            // Gap times are filled before the filtering pass. They depend only on sample counts
            // and start times, and filtering changes neither.
            InitBlankBlock();


            if (this.BlockList.Count > 0)
            {

                // Blank blocks pass through this loop as well. Their lists are empty, so the
                // filter overloads return them unchanged.
                for (int i = 0; i < BlockList.Count; i++)
                {
                    blockInfo = BlockList[i];
                    // sampleCount is reused here as the length of one block, so both filtered
                    // arrays match that block exactly.
                    sampleCount = blockInfo.PressList.Count;
                    float[] flow_f = new float[sampleCount];
                    float[] flowBase_f = new float[sampleCount];

                    blockInfo.FlowList.CopyTo(flow_f);
                    // This overwrites flow_f with the base flow, so both filtered arrays start
                    // from FlowBaseList and only their filter strength differs (50 against 3).
                    blockInfo.FlowBaseList.CopyTo(flow_f);
                    blockInfo.FlowBaseList.CopyTo(flowBase_f);

                    // A smaller FEnd gives a heavier smoothing, so the base line (3) follows the
                    // signal far more slowly than the flow (50).
                    LowPass_Float(ref flow_f, 50);
                    LowPass_Float(ref flowBase_f, 3);

                    // A ref argument must be a variable, so the lists are taken into locals,
                    // filtered in place and assigned back.
                    var pList = blockInfo.PressList;
                    var fList = blockInfo.FlowList;
                    var ffList = blockInfo.FlowBaseList;

                    // The list overloads round to whole numbers at every step, while the arrays
                    // flow_f and flowBase_f keep fractions. CalIsnpExp detects breaths on the
                    // arrays.
                    LowPass_Float(ref pList, 20);
                    LowPass_Float(ref fList, 50);
                    LowPass_Float(ref ffList, 3);

                    blockInfo.PressList = pList;
                    blockInfo.FlowList = fList;
                    blockInfo.FlowBaseList = ffList;

                    blockInfo.Flow_f = flow_f;
                    blockInfo.FlowBase_f = flowBase_f;
                    // The block is stored back so that the list holds the filtered data and the
                    // two new arrays.
                    BlockList[i] = blockInfo;
                }


            }

            // Section 0 builds the combined view of all blocks.
            this.AnalysisData(0);
        }

        /// <summary>
        /// This fills in start and end times for each blank block, using the end of the block
        /// before it and the start of the block after it. A blank block is never first, because it
        /// is only added when BlockList already has items. If it is last, BlockList[i+1] throws.
        /// </summary>
        private void InitBlankBlock()
        {
            TBlockInfo front, blank, after;
            for (int i = 0; i < BlockList.Count; i++)
            {
                blank = BlockList[i];
                if (blank.ID == BlankID)
                {
                    // front is the block just before the gap. after is the block just after it,
                    // the one whose power-on created the gap.
                    front = BlockList[i - 1];
                    after = BlockList[i + 1];
                    // The gap is skipped when either neighbour has no recorded hour on both its
                    // start and its end.
                    if ((front.iStartHour == 0 && front.iEndHour == 0) || (after.iEndHour == 0 && after.iStartHour == 0))
                        continue;
                    // The DateTime constructor throws ArgumentOutOfRangeException for a month
                    // above 12 or a day past the end of the month. Nothing in this method catches
                    // it.
                    DateTime frontStart = new DateTime(front.iStartYear, front.iStartMon, front.iStartDay, front.iStartHour, front.iStartMinute, front.iStartSec);
                    // The block length is rounded down to whole 30-second pages of 300 samples (10
                    // Hz). Example: 905 samples give 3 pages, which is 90 s.
                    DateTime frontEnd = frontStart.AddSeconds(front.PressList.Count / 300 * 30);
                    // The gap ends at the next block's recorded start, not at an estimate.
                    DateTime afterStart = new DateTime(after.iStartYear, after.iStartMon, after.iStartDay, after.iStartHour, after.iStartMinute, after.iStartSec);
                    // When the estimated end falls after the next start, the two are swapped so
                    // that the blank never has a negative length.
                    if (DateTime.Compare(frontEnd, afterStart) > 0)
                    {
                        DateTime tepDate = frontEnd;
                        frontEnd = afterStart;
                        afterStart = tepDate;
                    }

                    blank.iStartYear = frontEnd.Year;
                    blank.iStartMon = frontEnd.Month;
                    blank.iStartDay = frontEnd.Day;
                    blank.iStartHour = frontEnd.Hour;
                    blank.iStartMinute = frontEnd.Minute;
                    blank.iStartSec = frontEnd.Second;

                    blank.iEndYear = afterStart.Year;
                    blank.iEndMon = afterStart.Month;
                    blank.iEndDay = afterStart.Day;
                    blank.iEndHour = afterStart.Hour;
                    blank.iEndMinute = afterStart.Minute;
                    blank.iEndSec = afterStart.Second;

                    // The gap block is stored back so that later steps read the times just filled
                    // in.
                    BlockList[i] = blank;
                }
            }
        }



        #region V3机分析

        /// <summary>
        /// This parses a V3 recording sampled at 100 Hz. It adds events, per-breath state records,
        /// device mode and oximeter records to each block.
        /// </summary>
        public void AnalysisV3Data(string filePath)
        {
            // The path is kept for the .EVT lookup in AnalysisData(int), just as in the S1 parser.
            sfFilePath = filePath;
            int blockNum = 0;
            int sampleCount = 0;

            int type, d1, d2, d3, bytes_type;
            byte[] bytes = new byte[6];


            TBlockInfo blockInfo = new TBlockInfo();

            // HZ = 100 marks the data as V3 for every later branch, from getMax to the index and
            // mask-state methods.
            HZ = 100;
            BreathList = new List<TBreath>();
            EventList = new List<TEvent>();
            BlockList = new List<TBlockInfo>();
            // One oximeter item is built across records. An SpO2 state record restarts it and a
            // power record closes it.
            Oximeter oximeter = new Oximeter();
            oximeter.PulseLineList = new List<float>();
            FileName = Path.GetFileName(filePath);
            // DataVer is only ever set to 1 here and is never reset, so a value left by an earlier
            // call on the same object stays.
            if (FileName.Substring(FileName.Length - 1, 1) == "1")
            {
                DataVer = 1;
            }

            // Any stream left open by an earlier call is disposed before the new one replaces it.
            if (sfStream != null)
            {
                sfStream.Dispose();
            }

            // The V3 breath being assembled from the nine state records.
            V3Breath v3BreathItem = new V3Breath();

            // As in the S1 parser, the stream is opened outside the try block, so an open failure
            // reaches the caller.
            sfStream = new FileStream(filePath, FileMode.Open);
            try
            {
                sfStream.Seek(0, SeekOrigin.Begin);

                int pStart = 0;
                // The length is cast to int, and the loop below reads only the whole 4096-byte
                // pages within it.
                int fileTotle = (int)sfStream.Length;
                byte[] tempBytesArray = new byte[4096];
                // A sliding four-byte window. A record is accepted only when the window passes the
                // sync test below.
                Queue<byte> syncQ = new Queue<byte>(4);

                for (int i = 0; i < fileTotle / 4096; i++)
                {
                    sfStream.Read(tempBytesArray, 0, 4096);

                    for (int j = 0; j < 4096; j++)
                    {
                        syncQ.Enqueue(tempBytesArray[j]);
                        if (syncQ.Count < 4)
                        {
                            continue;
                        }
                        // ToArray gives the four bytes in arrival order, so bytes is now a
                        // four-byte array.
                        bytes = syncQ.ToArray();
                        // A record starts only on a byte with bit 7 set that is followed by three
                        // bytes below 0x80. When the four-byte window does not match, it slides on
                        // by one byte, so a stream that has gone out of step falls back into step.
                        if (!(bytes[0] >= 0x80 && bytes[1] < 0x80 && bytes[2] < 0x80 && bytes[3] < 0x80))
                        {
                            syncQ.Dequeue();
                            continue;
                        }

                        // The queue is emptied after each match so that records never overlap. The
                        // next record is then built from four new bytes.
                        syncQ.Clear();
                        // The sync test guarantees bit 7 in byte 0, so DecodeType always reads the
                        // type from a record that starts in step.
                        bytes_type = this.DecodeType(bytes);

                        switch (bytes_type)
                        {
                            case FF_ID_SWITCH://电源开关机命令
                                this.DecodeSwitch(bytes, out type, out d1, out d2, out d3);//参数OK
                                {
                                    switch (type)
                                    {
                                        case FF_ID_SWITCH_ONDATE:
                                            if (d1 != 0 && d2 != 0 && d3 != 0)
                                            {
                                                // Gap insertion works as in the S1 parser. The extra
                                                // V3 lists are created empty so that later Sum and
                                                // CopyTo calls never see null.
                                                if (BlockList.Count > 0)//判断是否是新旧块衔接
                                                {
                                                    BlockList[blockNum - 1] = blockInfo;
                                                    blockInfo = new TBlockInfo();
                                                    blockInfo.ID = BlankID;
                                                    blockInfo.PressList = new List<float>();
                                                    blockInfo.FlowList = new List<float>();
                                                    blockInfo.FlowBaseList = new List<float>();
                                                    blockInfo.PCList = new List<float>();
                                                    blockInfo.v3Breath = new List<V3Breath>();
                                                    blockInfo.v3Event = new List<TEvent>();
                                                    blockInfo.iModelList = new List<int>();
                                                    blockInfo.OximeterList = new List<Oximeter>();
                                                    blockNum++;
                                                    BlockList.Add(blockInfo);
                                                }
                                                // Real block IDs again skip the blank slots: 1, then
                                                // 3, then 5, and so on.
                                                blockNum++;
                                                blockInfo = new TBlockInfo();
                                                blockInfo.ID = blockNum;
                                                blockInfo.iStartYear = 2000 + d1;
                                                blockInfo.iStartMon = d2;
                                                blockInfo.iStartDay = d3;
                                                blockInfo.iEndSec = 0;
                                                blockInfo.PressList = new List<float>();
                                                blockInfo.FlowList = new List<float>();
                                                blockInfo.FlowBaseList = new List<float>();
                                                blockInfo.PCList = new List<float>();
                                                blockInfo.v3Breath = new List<V3Breath>();
                                                blockInfo.v3Event = new List<TEvent>();
                                                blockInfo.iModelList = new List<int>();
                                                blockInfo.OximeterList = new List<Oximeter>();
                                                BlockList.Add(blockInfo);
                                            }
                                            break;
                                        case FF_ID_SWITCH_ONTIME:
                                            if (blockNum > 0)
                                            {
                                                blockInfo.iStartHour = d1;
                                                blockInfo.iStartMinute = d2;
                                                blockInfo.iStartSec = d3;
                                            }
                                            break;
                                        case FF_ID_SWITCH_OFFDATE:
                                            if (blockNum > 0)
                                            {
                                                blockInfo.iEndYear = 2000 + d1;
                                                blockInfo.iEndMon = d2;
                                                blockInfo.iEndDay = d3;
                                            }
                                            break;
                                        case FF_ID_SWITCH_OFFTIME:
                                            if (blockNum > 0)
                                            {
                                                blockInfo.iEndHour = d1;
                                                blockInfo.iEndMinute = d2;
                                                blockInfo.iEndSec = d3;
                                            }
                                            break;
                                    }

                                }
                                break;
                            case FF_ID_PARAM://参数设置命令
                                this.DecodeParam(bytes, out type, out d1);
                                {
                                    if (blockNum > 0)
                                    {
                                        switch (type)
                                        {
                                            case FF_ID_PARAM_RampTime:
                                                blockInfo.iRamp = d1;
                                                break;
                                            case FF_ID_PARAM_HumidityLevel:
                                                blockInfo.iHumidity = d1;
                                                break;
                                            case FF_ID_PARAM_AutoOn:
                                                blockInfo.iAutoOn = d1;
                                                break;
                                            case FF_ID_PARAM_AutoOff:
                                                blockInfo.iAutoOff = d1;
                                                break;
                                            case FF_ID_PARAM_WorkMode:
                                                blockInfo.iWorkMode = d1;
                                                break;
                                            case FF_ID_PARAM_Pressure:
                                                blockInfo.iPressure = d1;
                                                break;
                                            case FF_ID_PARAM_MaxPress:
                                                blockInfo.iMaxPress = d1;
                                                break;
                                            case FF_ID_PARAM_MinPress:
                                                blockInfo.iMinPress = d1;
                                                break;
                                            case FF_ID_PARAM_IPAP:
                                                blockInfo.iIPAP = d1;
                                                break;
                                            case FF_ID_PARAM_EPAP:
                                                blockInfo.iEPAP = d1;
                                                break;
                                            case FF_ID_PARAM_BackRate:
                                                blockInfo.iBackRate = d1;
                                                break;
                                            case FF_ID_PARAM_InspTime:
                                                blockInfo.iIE = d1;
                                                break;
                                            case FF_ID_PARAM_InspTriggle:
                                                blockInfo.iInspTriggle = d1;
                                                break;
                                            case FF_ID_PARAM_ExpLevel:
                                                blockInfo.iExpLevel = d1;
                                                break;
                                            case FF_ID_PARAM_HZ:
                                                blockInfo.iHz = d1;
                                                break;
                                            case FF_ID_PARAM_SN:
                                                blockInfo.iSn = d1;
                                                break;
                                            case FF_ID_PARAM_VER:
                                                blockInfo.iVer = d1;
                                                break;
                                            case FF_ID_PARAM_InspSense:
                                                blockInfo.iInspSense = d1;
                                                break;
                                            //新增V2.1上位机参数
                                            case FF_ID_PARAM_PWM_4:
                                                blockInfo.iPWM4 = d1;
                                                break;
                                            case FF_ID_PARAM_PWM_10:
                                                blockInfo.iPWM10 = d1;
                                                break;
                                            case FF_ID_PARAM_PWM_25:
                                                blockInfo.iPWM25 = d1;
                                                break;
                                            case FF_ID_PARAM_P_0:
                                                blockInfo.iP0 = d1;
                                                break;
                                            case FF_ID_PARAM_P_4:
                                                blockInfo.iP4 = d1;
                                                break;
                                            case FF_ID_PARAM_P_10:
                                                blockInfo.iP10 = d1;
                                                break;
                                            case FF_ID_PARAM_P_25:
                                                blockInfo.iP25 = d1;
                                                break;
                                            case FF_ID_PARAM_F_0:
                                                blockInfo.iF0 = d1;
                                                break;
                                            case FF_ID_PARAM_F_4:
                                                blockInfo.iF4 = d1;
                                                break;
                                            case FF_ID_PARAM_F_10:
                                                blockInfo.iF10 = d1;
                                                break;
                                            case FF_ID_PARAM_F_25:
                                                blockInfo.iF25 = d1;
                                                break;
                                        }
                                    }
                                }
                                break;
                            case FF_ID_P_A://压力流量命令
                                this.DecodePA(bytes, out d1, out d2);
                                {
                                    if (blockNum > 0)
                                    {
                                        // V3 blocks fill only PressList and FlowList. FlowBaseList
                                        // stays empty, and no filtering pass runs on V3 data.
                                        blockInfo.PressList.Add((UInt16)d1);
                                        blockInfo.FlowList.Add(d2);
                                        // pStart is a running sample index across the whole file,
                                        // so events, breaths and oximeter items are stored with
                                        // global positions.
                                        pStart++;
                                    }
                                    else
                                    {
                                        ///////监测到P点之前并未监测到开机，先以文件命名建立新block，以杜绝错误
                                        blockNum = blockNum + 1;
                                        // The block is dated from the file name, with characters
                                        // 0-1 as the day, 2-3 as the month and 4-7 as the year, at
                                        // 12:00:00. A name that does not parse as digits throws,
                                        // and the catch below absorbs the exception.
                                        int year = Int32.Parse(FileName.Substring(4, 4));
                                        int month = Int32.Parse(FileName.Substring(2, 2));
                                        int day = Int32.Parse(FileName.Substring(0, 2));
                                        DateTime starttime = new DateTime(year, month, day, 12, 00, 00);
                                        // The pressure sample that triggered this branch is not
                                        // stored, and pStart does not advance for it.
                                        blockInfo = InitBlock(blockNum, starttime);
                                        BlockList.Add(blockInfo);
                                    }
                                    sampleCount++;
                                }
                                break;
                            case FF_ID_EVENT://事件命令
                                // For events, d1 to d3 are bytes 1 to 3 taken as they are. Only
                                // the apnea sub-type stores anything.
                                this.DecodeEvent(bytes, out type, out d1, out d2, out d3);
                                {
                                    switch (type)
                                    {
                                        case FF_ID_EVENT_SNORE:
                                            break;
                                        case FF_ID_EVENT_FLAT:
                                            break;
                                        case FF_ID_EVENT_APNEA:
                                            if (blockNum > 0)
                                            {
                                                // The event is placed at the current global sample
                                                // index. d1 comes from byte 1, which the sync test
                                                // keeps below 0x80, so iLen is between 0 and 127
                                                // here.
                                                blockInfo.v3Event.Add(new TEvent() { iStart = pStart, iLen = (UInt16)d1 });
                                            }
                                            break;
                                        case FF_ID_EVENT_HYP:
                                            break;
                                        case FF_ID_EVENT_FH:
                                            break;
                                    }
                                }
                                break;
                            case FF_ID_CP://呼吸机状态命令
                                // Each CP record adds one value to PCList (d1) and one to
                                // iModelList (d2), so the two lists always have the same length.
                                this.DecodeCP(bytes, out d1, out d2);
                                {
                                    if (blockNum > 0)
                                    {
                                        blockInfo.iModelList.Add(d2);
                                        blockInfo.PCList.Add(d1);
                                    }
                                }
                                break;
                            case FF_ID_STATE://n次呼吸参数命令
                                // The state sub-type and its 16-bit value are unpacked by
                                // DecodeSTATE.
                                this.DecodeSTATE(bytes, out type, out d1);
                                {
                                    if (blockNum > 0)
                                    {
                                        switch (type)
                                        {
                                            // A breath record is a group of nine state values. The
                                            // absorb-time value opens a new breath and the
                                            // add-humidity value adds it to the block, so a group
                                            // that is cut short is dropped.
                                            case FF_ID_STATE_ABSORBTIME:
                                                v3BreathItem = new V3Breath();
                                                // The breath is anchored at the current global
                                                // sample index. CalV3Breath later shifts starts so
                                                // that each breath takes the start of the one before
                                                // it.
                                                v3BreathItem.V3Start = pStart;
                                                v3BreathItem.V3iInsp = d1;
                                                break;
                                            case FF_ID_STATE_CALLTIME:
                                                v3BreathItem.V3iExp = d1;
                                                break;
                                            case FF_ID_STATE_TV:
                                                v3BreathItem.V3TV = d1;
                                                break;
                                            case FF_ID_STATE_LEAKAGE:
                                                v3BreathItem.V3Leakage = d1;
                                                break;
                                            case FF_ID_STATE_FREQUENCY:
                                                v3BreathItem.V3BPM = d1;
                                                break;
                                            case FF_ID_STATE_QTEM:
                                                v3BreathItem.V3qTem = d1;
                                                break;
                                            case FF_ID_STATE_QHUM:
                                                v3BreathItem.V3qHum = d1;
                                                break;
                                            case FF_ID_STATE_GHUM:
                                                v3BreathItem.V3gHum = d1;
                                                break;
                                            case FF_ID_STATE_ADDHUM:
                                                v3BreathItem.V3AddHum = d1;
                                                blockInfo.v3Breath.Add(v3BreathItem);
                                                break;
                                        }
                                    }
                                }
                                break;
                            case FF_ID_SPO:
                                // SpO2 records use the same layout as state records.
                                this.DecodeSPO(bytes, out type, out d1);
                                {
                                    if (blockNum > 0)
                                    {
                                        switch (type)
                                        {
                                            case FF_ID_SPO_VER:
                                                oximeter.Ver = d1;
                                                break;
                                            case FF_ID_SPO_POWER:
                                                oximeter.Power = d1;
                                                // The power record closes an oximeter item. It is
                                                // kept only when a state record has given it a
                                                // non-zero start, and otherwise it is reset.
                                                if (oximeter.Start != 0)
                                                {
                                                    blockInfo.OximeterList.Add(oximeter);
                                                } else
                                                {
                                                    oximeter = new Oximeter();
                                                    oximeter.PulseLineList = new List<float>();
                                                }
                                                break;
                                            case FF_ID_SPO_STATE:
                                                // When an item is opened before the first pressure
                                                // sample, its Start is 0, and the power record then
                                                // discards it.
                                                oximeter = new Oximeter();
                                                oximeter.PulseLineList = new List<float>();
                                                oximeter.Start = pStart;
                                                break;
                                            case FF_ID_SPO_SPO2:
                                                oximeter.SpO2 = d1;
                                                break;
                                            case FF_ID_SPO_PLUSE:
                                                oximeter.Pulse = d1;
                                                break;
                                            case FF_ID_SPO_PORTINTO:
                                                oximeter.SpO2Reperfusio = d1;
                                                break;
                                            case FF_ID_SPO_PLUSELINE:
                                                // Pulse-line samples are added to the open item in
                                                // arrival order. CalOximeter later places them at
                                                // the item's Start.
                                                oximeter.PulseLineList.Add(d1);
                                                break;
                                        }
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                // The last block is written back for the same reason as in the S1 parser, because
                // only a later power-on stores the block before it.
                if (blockInfo.ID > 0)
                {
                    BlockList[blockNum - 1] = blockInfo;
                }
            }
            catch (Exception ex)
            {
                // A parse exception is absorbed after the stream is disposed, so the blocks
                // already collected still go through V3InitBlankBlock and AnalysisData(0).
                sfStream.Dispose();
            }

            if (sfStream != null)
            {
                sfStream.Close();
            }

            // The gap times are filled before the view is built. Unlike the S1 parser, no
            // filtering pass runs here.
            this.V3InitBlankBlock();
            this.AnalysisData(0);
        }



        /// <summary>
        /// Builds a real block for samples that arrive before any power-on record. The start comes
        /// from the given time, every V3 list starts empty, and the end fields stay at their
        /// defaults.
        /// </summary>
        TBlockInfo InitBlock(int BlockNum, DateTime time)
        {
            TBlockInfo newBlock = new TBlockInfo();
            newBlock.ID = BlockNum;
            newBlock.iStartYear = time.Year;
            newBlock.iStartMon = time.Month;
            newBlock.iStartDay = time.Day;
            newBlock.iStartHour = time.Hour;
            newBlock.iStartMinute = time.Minute;
            newBlock.iStartSec = time.Second;
            newBlock.iEndSec = 0;
            newBlock.PressList = new List<float>();
            newBlock.FlowList = new List<float>();
            newBlock.FlowBaseList = new List<float>();
            newBlock.PCList = new List<float>();
            newBlock.v3Breath = new List<V3Breath>();
            newBlock.v3Event = new List<TEvent>();
            newBlock.iModelList = new List<int>();
            newBlock.OximeterList = new List<Oximeter>();
            return newBlock;
        }

        /// <summary>
        /// Fills the gap blocks in the same way as InitBlankBlock, but at 100 Hz. Each gap has the
        /// same need for a real block on both sides.
        /// </summary>
        private void V3InitBlankBlock()
        {
            TBlockInfo front, blank, after;
            for (int i = 0; i < BlockList.Count; i++)
            {
                blank = BlockList[i];
                if (blank.ID == BlankID)
                {
                    front = BlockList[i - 1];
                    // The next block is the one whose power-on created this gap.
                    after = BlockList[i + 1];
                    if ((front.iStartHour == 0 && front.iEndHour == 0) || (after.iEndHour == 0 && after.iStartHour == 0))
                        continue;
                    DateTime frontStart = new DateTime(front.iStartYear, front.iStartMon, front.iStartDay, front.iStartHour, front.iStartMinute, front.iStartSec);
                    // This does the same as the S1 version at 100 Hz: 3000 samples make one
                    // 30-second page.
                    DateTime frontEnd = frontStart.AddSeconds(front.PressList.Count / 3000 * 30);
                    DateTime afterStart = new DateTime(after.iStartYear, after.iStartMon, after.iStartDay, after.iStartHour, after.iStartMinute, after.iStartSec);
                    if (DateTime.Compare(frontEnd, afterStart) > 0)
                    {
                        DateTime tepDate = frontEnd;
                        frontEnd = afterStart;
                        afterStart = tepDate;
                    }
                    blank.iStartYear = frontEnd.Year;
                    blank.iStartMon = frontEnd.Month;
                    blank.iStartDay = frontEnd.Day;
                    blank.iStartHour = frontEnd.Hour;
                    blank.iStartMinute = frontEnd.Minute;
                    blank.iStartSec = frontEnd.Second;
                    blank.iEndYear = afterStart.Year;
                    blank.iEndMon = afterStart.Month;
                    blank.iEndDay = afterStart.Day;
                    blank.iEndHour = afterStart.Hour;
                    blank.iEndMinute = afterStart.Minute;
                    blank.iEndSec = afterStart.Second;
                    // The gap block is stored back so that the list holds its filled times.
                    BlockList[i] = blank;
                }
            }
        }

        /// <summary>
        /// This builds V3BreathList. Each breath takes the start of the breath before it, and its
        /// next-inspiration time from the breath after it. The first and last breaths of each block
        /// are dropped. For one section, starts are shifted by the samples of all earlier blocks.
        /// </summary>
        private void CalV3Breath(int section)
        {
            this.V3BreathList = new List<V3Breath>();
            TBlockInfo blockItem;
            V3Breath v3BreathItem;
            // offset stays 0 for section 0, because there the starts stay global.
            int offset = 0;
            if (section == 0)
            {
                for (int i = 0; i < BlockList.Count; i++)
                {
                    blockItem = BlockList[i];
                    // A block with fewer than three breath records adds nothing. Example: 5
                    // records give j = 1, 2 and 3, so three breaths.
                    for (int j = 1; j < blockItem.v3Breath.Count - 1; j++)
                    {
                        v3BreathItem = blockItem.v3Breath[j];
                        v3BreathItem.V3Start = blockItem.v3Breath[j - 1].V3Start;
                        if (j < blockItem.v3Breath.Count - 1)
                        {
                            v3BreathItem.V3NextxTime = blockItem.v3Breath[j + 1].V3iInsp;
                        }
                        this.V3BreathList.Add(v3BreathItem);
                    }
                }
            }
            else
            {
                // ShowBlockInfo must already point at the chosen block. AnalysisData(int) makes
                // sure of this by calling getMax first.
                blockItem = this.ShowBlockInfo;
                for (int i = 0; i < BlockList.Count; i++)
                {
                    // Blank blocks before the chosen one are also walked, but their PressList is
                    // empty, so they add nothing to offset.
                    if (BlockList[i].ID == section)
                    {
                        break;
                    }
                    // offset adds up the sample counts of every block before the chosen section,
                    // so global indices can be turned into indices within the section.
                    offset += BlockList[i].PressList.Count;
                }
                for (int j = 1; j < blockItem.v3Breath.Count - 1; j++)
                {
                    v3BreathItem = blockItem.v3Breath[j];
                    // Example: when earlier blocks hold 360000 samples and the breath before
                    // starts at global index 360500, this breath's start becomes 500 within the
                    // section.
                    v3BreathItem.V3Start = blockItem.v3Breath[j - 1].V3Start - offset;
                    if (j < blockItem.v3Breath.Count - 1)
                    {
                        v3BreathItem.V3NextxTime = blockItem.v3Breath[j + 1].V3iInsp;
                    }
                    this.V3BreathList.Add(v3BreathItem);
                }
            }
        }
        /// <summary>
        /// Apnea events are classed as central (CSA) when tidal volume falls into the event, is
        /// still lower right after it than one breath later, and the gap from expiration to the
        /// next inspiration is under 1500. All others are obstructive (OSA). Events with fewer than
        /// three breaths after them keep their raw type. Hypopnea events are added at the end.
        /// </summary>
        private void CalV3Events(int section)
        {
           
            TEvent eventItem;
            this.EventList = new List<TEvent>();
            // Only section 0 collects the blocks' raw apneas. For a single section EventList stays
            // empty here, and only the hypopneas added by CalculationHI end up in it.
            if (section == 0)
            {
                TBlockInfo blockItem;
                for (int i = 0; i < BlockList.Count; i++)
                {
                    blockItem = BlockList[i];
                    for (int j = 0; j < blockItem.v3Event.Count; j++)
                    {
                        eventItem = blockItem.v3Event[j];
                        // The block ID is stored as a byte, so the event can be matched to its
                        // block when the .EVT file is read per section.
                        eventItem.BlockID = (byte)(blockItem.ID);
                        this.EventList.Add(eventItem);
                    }
                }
            }
            for (int i = 0; i < EventList.Count; i++)
            {
                eventItem = EventList[i];
                // This finds the first breath that starts after the event. The event then lies
                // inside the breath at index-1.
                int index = this.V3BreathList.FindIndex(x =>x.V3Start>eventItem.iStart );

                // index > 0 makes sure a breath exists before the event, and Count > index + 3
                // makes sure index + 2 exists. With 10 breaths, only events whose index is 1 to 6
                // are reclassified.
                if (index > 0 && V3BreathList.Count > index + 3)
                {
                    // The single & evaluates all three tests every time. Example: TV 600, 400, 300
                    // and 500 at index-1 to index+2, with a next-inspiration gap of 1200, give
                    // ET_CSA.
                    if (this.V3BreathList[index - 1].V3TV > this.V3BreathList[index].V3TV & this.V3BreathList[index + 1].V3TV < this.V3BreathList[index + 2].V3TV &
                        this.V3BreathList[index].V3NextxTime - this.V3BreathList[index].V3iExp < 1500)
                    {
                        eventItem.iType = ET_CSA;
                    }
                    else
                    {
                        eventItem.iType = ET_OSA;
                    }
                    // The event is stored back so that the list holds its new type.
                    this.EventList[i] = eventItem;
                }
                
            }
            // Hypopneas are found from V3BreathList alone and appended after the apneas.
            this.CalculationHI();
        }

        /// <summary>
        /// FileMode.Create starts a new event file. Each event is appended without a reload, and
        /// one reload follows at the end.
        /// </summary>
        private void AddEventToFile(string filePath, List<TEvent> evEvents)
        {
            evsFile = new EventFile(filePath, FileMode.Create);
            foreach (var evt in evEvents)
            {
                evsFile.AppendEventWithOutReload(evt);
            }
            evsFile.ReloadEvents();
        }

        /// <summary>
        /// evsFile is set only by AnalysisData(int), so these three methods need it to have run
        /// first. Before that, evsFile is null.
        /// </summary>
        public void AddEvent(ref TEvent evt)
        {
            evsFile.AppendEvent(ref evt);
        }

        public void DeleteEvent(int iOrder)
        {
            evsFile.DeleteEvent(iOrder);
        }

        public void ModifyEvent(TEvent evt)
        {
            evsFile.ModifyEvent(evt);
        }

        /// <summary>
        /// The casts truncate: len to ushort, and type and blockId to byte.
        /// </summary>
        public TEvent CreateEvent(int start, int len, int type, byte iValidation, int blockId)
        {
            TEvent evt = new TEvent();
            evt.iStart = start;
            evt.iLen = (ushort)len;
            evt.iType = (byte)type;
            evt.iValidation = iValidation;
            evt.BlockID = (byte)blockId;
            return evt;
        }



        /// <summary>
        /// 百分比 12, 45, 65, 89, 95, 98, 99
        /// </summary>
        /// <param name="seq"></param>
        /// <param name="percentile"></param>
        /// <returns></returns>
        public static int Percentile(IEnumerable<float> seq, int percentile)
        {
            // The index is count*p/100 truncated, with no interpolation. Example: 10 values at
            // p=90 give index 9, the largest. An empty sequence throws.
            float[] data = seq.ToArray();
            // Sorting works on the array copy, so the caller's sequence keeps its order.
            Array.Sort(data);
            return (int)data[(data.Length * percentile) / 100];
        }

        public void GetV3AI()
        {
            // Every count and index is reset, so a second call does not add to the first.
            this.mAI = 0;
            this.mOSAIndex = 0;
            this.mCSAIndex = 0;
            this.mSnoreIndex = 0;
            this.mFlatIndex = 0;
            this.mODIIndex = 0;
            this.mAHI = 0;
            this.mHI = 0;
            this.mOSACount = 0;
            this.mCSACount = 0;
            this.mSnoreCount = 0;
            this.mFlatCount = 0;
            this.mHICount = 0;
            this.mODICount = 0;
            
            TEvent evt;
            // Only OSA, CSA, HI and ODI events are counted, so the snore and flat counts and
            // indices stay at zero for V3 files.
            for (int i = 0; i < EventList.Count; i++)
            {
                evt = EventList[i];
                switch (evt.iType)
                {
                    case ET_OSA:
                        this.mOSACount++;
                        break;
                    case ET_CSA:
                        mCSACount++;
                        break;
                    case ET_HI:
                        mHICount++;
                        break;
                    case ET_ODI:
                        mODICount++;
                        break;
                }
            }
            if (this.mDuration > 0)
            {
                // This gives hours of data scaled by 100 Hz, so the indices are events per hour.
                // Example: 360000 samples give 1 hour, and 12 events give an index of 12.0.
                double hours = this.DrawPressList.Length / 3600.0 / 100;
 
                // AHI adds hypopneas to the apneas. Every index is rounded to one decimal place.
                mAHI = Math.Round((this.mOSACount + this.mCSACount + this.mHICount) / hours, 1);
                mAI = Math.Round((this.mOSACount + this.mCSACount) / hours, 1);
                mHI = Math.Round((this.mHICount) / hours, 1);
                mOSAIndex = Math.Round((this.mOSACount) / hours, 1);
                mCSAIndex = Math.Round((this.mCSACount) / hours, 1);
                // ODI uses the pulse-line length as its time base, and it is only computed when
                // pulse data exists.
                if (this.DrawPulseLineList.Count > 0)
                {
                    hours = this.DrawPulseLineList.Count / 3600.0 / 100;
                    mODIIndex = Math.Round((this.mODICount) / hours, 1);
                }
                
            }
            
        }

        /// <summary>
        /// A hypopnea starts when tidal volume drops by 30-70% from one breath to the next. It ends
        /// when a later breath rises 30-70% above the one before it, and is kept only if it is
        /// longer than 5 s (over 500 samples at 100 Hz). The search gives up after 25 s.
        /// </summary>
        private void CalculationHI()
        {
            V3Breath br;
            int tv1, tv2;
            TEvent evt;
            // The loop stops one short of the end so that breath i + 1 always exists.
            for (int i = 0; i < V3BreathList.Count - 1; i++)
            {
                br = V3BreathList[i];
                tv1 = V3BreathList[i].V3TV;
                tv2 = V3BreathList[i + 1].V3TV;
                // A tidal volume of zero in tv1 makes this divide by zero. With doubles that gives
                // infinity or NaN, and both fail the range test.
                double percentage = (tv1 - tv2) * 1.0 / tv1 * 100;
                // Example: tv1 500 and tv2 250 give (500 - 250) / 500 * 100 = 50, which lies
                // inside the 30-70 range, so a hypopnea opens at the smaller breath.
                if (percentage > 30 && percentage < 70)
                {
                    evt = new TEvent();
                    evt.iStart = V3BreathList[i + 1].V3Start;
                    // The search for the recovering breath starts at the first reduced breath and
                    // moves forward one pair at a time.
                    for (int j = i + 1; j < V3BreathList.Count - 1; j++)
                    {
                        tv1 = V3BreathList[j].V3TV;
                        tv2 = V3BreathList[j + 1].V3TV;
                        // The rise is measured against the larger, later breath. Example: tv1 250
                        // and tv2 500 give (500 - 250) / 500 * 100 = 50.
                        double tempPercentage = (tv2 - tv1) * 1.0 / tv2 * 100;
                        if (tempPercentage > 30 && tempPercentage < 70)
                        {
                            // The length is counted in samples, from the event start to the start
                            // of the breath just before the recovery. Example: 700 samples are 7
                            // s, which passes the 5 s test.
                            int Count = V3BreathList[j].V3Start - evt.iStart;
                            if (Count / 100.0 > 5)
                            {
                                evt.iLen = (UInt16)Count;
                                evt.iType = ET_HI;
                                // The block is the first whose cumulative flow end lies past the
                                // event start. First throws when no block does.
                                evt.BlockID = (byte)GetFlowBlock().First(T => T.Value > evt.iStart).Key;
                                this.EventList.Add(evt);
                                // The scan resumes after the end of the event, so hypopneas never
                                // overlap.
                                i = j;
                            }
                            // The search stops at the first recovering pair, whether or not the
                            // event was long enough to keep.
                            break;
                        }
                        else
                        {
                            // Integer division drops the remainder, so the search only gives up
                            // once the gap reaches 2600 samples. Example: 2599 / 100 is 25, which
                            // does not pass > 25.
                            if ((V3BreathList[j].V3Start - br.V3Start) / 100 > 25)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }


        #endregion V3机分析




        /// <summary>
        /// This fills the draw arrays for all blocks (section 0) or one block ID. It then loads or
        /// detects events and computes the statistics. getMax has to run first, because in the
        /// section case it sets ShowBlockInfo.
        /// </summary>
        public void AnalysisData(int section)
        {
            // n is the longest channel rounded up to whole pages, so every draw array below has
            // room for every channel.
            int n = this.getMax(section);

            // Fresh arrays are used on every call. Samples past the real data stay zero, which
            // shows as a flat tail on the last page.
            DrawPressList = new float[n];
            DrawFlowList = new float[n];
            DrawPCList = new float[n];
            // The filtered arrays exist only for S1. For V3, Flow_f, FlowBase_f and
            // DrawFlowBaseList keep whatever an earlier call left in them.
            if (HZ == 10)//S1
            {
                Flow_f = new float[n];
                FlowBase_f = new float[n];
                DrawFlowBaseList = new float[n];
            }
            // Each channel has its own running offset, because channels can differ in length
            // within a block.
            int pressCount = 0, pc = 0, draw_f = 0, draw_fb = 0;
            int DrawLineColorCount = 0;
            DrawLineColorList = new int[n];
            int j = 0;
            if (section == 0)
            {
                if (this.BlockList.Count > 0)
                {
                    TBlockInfo blockInfo;
                    for (j = 0; j < this.BlockList.Count; j++)
                    {
                        blockInfo = this.BlockList[j];
                        // Blocks are copied end to end. Blank blocks have empty lists and add
                        // nothing, so gaps take up no samples.
                        if (blockInfo.PressList.Count > 0)
                        {
                            blockInfo.PressList.CopyTo(DrawPressList, pressCount);
                            pressCount += blockInfo.PressList.Count;
                        }
                        if (blockInfo.PCList != null && blockInfo.PCList.Count > 0)
                        {
                            blockInfo.PCList.CopyTo(DrawPCList, pc);
                            pc += blockInfo.PCList.Count;
                        }
                        if (blockInfo.FlowList.Count > 0)
                        {
                            blockInfo.FlowList.CopyTo(DrawFlowList, draw_f);
                            if (blockInfo.Flow_f != null)
                            {
                                blockInfo.Flow_f.CopyTo(Flow_f, draw_f);
                            }
                            draw_f += blockInfo.FlowList.Count;
                        }
                        if (blockInfo.FlowBaseList.Count > 0)
                        {
                            blockInfo.FlowBaseList.CopyTo(DrawFlowBaseList, draw_fb);
                            // For V3 this branch is never entered, because V3 blocks leave
                            // FlowBaseList empty. For S1, every block with samples got FlowBase_f
                            // in the filtering pass.
                            blockInfo.FlowBase_f.CopyTo(FlowBase_f, draw_fb);
                            draw_fb += blockInfo.FlowBaseList.Count;
                        }
                        if (blockInfo.iModelList != null && blockInfo.iModelList.Count > 0)
                        {
                            blockInfo.iModelList.CopyTo(DrawLineColorList, DrawLineColorCount);
                            DrawLineColorCount += blockInfo.iModelList.Count;
                        }
                    }
                }


                if (this.BlockList.Count > 0)
                {
                    // In the combined view, ShowBlockInfo is the first block, which is always a
                    // real block.
                    ShowBlockInfo = this.BlockList[0];
                }
                // Take(pressCount) keeps the page padding zeros out of the pressure statistics.
                this.CalPress(this.DrawPressList.Take(pressCount).ToArray());

                if (HZ == 10)
                    this.CalIsnpExp(this.DrawFlowList.ToArray(), this.Flow_f.ToArray(), this.FlowBase_f.ToArray());
                // One page is 30 s of samples. n has already been rounded up to whole pages.
                FPageCount = n / (30 * HZ);
                // With section 0, BlockList must not be empty, or this throws.
                startTime = new DateTime(BlockList[0].iStartYear, BlockList[0].iStartMon, BlockList[0].iStartDay,
                        BlockList[0].iStartHour, BlockList[0].iStartMinute, BlockList[0].iStartSec);
                // Gaps hold no samples, so endTime spans the recorded pages only, not the clock
                // time between the first power-on and the last power-off.
                endTime = startTime.AddSeconds(FPageCount * 30);
            }
            else
            {
                // section is a block ID, not a list index. Real IDs are odd when gaps exist, and
                // BlankID would select a gap block.
                ShowBlockInfo = this.BlockList.Find(T => T.ID == section);
                this.CalPress(ShowBlockInfo.PressList.ToArray());

                if (HZ == 10)
                    this.CalIsnpExp(ShowBlockInfo.FlowList.ToArray(), ShowBlockInfo.Flow_f, ShowBlockInfo.FlowBase_f);

                // The block's samples go to the start of the draw arrays, and the padding sits at
                // the end.
                ShowBlockInfo.PressList.CopyTo(DrawPressList, 0);
                ShowBlockInfo.FlowList.CopyTo(DrawFlowList, 0);
                if (ShowBlockInfo.FlowBaseList.Count > 0)
                {
                    ShowBlockInfo.FlowBaseList.CopyTo(DrawFlowBaseList, 0);
                }
                if (ShowBlockInfo.PCList != null)
                {
                    ShowBlockInfo.PCList.CopyTo(DrawPCList, 0);
                }

                if (ShowBlockInfo.iModelList != null)
                {
                    ShowBlockInfo.iModelList.CopyTo(DrawLineColorList, 0);
                }
                FPageCount = n / (30 * HZ);
              
                startTime = new DateTime(ShowBlockInfo.iStartYear, ShowBlockInfo.iStartMon, ShowBlockInfo.iStartDay,
                                   ShowBlockInfo.iStartHour, ShowBlockInfo.iStartMinute, ShowBlockInfo.iStartSec);
                endTime = startTime.AddSeconds(FPageCount * 30);
            }
            // The duration is the padded sample count, so it includes the zero padding of the last
            // page.
            mDuration = (DrawPressList.Length);

            if (HZ == 10)//S1
            {
                // The event file sits beside the recording and has the same base name.
                string evtPath = Path.ChangeExtension(sfFilePath, ".EVT");
                if (File.Exists(evtPath))
                {
                    if (evsFile == null)
                    {
                        // On the first load, all events in the file are read, whatever section was
                        // asked for.
                        evsFile = new EventFile(evtPath, FileMode.Open);
                        evsFile.FindEvents(ref EventList);
                    }
                    else
                    {
                        if (section == 0)
                        {
                            evsFile.FindEvents(ref EventList);
                        }
                        else
                        {
                            EventList.Clear();
                            int offset = 0;
                            // Event starts in the file are global. Subtracting the samples of
                            // earlier blocks makes them relative to the section shown.
                            offset = BlockList.Where(T => T.ID < section).Sum(T => T.PressList.Count);
                            List<TEvent> evts = new List<TEvent>();
                            // This reads only the events stored with this block ID. Their global
                            // starts are then shifted to the section.
                            evsFile.FindEvents(section, ref evts);
                            if (evts != null && evts.Count > 0)
                            {
                                TEvent evt;
                                for (int i = 0; i < evts.Count; i++)
                                {
                                    evt = evts[i];
                                    evt.iStart = evt.iStart - offset;
                                    EventList.Add(evt);
                                }

                            }
                        }

                    }
                }
                else
                {
                    // With no .EVT file, events are detected once and saved. Later loads read the
                    // file instead, so manual edits stay in place.
                    this.CalEvents(BreathList);
                    this.AddEventToFile(evtPath, EventList);
                }

                // These steps depend on the breaths and events found above. GetInspExpPress also
                // reads DrawPressList, so it must follow the copy step.
                this.GetInspExpPress();
                this.GetAI(section);
                SetMaskState();
            }
            if (HZ == 100)//V3
            {
                // Breaths are built first, because the event classifier and the apnea realignment
                // below both search V3BreathList.
                this.CalV3Breath(section);

                string evtPath = Path.ChangeExtension(sfFilePath, ".EVT");
                if (File.Exists(evtPath))
                {
                    if (evsFile == null)
                    {
                        evsFile = new EventFile(evtPath, FileMode.Open);
                        evsFile.FindEvents(ref EventList);
                    }
                    else
                    {
                        if (section == 0)
                        {
                            evsFile.FindEvents(ref EventList);
                        }
                        else
                        {
                            EventList.Clear();
                            int offset = 0;
                            offset = BlockList.Where(T => T.ID < section).Sum(T => T.PressList.Count);
                            List<TEvent> evts = new List<TEvent>();
                            evsFile.FindEvents(section, ref evts);
                            if (evts != null && evts.Count > 0)
                            {
                                TEvent evt;
                                for (int i = 0; i < evts.Count; i++)
                                {
                                    evt = evts[i];
                                    evt.iStart = evt.iStart - offset;
                                    EventList.Add(evt);
                                }

                            }
                        }

                    }

                }
                else
                {
                    this.CalV3Events(section);
                    this.AddEventToFile(evtPath, EventList);
                }

                int index;
                // Unvalidated apneas are moved to the point after the inspiration of the breath
                // that holds them, and run to the start of the next breath. V3iInsp is in tenths
                // of a second, so *HZ/10 turns it into samples. Example: V3iInsp 12 gives 120
                // samples.
                for (int i = EventList.Count - 1; i > -1; i--)
                {
                    index = 0;
                    TEvent evt = EventList[i];
                    // Only automatically detected apneas are moved. Events with any other
                    // validation value keep their stored position and length.
                    if ((evt.iType == ET_OSA || evt.iType == ET_CSA) && evt.iValidation == (byte)ValEvtEnum.VAL_EVT_AUTO)
                    {
                        index = this.V3BreathList.FindIndex(v => v.V3Start > evt.iStart);

                        // When no breath starts after the event, FindIndex returns -1 and the
                        // event stays where it is.
                        if (index > 0)
                        {
                            
                            evt.iStart = this.V3BreathList[index - 1].V3Start + (int)(this.V3BreathList[index - 1].V3iInsp * HZ / 10f);
                            // The length runs to the start of the next breath and is cast to
                            // ushort.
                            evt.iLen = (ushort)(this.V3BreathList[index].V3Start - evt.iStart);
                            this.EventList[i] = evt;
                        }
                    }
                
                }
                // Statistics, indices, oximeter data and mask state all read the breaths and
                // events already fixed above, so they run last.
                this.GetV3InspExpPress();
                this.GetV3AI();
                this.CalOximeter(section);
                this.SetV3MaskState();
            }
        }
        private void GetInspExpPress()
        {
            TBreath br;
            List<float> inspList = new List<float>();
            List<float> expList = new List<float>();
            List<float> tvList = new List<float>();
            List<float> leakageList = new List<float>();
            List<float> bpmList = new List<float>();
            List<float> mvList = new List<float>();
            List<float> ieList = new List<float>();

            int next;
            for (int i = 0, j; i < BreathList.Count; i++)
            {
                br = BreathList[i];

                // Each breath adds one value to every list, so all these lists have the same
                // length.
                tvList.Add(br.iTV);
                leakageList.Add(br.iLeak);
                // BPM is multiplied by 10 so that the integer percentiles keep one decimal place.
                bpmList.Add(br.iBPM * 10);
                // Minute volume multiplies the unscaled BPM by TV.
                mvList.Add((br.iBPM * br.iTV) );
                // The I:E value is expiration over inspiration times 10. A breath with iExp equal
                // to iInsp divides by zero here.
                double tt = (br.iNextInsp - br.iExp) * 1.0 /
                            (br.iExp - br.iInsp) * 10.0;
                ieList.Add((float)tt);

                // iNextInsp is an index at 10 Hz, so this scales it to the sample rate of the draw
                // list.
                next = br.iNextInsp * HZ / 10;
                // The end is clamped to the draw array, so the last breath of the view never reads
                // past it.
                next = next > DrawPressList.Length ? DrawPressList.Length : next;
                // Example: iInsp 100, iExp 130 and iNextInsp 170 at 10 Hz put 30 samples into
                // inspiration and 40 into expiration.
                for (j = br.iInsp; j < next; j++)
                {
                    if (j < br.iExp)
                    {
                        inspList.Add(DrawPressList[j]);
                    }
                    else
                    {
                        expList.Add(DrawPressList[j]);
                    }
                }
            }
            // When either list is empty, the method returns early, and every statistic keeps the
            // value of the previous call.
            if (inspList.Count == 0 || expList.Count == 0)
            {
                return;
            }
            InspPresAvg = (int)inspList.Average(t => t);
            InspPresMax = (int)inspList.Max(t => t);
            ExpPresAvg = (int)expList.Average(t => t);
            ExpPresMin = (int)expList.Min(t => t);

            // Percentile takes the value at count * p / 100 after sorting, with no interpolation.
            InspPresP90 = Percentile(inspList, 90);
            ExpPresP90 = Percentile(expList, 90);

            LeakageMax = (int)leakageList.Max(t => t);
            TV_Max = (int)tvList.Max(t => t);
            MVV_Max = (int)mvList.Max(t => t);
            BPM_Max = (int)bpmList.Max(t => t);
            IE_Max = (int)ieList.Max(t => t);

            LeakageAvg = (int)leakageList.Average(t => t);
            TV_Avg = (int)tvList.Average(t => t);
            MVV_Avg = (int)mvList.Average(t => t);
            BPM_Avg = (int)bpmList.Average(t => t);
            IE_Avg = (int)ieList.Average(t => t);


            LeakageP50 = Percentile(leakageList, 50);
            TV_P50 = Percentile(tvList, 50);
            MVV_P50 = Percentile(mvList, 50);
            BPM_P50 = Percentile(bpmList, 50);
            IE_P50 = Percentile(ieList, 50);

            LeakageP90 = Percentile(leakageList, 90);
            TV_P90 = Percentile(tvList, 90);
            MVV_P90 = Percentile(mvList, 90);
            BPM_P90 = Percentile(bpmList, 90);
            IE_P90 = Percentile(ieList, 90);

            LeakageP95 = Percentile(leakageList, 95);
            TV_P95 = Percentile(tvList, 95);
            MVV_P95 = Percentile(mvList, 95);
            BPM_P95 = Percentile(bpmList, 95);
            IE_P95 = Percentile(ieList, 95);


        }

        private void GetV3InspExpPress()
        {
            V3Breath br;
            List<float> inspList = new List<float>();
            List<float> expList = new List<float>();
            List<float> tvList = new List<float>();
            List<float> leakageList = new List<float>();
            List<float> bpmList = new List<float>();
            List<float> mvList = new List<float>();
            List<float> ieList = new List<float>();

            int next;
            for (int i = 0, j; i < V3BreathList.Count; i++)
            {
                br = V3BreathList[i];
                tvList.Add(br.V3TV);
                leakageList.Add(br.V3Leakage);
                // BPM is stored as it comes here. Unlike the S1 path, it is not multiplied by 10.
                bpmList.Add(br.V3BPM);
                mvList.Add((br.V3BPM * br.V3TV / 10));
                // Example: V3iInsp 12 and V3iExp 24 give an I:E value of 24 / 12 * 10 = 20.
                double tt = br.V3iExp * 1.0 /
                            br.V3iInsp * 10.0;
                ieList.Add((float)tt);
                // The breath ends after its inspiration and expiration times, given in tenths of a
                // second and turned into samples. Example: start 1000, V3iInsp 12 and V3iExp 24
                // give 1000 + 36 * 10 = 1360.
                next = (int)(br.V3Start + (br.V3iInsp + br.V3iExp) * HZ / 10f);
                next = next > DrawPressList.Length ? DrawPressList.Length : next;
                for (j = br.V3Start; j < next; j++)
                {
                    // Ten extra samples are counted as inspiration, past the end of the stated
                    // inspiration time.
                    if (j < br.V3Start + br.V3iInsp * HZ / 10f + 10)
                    {
                        inspList.Add(DrawPressList[j]);
                    }
                    else
                    {
                        expList.Add(DrawPressList[j]);
                    }
                }
            }
            // As in the S1 version, an empty list leaves the previous statistics in place.
            if (inspList.Count == 0 || expList.Count == 0)
            {
                return;
            }
            InspPresAvg = (int)inspList.Average(t => t);
            InspPresMax = (int)inspList.Max(t => t);
            ExpPresAvg = (int)expList.Average(t => t);
            ExpPresMin = (int)expList.Min(t => t);

            InspPresP90 = Percentile(inspList, 90);
            ExpPresP90 = Percentile(expList, 90);

            LeakageMax = (int)leakageList.Max(t => t);
            TV_Max = (int)tvList.Max(t => t);
            MVV_Max = (int)mvList.Max(t => t);
            BPM_Max = (int)bpmList.Max(t => t);
            IE_Max = (int)ieList.Max(t => t);

            LeakageAvg = (int)leakageList.Average(t => t);
            TV_Avg = (int)tvList.Average(t => t);
            MVV_Avg = (int)mvList.Average(t => t);
            BPM_Avg = (int)bpmList.Average(t => t);
            IE_Avg = (int)ieList.Average(t => t);

            LeakageP50 = Percentile(leakageList, 50);
            TV_P50 = Percentile(tvList, 50);
            MVV_P50 = Percentile(mvList, 50);
            BPM_P50 = Percentile(bpmList, 50);
            IE_P50 = Percentile(ieList, 50);

            LeakageP90 = Percentile(leakageList, 90);
            TV_P90 = Percentile(tvList, 90);
            MVV_P90 = Percentile(mvList, 90);
            BPM_P90 = Percentile(bpmList, 90);
            IE_P90 = Percentile(ieList, 90);

            LeakageP95 = Percentile(leakageList, 95);
            TV_P95 = Percentile(tvList, 95);
            MVV_P95 = Percentile(mvList, 95);
            BPM_P95 = Percentile(bpmList, 95);
            IE_P95 = Percentile(ieList, 95);
        }

        /// <summary>
        /// This returns the longest channel length rounded up to whole 30-second pages. Example: at
        /// 10 Hz, 905 samples become 1200.
        /// </summary>
        public int getMax(int section)
        {
            int n = 0;
            int nPress = 0;
            int nPc = 0;
            int drawFLCount = 0, drawFLLineCount = 0, drawFLBaseCount = 0;
            if (section == 0)
            {
                // Blank blocks are included in the sums, but their lists are empty, so they add
                // nothing.
                nPress = BlockList.Sum(T => T.PressList.Count);
                drawFLBaseCount = BlockList.Sum(T => T.FlowBaseList.Count);
                drawFLCount = BlockList.Sum(T => T.FlowList.Count);
                // Only V3 blocks have a PCList. S1 blocks leave it null, so it is summed only at
                // 100 Hz.
                if (HZ == 100)
                {
                    nPc = BlockList.Sum(T => T.PCList.Count);
                }

            }
            else
            {
                // Setting ShowBlockInfo here is a side effect that AnalysisData(int) and
                // CalV3Breath rely on.
                ShowBlockInfo = this.BlockList.Find(T => T.ID == section);
                nPress = ShowBlockInfo.PressList.Count;
                drawFLBaseCount = ShowBlockInfo.FlowBaseList.Count;
                drawFLCount = ShowBlockInfo.FlowList.Count;
                if (HZ == 100)
                {
                    nPc = ShowBlockInfo.PCList.Count;
                }
            }

            if (n < nPress) n = nPress;
            if (n < nPc) n = nPc;
            if (n < drawFLLineCount) n = drawFLLineCount;
            if (n < drawFLBaseCount) n = drawFLBaseCount;
            if (n < drawFLCount) n = drawFLCount;

            // At 100 Hz a page is 3000 samples. Example: 4500 samples give a mod of 1500 and
            // become 6000.
            int mod = n % (30 * HZ);
            if (mod != 0)
            {
                n = n + (30 * HZ - mod);
            }

            return n;
        }


        #region Spo2分析
        public void CalOximeter(int section)
        {
            // Both results are rebuilt on every call, so a view with no oximeter items ends with
            // an empty pulse line.
            OximeterList = new List<Oximeter>();
            DrawPulseLineList = new List<float>();
            TBlockInfo blockItem;
            Oximeter oxItem;
            // In section mode, blankNum first holds the sample count of earlier blocks. Later it
            // is reused as the SpO2 sum.
            int blankNum = 0, breathItemCount;
            if (section == 0)
            {
                for (int i = 0; i < BlockList.Count; i++)
                {
                    blockItem = BlockList[i];
                    for (int j = 0; j < blockItem.OximeterList.Count; j++)
                    {
                        // The first item sets the capacity to the pressure length. This reserves
                        // space only and adds no samples.
                        if (DrawPulseLineList.Count == 0)
                        {
                            DrawPulseLineList = new List<float>(DrawPressList.Length);
                        }
                        oxItem = blockItem.OximeterList[j];

                        // A pulse segment that starts more than 100 samples past the current end
                        // is padded with zeros up to its start. Smaller gaps are not padded, so
                        // the curve can drift by up to 100 samples.
                        if (DrawPulseLineList.Count < (oxItem.Start - 100))
                        {
                            // Example: with 0 samples so far and an item starting at 500, 500
                            // zeros are added before its pulse line.
                            float[] bv = new float[oxItem.Start - DrawPulseLineList.Count];
                            DrawPulseLineList.AddRange(bv);
                        }
                        DrawPulseLineList.AddRange(oxItem.PulseLineList);
                        OximeterList.Add(oxItem);
                    }
                }
            }
            else
            {
                blockItem = this.ShowBlockInfo;
                for (int i = 0; i < BlockList.Count; i++)
                {
                    if (BlockList[i].ID == section)
                    {
                        break;
                    }
                    // The offset adds up the samples of every block before the chosen one, so
                    // starts become relative to the section.
                    blankNum += BlockList[i].PressList.Count;
                }
                for (int j = 0; j < blockItem.OximeterList.Count; j++)
                {
                    if (DrawPulseLineList.Count == 0)
                    {
                        DrawPulseLineList = new List<float>(DrawPressList.Length);
                    }
                    oxItem = blockItem.OximeterList[j];
                    // The shifted start is used both for padding and in the item added to
                    // OximeterList.
                    oxItem.Start = blockItem.OximeterList[j].Start - blankNum;

                    if (DrawPulseLineList.Count < (oxItem.Start-100))
                    {
                        float[] bv = new float[oxItem.Start - DrawPulseLineList.Count];
                        DrawPulseLineList.AddRange(bv);
                    }
                    DrawPulseLineList.AddRange(oxItem.PulseLineList);
                    OximeterList.Add(oxItem);
                }
            }
            // The pulse curve is padded to the length of the pressure list, but only when some
            // pulse data exists.
            if (DrawPulseLineList.Count<DrawPressList.Length && DrawPulseLineList.Count != 0)
            {
                float[] bv = new float[DrawPressList.Length-DrawPulseLineList.Count];
                DrawPulseLineList.AddRange(bv);
            }

            if (this.OximeterList.Count != 0)
            {
                // The minimum search starts from the maximum, and only positive readings can lower
                // it.
                PulseMax = this.OximeterList.Max(t => t.Pulse);
                Spo2Max = this.OximeterList.Max(t => t.SpO2);
                PulseMin = PulseMax;
                Spo2Min = Spo2Max;
                blankNum = 0;
                breathItemCount = 0;
                int pulseAvgCalCount = 0;
                int spo2AvgCalCount = 0;
                for (int i = 0; i < OximeterList.Count; i++)
                {
                    // blankNum and breathItemCount are reused here as sums of SpO2 and pulse. Zero
                    // readings are added to the sums but not to the counts.
                    blankNum += OximeterList[i].SpO2;
                    breathItemCount += OximeterList[i].Pulse;
                    if (OximeterList[i].SpO2 > 0)
                    {
                        if (OximeterList[i].SpO2 < Spo2Min)
                        {
                            Spo2Min = OximeterList[i].SpO2;
                        }
                        spo2AvgCalCount++;
                    }
                    if (OximeterList[i].Pulse > 0)
                    {
                        if (OximeterList[i].Pulse < PulseMin)
                        {
                            PulseMin = OximeterList[i].Pulse;
                        }
                        pulseAvgCalCount++;
                    }
                }
                // Averages are set only when both counts are positive, and the integer division
                // truncates. Example: an SpO2 sum of 291 over 3 readings gives 97.
                if (pulseAvgCalCount > 0 && spo2AvgCalCount > 0)
                {
                    PulseAvg = breathItemCount / pulseAvgCalCount;
                    Spo2Avg = blankNum / spo2AvgCalCount;
                }
            }
        }
        #endregion Spo2分析

        /// <summary>
        /// Returns the longest of the pressure and flow draw arrays, and also of the PC array for
        /// V3.
        /// </summary>
        private int getMaxCount()
        {
            int n = DrawPressList.Length;
            if (n < DrawFlowList.Length) n = DrawFlowList.Length;
            if (HZ == 100)
            {
                if (n < DrawPCList.Length) n = DrawPCList.Length;
            }
            return n;
        }


        private void SetMaskState()
        {
            maskFitNum = 300;
            double all = BreathList.Count;
            // A breath counts as poorly fitted when its leakage is above 300.
            double ex = BreathList.Where(T => T.iLeak > maskFitNum).ToList().Count;
            if (BreathList.Count > 0)
            {
                LeakageAvg = (int)BreathList.Average(t => t.iLeak);
            }
            // With no breaths this is 0/0, which gives NaN. NaN fails both comparisons, so the
            // result is the worst state.
            double p = ex / all * 100;
            // Example: 100 breaths with 25 above the threshold give p = 25, so the second state is
            // chosen.
            if (p < 20)
            {
                MaskFitState = "maskFitState1";
            }
            else if (p < 40)
            {
                MaskFitState = "maskFitState2";
            }
            else
            {
                MaskFitState = "maskFitState3";
            }
        }

        /// <summary>
        /// Works like SetMaskState, but reads V3 breaths and their V3Leakage values.
        /// </summary>
        private void SetV3MaskState()
        {
            maskFitNum = 300;
            double all = V3BreathList.Count;
            double ex = V3BreathList.Where(T => T.V3Leakage > maskFitNum).ToList().Count;
            if (V3BreathList.Count > 0)
            {
                LeakageAvg = (int)V3BreathList.Average(t => t.V3Leakage);
            }
            // With no V3 breaths this is 0/0, which gives NaN, so the last state is chosen.
            double p = ex / all * 100;
            if (p < 20)
            {
                MaskFitState = "maskFitState1";
            }
            else if (p < 40)
            {
                MaskFitState = "maskFitState2";
            }
            else
            {
                MaskFitState = "maskFitState3";
            }
        }

        /// <summary>
        /// Pressure is clamped to 40-300 for the histogram. The average uses the raw values. The
        /// minimum ignores the first 15 s. PressBar holds the cumulative share in thousandths, so
        /// P50/P90/P95 are the first bins that reach 500/900/950.
        /// </summary>
        private void CalPress(float[] prList)
        {
            PressBar = new int[301];
            PressCount = new int[301];
            PressAvg = 0;
            // PressMin starts at the top of the range, and any lower value after the first 15 s
            // replaces it.
            PressMin = 300;
            PressMax = 0;
            int count = prList.Count();
            int pr;
            for (int i = 0; i < count; i++)
            {
                // Truncating to int picks the bin. Example: 112.7 falls into bin 112.
                pr = (int)prList[i];
                if (pr < 40)
                    pr = 40;
                if (pr > 300)
                    pr = 300;
                PressAvg += (int)prList[i];
                // Example: at 10 Hz the minimum is only taken from sample 151 onward.
                if (pr < this.PressMin && i > 15 * HZ)
                    PressMin = pr;
                if (pr > this.PressMax)
                    PressMax = pr;
                PressCount[pr]++;
            }
            // An empty list gives count 0, and this divides 0 by 0.
            PressAvg = (int)Math.Round(PressAvg * 1.0 / count);
            int countAdd = 0;
            PressP50 = 0;
            PressP90 = 0;
            PressP95 = 0;
            for (int i = 0; i <= 300; i++)
            {
                countAdd += PressCount[i];
                // After this loop, PressCount holds each bin's share in thousandths instead of a
                // raw count.
                PressCount[i] = (int)Math.Round(1000 * PressCount[i] * 1.0 / count);
                PressBar[i] = (int)Math.Round(1000 * countAdd * 1.0 / count); //每个压高于这个压力的比例
                // Example: when 40% of samples lie at or below 120 and 55% at or below 121, P50 is
                // 121. Bins below 40 stay empty because of the clamp, so a found percentile is
                // never 0.
                if (PressBar[i] >= 500 && PressP50 == 0)
                {
                    PressP50 = i;
                }

                if (PressBar[i] >= 900 && PressP90 == 0)
                {
                    PressP90 = i;
                }

                if (PressBar[i] >= 950 && PressP95 == 0)
                {
                    PressP95 = i;
                }
            }


        }



        /// <summary>
        /// 查找呼吸的吸气和呼气位置
        /// </summary>
        /// <param name="fwList"></param>
        private void CalIsnpExp(float[] fwList, float[] flow_f, float[] flowBase_f)
        {
            BreathList = new List<TBreath>();
            float fmV1, fdlLevel, ffm1, ipVolume;
            bool insp, exp;
            int passIpCount = 0, passEpCount = 0;
            float ipAllFlow = 0;
            int breathCount = 0;
            // Maps each real block ID to the cumulative end of its flow samples, so each breath
            // can be tagged with its block.
            Dictionary<int, int> blockFLine = GetFlowBlock();
            insp = false;
            // Detection starts in the expiration state, so the first event it can find is an
            // inspiration.
            exp = true;
            // The marker array is sized from the raw flow, so it matches the draw length.
            InspExpList = new float[fwList.Length];
            int lossCount = 0;
            // The scan starts at 10 so that i-1 stays in range.
            for (int i = 10; i < flow_f.Length - 2; i++)
            {
                fmV1 = flow_f[i - 1];//修改后的流量值
                ffm1 = flow_f[i + 1];
                // The threshold is the filtered baseline plus 3. The tests compare the flow at i -
                // 1 and i + 1 with this threshold.
                fdlLevel = flowBase_f[i - 1] + 3;//修改后的基线值
                ipVolume = flowBase_f[i + 1] + 3;
                InspExpList[i] = 0;
                if (flow_f[i] == 0)
                {
                    lossCount = lossCount + 1;
                }
                // An inspiration starts where flow crosses the threshold upward. Example:
                // threshold 53, flow 52.8 at i - 1 and 53.5 at i + 1.
                if (fdlLevel - fmV1 > 0.1 && ffm1 - ipVolume >= 0 && exp)
                {
                    InspExpList[i] = 1;
                    insp = true;
                    exp = false;
                    breathCount = breathCount + 1;

                    // blockId comes from the first block whose cumulative end is past i. No match
                    // throws an exception.
                    BreathList.Add(new TBreath { iInsp = i, iLeak = fmV1, blockId = blockFLine.First(T => T.Value > i).Key });

                    if (breathCount  > 1 )
                    {
                        // The previous breath only gets its next inspiration, rate and minute
                        // volume now, once the next breath has started.
                        TBreath br = BreathList[breathCount - 2];
                        // Zero-flow samples counted since the last inspiration are subtracted, so
                        // gaps do not make the breath look longer.
                        br.iNextInsp = i - lossCount;
                        BreathList[breathCount - 2] = br;
                        // The rate is 600 / samples per breath at 10 Hz. Example: 40 samples give
                        // 15 breaths per minute.
                        br.iBPM =(float)(600.0 / ((BreathList[breathCount - 2].iNextInsp) - (BreathList[breathCount - 2].iInsp)));
                        BreathList[breathCount - 2] = br;
                        // Minute volume uses the TV that the previous breath got at its own
                        // expiration.
                        br.iMV = BreathList[breathCount - 2].iBPM * BreathList[breathCount - 2].iTV ;
                        BreathList[breathCount - 2] = br;
                        lossCount = 0;
                    }
                }
                if (insp)
                {
                    // passIpCount adds up the rounded distance between flow and threshold from the
                    // inspiration start to the expiration. ipAllFlow sums raw flow, and
                    // passEpCount counts the same samples.
                    passIpCount = passIpCount + (int)Math.Abs(Math.Round(fmV1 - fdlLevel));
                    ipAllFlow = ipAllFlow + fwList[i];
                    passEpCount = passEpCount + 1;
                }
                else
                {
                    passIpCount = 0; ipAllFlow = 0; passEpCount = 0;
                }
                // An expiration starts where flow crosses the threshold downward while inside an
                // inspiration.
                if (fmV1 - fdlLevel > 0.1 && ipVolume - ffm1 > 0 && insp)
                {
                    InspExpList[i] = 2;
                    insp = false;
                    exp = true;
                    if (breathCount > BreathList.Count) continue;
                    TBreath br = BreathList[breathCount - 1];
                    br.iExp = i;
                    if (DataVer == 1)
                    {
                        // Example: a passIpCount of 1000 gives a TV of 200 for DataVer 1, or 500
                        // for DataVer 0.
                        br.iTV = (int)Math.Round(passIpCount * 1.0 / 5.0);
                    }
                    else
                    {
                        br.iTV = (int)Math.Round(passIpCount * 1.0 / 2.0);
                    }
                    // The average raw inspiratory flow is what the spurious-breath pass below
                    // compares.
                    br.iIpAvgFlow = ipAllFlow / passEpCount;
                    BreathList[breathCount - 1] = br;
                }
            }
            List<int> removeIndex = new List<int>();
            float avgFlow = 0;
            float ratio = 0;
            // A breath is marked as spurious when the average inspiratory flow of the last five
            // breaths is more than 1.4 times that of the breath eight ahead. The breaths that
            // follow are collected until the ratio recovers or 300 samples (30 s) pass.
            for (int i = 5; i < BreathList.Count -10; i++)
            {
                avgFlow = avgFlow + BreathList[i - 4].iIpAvgFlow;
                avgFlow = avgFlow + BreathList[i - 3].iIpAvgFlow;
                avgFlow = avgFlow + BreathList[i - 2].iIpAvgFlow;
                avgFlow = avgFlow + BreathList[i - 1].iIpAvgFlow;
                avgFlow = avgFlow + BreathList[i - 0].iIpAvgFlow;

                avgFlow = avgFlow / 5;
                // Example: a five-breath average of 50 against 30 at i + 8 gives a ratio of 1.67,
                // which is above 1.4.
                ratio = avgFlow / BreathList[i + 8].iIpAvgFlow;
                if (ratio > 1.4)
                {
                    for (int j = i + 8; j < BreathList.Count - 10; j++)
                    {
                        if (avgFlow / BreathList[j].iIpAvgFlow < 1.4)
                        {
                            // The outer loop then moves on from j + 1, past the breaths just
                            // collected.
                            i = j;
                            break;
                        }
                        if (BreathList[j].iInsp - BreathList[i + 8].iInsp > 300)
                        {
                            // Setting i to j - 8 makes the next window compare against breath j +
                            // 1 after the loop increment.
                            i = j - 8;
                            break;
                        }
                        removeIndex.Add(j);
                    }
                }

                avgFlow = 0;
            }
            // Removal runs from the end so that earlier indices stay valid. Each removed breath's
            // neighbour is joined to the breath after it.
            for (int i = removeIndex.Count - 1; i >= 0; i--)
            {
                // Breaths too near the end are skipped, because they have no following breath to
                // join to.
                if (removeIndex[i] + 1 >= (BreathList.Count - 1))
                {
                    continue;
                }
                TBreath br = BreathList[(removeIndex[i] - 1)];
                // The breath before the removed one takes the next breath's inspiration as its
                // end.
                br.iNextInsp = (BreathList[removeIndex[i] + 1].iInsp);
                BreathList[(removeIndex[i] - 1)] = br;
                BreathList.Remove(BreathList[removeIndex[i]]);
            }
            // The last breath is dropped because it has no next inspiration.
            if (BreathList.Count > 1)
                BreathList.Remove(BreathList[BreathList.Count - 1]);
        }

        /// <summary>
        /// Runs the same threshold detection on the Flow_f and FlowBase_f fields, but without the
        /// average-flow tracking and the spurious-breath removal.
        /// </summary>
        private void CalIsnpExp()
        {
            BreathList = new List<TBreath>();
            float fmV1, fdlLevel, ffm1, ipVolume;
            bool insp, exp;
            int passIpCount = 0;
            // ToArray copies the fields, so the detection works on snapshots.
            float[] fwList = this.Flow_f.ToArray();
            float[] flowBaseList = this.FlowBase_f.ToArray();
            Dictionary<int, int> blockFLine = GetFlowBlock();
            insp = false;
            exp = true;
            InspExpList = new float[fwList.Length];
            int breathCount = 0;
            int lossCount = 0;
            for (int i = 10; i < fwList.Length - 2; i++)
            {
                fmV1 = fwList[i - 1];//修改后的流量值
                ffm1 = fwList[i + 1];
                fdlLevel = flowBaseList[i - 1] + 3;//修改后的基线值
                ipVolume = flowBaseList[i + 1] + 3;
                InspExpList[i] = 0;
                if (fwList[i] == 0)
                {
                    lossCount = lossCount + 1;
                }
                if (fdlLevel - fmV1 > 0.1 && ffm1 - ipVolume >= 0 && exp)
                {
                    InspExpList[i] = 1;
                    insp = true;
                    exp = false;
                    breathCount = breathCount + 1;
                    BreathList.Add(new TBreath { iInsp = i, iLeak = fmV1, blockId = blockFLine.First(T => T.Value > i).Key });
                    if (breathCount > 1)
                    {
                        TBreath br = BreathList[breathCount - 2];
                        br.iNextInsp = (i - lossCount);
                        BreathList[breathCount - 2] = br;
                        br.iBPM = (float)(600.0 / ((BreathList[breathCount - 2].iNextInsp - BreathList[breathCount - 2].iInsp)));
                        BreathList[breathCount - 2] = br;
                        br.iMV = BreathList[breathCount - 2].iBPM * BreathList[breathCount - 2].iTV;
                        BreathList[breathCount - 2] = br;
                        lossCount = 0;
                    }
                }
                if (insp)
                {
                    passIpCount = passIpCount + (int)Math.Abs(Math.Round(fmV1 - fdlLevel));
                }
                else
                {
                    passIpCount = 0;
                }
                if (fmV1 - fdlLevel > 0.1 && ipVolume - ffm1 > 0 && insp)
                {
                    InspExpList[i] = 2;
                    insp = false;
                    exp = true;
                    if (breathCount > BreathList.Count) continue;
                    TBreath br = BreathList[breathCount - 1];
                    br.iExp = i;
                    if (DataVer == 1)
                    {
                        br.iTV = (int)Math.Round(passIpCount * 1.0 / 5.0);
                    }
                    else
                    {
                        br.iTV = (int)Math.Round(passIpCount * 1.0 / 2.0);
                    }
                    BreathList[breathCount - 1] = br;
                }
            }
            // The last breath is dropped whenever any breath exists, because it has no next
            // inspiration.
            if (BreathList.Count > 0)
                BreathList.Remove(BreathList[BreathList.Count - 1]);
        }

        /// <summary>
        /// 键：block编号，值为其结束点位置。
        /// </summary>
        /// <returns></returns>
        private Dictionary<int, int> GetFlowBlock()
        {
            Dictionary<int, int> endlineForBlock = new Dictionary<int, int>();
            // Blank blocks are left out, so they take no range in the map.
            List<TBlockInfo> dirtyBlockList =
                this.BlockList.Where(
                    T =>
                        !(T.ID == this.BlankID)).ToList();
            int flLineCount = 0;
            foreach (var tInfo in dirtyBlockList)
            {
                flLineCount += tInfo.FlowList.Count;
                // Example: blocks 1 and 3 with 1000 and 500 flow samples give {1: 1000, 3: 1500},
                // so sample 1200 belongs to block 3.
                endlineForBlock.Add(tInfo.ID, flLineCount);
            }
            return endlineForBlock;
        }

        private void CalEvents(List<TBreath> brList)
        {
            int i;
            EventList = new List<TEvent>();
            // The loop bounds keep i - 1 through i + 2 in range for the tidal-volume test.
            for (i = 2; i < brList.Count - 3; i++)
            {
                // An S1 apnea is a pause after expiration of 95-495 samples (about 9.5-49.5 s at
                // 10 Hz) while leak is under 700. A pause under 150 with a tidal-volume dip is
                // treated as central.
                if ((brList[i].iNextInsp - brList[i].iExp > 95) &&
                    (brList[i].iNextInsp - brList[i].iExp < 495) && (brList[i].iLeak < 700))
                {
                    TEvent evt;
                    evt = new TEvent();
                    //CSA和OSA的判断条件，通过前后的潮气量来判断
                    if (brList[i - 1].iTV > brList[i].iTV & brList[i + 1].iTV < brList[i + 2].iTV &
                        (brList[i].iNextInsp - brList[i].iExp < 150))
                    {
                        evt.iType = ET_CSA;
                    }
                    else
                    {
                        evt.iType = ET_OSA;
                    }
                    // The event starts after a wait as long as the breath's inspiration.
                    evt.iStart = brList[i].iExp + (brList[i].iExp - brList[i].iInsp);
                    // Example: iInsp 100 and iExp 130 give a start of 160. When the next breath
                    // begins at 300, the length is 140.
                    evt.iLen = (ushort)(brList[i + 1].iInsp - evt.iStart);
                    evt.BlockID = (byte)brList[i].blockId;
                    EventList.Add(evt);
                }
            }
        }

        public void GetAI(int section = 0)
        {
            // mAI is only assigned inside the duration test below, so it keeps its old value when
            // that test fails.
            this.mOSACount = 0;
            this.mCSACount = 0;
            this.mSnoreCount = 0;
            this.mFlatCount = 0;

            this.mOSAIndex = 0;
            this.mCSAIndex = 0;
            this.mSnoreIndex = 0;
            this.mFlatIndex = 0;

            this.mMaxSecOSA = 0;
            this.mAVGSecOSA = 0;
            this.mSumMinOSA = 0;
            this.mODICount = 0;
            this.mODIIndex = 0;
            for (int i = 0; i < EventList.Count; i++)
            {
                switch (EventList[i].iType)
                {
                    case ET_OSA:
                        this.mOSACount++;
                        // OSA and CSA lengths both add to mSumMinOSA and both compete for
                        // mMaxSecOSA, all counted in samples.
                        this.mSumMinOSA += EventList[i].iLen;
                        if (mMaxSecOSA < EventList[i].iLen)
                        {
                            mMaxSecOSA = EventList[i].iLen;
                        }
                        break;
                    case ET_CSA:
                        mCSACount++;
                        this.mSumMinOSA += EventList[i].iLen;
                        if (mMaxSecOSA < EventList[i].iLen)
                        {
                            mMaxSecOSA = EventList[i].iLen;
                        }
                        break;
                    default:
                        break;
                    case ET_FLAT:
                        mFlatCount++;
                        break;
                    case ET_SNORE:
                        mSnoreCount++;
                        break;
                    case ET_ODI:
                        mODICount++;
                        break;
                    // Hypopneas are not counted for S1 files.
                    case ET_HI:
                        break;
                }
            }
            if (this.mDuration > 0)
            {
                List<TBlockInfo> blockList = this.BlockList.Where(T => !(T.ID == this.BlankID) && (section == 0 || T.ID == section)).ToList();
                if (blockList != null && blockList.Count > 0)
                {
                    // allBreath is a sample count, not a breath count. Example: 72000 samples and
                    // 10 apneas give 10 * 36000 / 72000 = 5.0 per hour.
                    int allBreath = blockList.Sum(T => T.FlowBaseList.Count);

                    // 36000 samples at 10 Hz make one hour, so these are events per hour. Blank
                    // blocks are left out of the time base.
                    this.mAI = Math.Round((this.mOSACount + this.mCSACount) * 36000.0 / allBreath, 1);

                    // Only mAI is rounded. These indices keep their full precision.
                    mOSAIndex = this.mOSACount * 36000.0 / allBreath;
                    mCSAIndex = this.mCSACount * 36000.0 / allBreath;
                    mFlatIndex = this.mFlatCount * 36000.0 / allBreath;
                    mSnoreIndex = this.mSnoreCount * 36000.0 / allBreath;
                }
            }
            if (this.mOSACount + this.mCSACount > 0)
            {
                // The average event length is given in samples, rounded to a whole number.
                this.mAVGSecOSA = (int)Math.Round(this.mSumMinOSA * 1.0 / (this.mOSACount + this.mCSACount));
            }
            else
            {
                mAVGSecOSA = 0;
            }
        }

        /// <summary>
        /// This is a two-pass exponential smoother, run forward and then backward, so the result
        /// has no phase shift. FEnd is the percentage weight of the new sample.
        /// </summary>
        private void LowPass_Float(ref float[] chdata, float FEnd)
        {
            // Null or empty input returns at once, which is how blank blocks pass through
            // unchanged.
            if ((chdata == null) || (chdata.Length == 0))
                return;
            int lenden = chdata.Length;
            float prev = chdata[0];
            for (int i = 0; i < lenden; i++)
            {
                // Example with FEnd 50: a previous 10 and a sample of 20 give 15.
                chdata[i] = (prev * (100 - FEnd) + chdata[i] * FEnd) / 100;
                prev = chdata[i];
            }
            // The backward pass starts from the forward result's last value, so both ends are
            // smoothed.
            prev = chdata[lenden - 1];
            for (int i = lenden - 1; i >= 0; i--)
            {
                chdata[i] = (prev * (100 - FEnd) + chdata[i] * FEnd) / 100;
                prev = chdata[i];
            }
        }

        private void LowPass_Float(ref int[] chdata, int FEnd)
        {
            if ((chdata == null) || (chdata.Length == 0))
                return;
            int lenden = chdata.Length;
            int prev = chdata[0];
            for (int i = 0; i < lenden; i++)
            {
                // The division here is integer division and runs before the multiplication by 1.0,
                // so the result is truncated. Example with FEnd 50: a previous 10 and a sample of
                // 15 give 1250 / 100 = 12, not 12.5.
                chdata[i] = (int)Math.Round((prev * (100 - FEnd) + chdata[i] * FEnd) / 100 * 1.0);
                prev = chdata[i];
            }
            prev = chdata[lenden - 1];
            for (int i = lenden - 1; i >= 0; i--)
            {
                chdata[i] = (int)Math.Round((prev * (100 - FEnd) + chdata[i] * FEnd) / 100 * 1.0);
                prev = chdata[i];
            }
        }

        private void LowPass_Float(ref List<float> chdata, float FEnd)
        {
            if ((chdata == null) || (chdata.Count == 0))
                return;
            int lenden = chdata.Count;
            float prev = chdata[0];
            for (int i = 0; i < lenden; i++)
            {
                // Each step rounds to a whole number, so fine detail below 1 unit is lost.
                chdata[i] = (float)Math.Round((prev * (100 - FEnd) + chdata[i] * FEnd) / 100 * 1.0);
                prev = chdata[i];
            }
            prev = chdata[lenden - 1];
            for (int i = lenden - 1; i >= 0; i--)
            {
                chdata[i] = (float)Math.Round((prev * (100 - FEnd) + chdata[i] * FEnd) / 100 * 1.0);
                prev = chdata[i];
            }
        }

        private void LowPass_Float(ref List<int> chdata, int FEnd)
        {
            if ((chdata == null) || (chdata.Count == 0))
                return;
            int lenden = chdata.Count;
            int prev = chdata[0];
            for (int i = 0; i < lenden; i++)
            {
                // Like the int array overload, integer division truncates before Math.Round.
                chdata[i] = (int)Math.Round((prev * (100 - FEnd) + chdata[i] * FEnd) / 100 * 1.0);
                prev = chdata[i];
            }
            prev = chdata[lenden - 1];
            for (int i = lenden - 1; i >= 0; i--)
            {
                chdata[i] = (int)Math.Round((prev * (100 - FEnd) + chdata[i] * FEnd) / 100 * 1.0);
                prev = chdata[i];
            }
        }

        /// <summary>
        /// Pads the list with zeros or trims it to the given length. Example: 5 items and a length
        /// of 3 remove the last 2.
        /// </summary>
        private void SetArrayLength(int length, ref List<float> array)
        {
            if (length > array.Count)
            {
                array.AddRange(new float[length - array.Count]);
            }
            else if (length < array.Count)
            {
                array.RemoveRange(length, array.Count - length);
            }
        }

        private void DecodePA(byte[] data, out int d1, out int d2)
        {
            // Packs a 12-bit first value from the low 3 bits of byte 0, all 7 data bits of byte 1
            // and bits 5-6 of byte 2, and a 12-bit second value from the low 5 bits of byte 2 and
            // byte 3. Example: bytes 0x81,0x10,0x25,0x03 give d1 = 512+64+1 = 577 and d2 =
            // (5<<7)+3 = 643.
            d1 = ((data[0] & 7) << 9) + ((data[1] << 2)) + ((data[2] & (96)) >> 5);
            d2 = ((data[2] & (31)) << 7) + data[3];
        }


        private void DecodeEvent(byte[] data, out int ty, out int d1, out int d2, out int d3)
        {
            // Event and switch records share this layout: the sub-type in the low three bits of
            // byte 0, and bytes 1 to 3 taken whole.
            ty = (data[0] & 7);
            d1 = data[1];
            d2 = data[2];
            d3 = data[3];
        }



        /// <summary>
        /// CP records use the same bit layout as pressure-flow records. Here d1 goes into PCList
        /// and d2 into iModelList.
        /// </summary>
        private void DecodeCP(byte[] data, out int d1, out int d2)
        {

            d1 = ((data[0] & 7) << 9) + ((data[1] << 2)) + ((data[2] & (96)) >> 5);
            d2 = ((data[2] & (31)) << 7) + data[3];
        }

        private void DecodeSTATE(byte[] data, out int ty, out int d1)
        {
            // State and SpO2 records share this layout: an 8-bit sub-type and a 16-bit value
            // spread over bytes 1-3.
            ty = ((data[0] & 7) << 5) + ((data[1] & (124)) >> 2);
            // Example: bytes 0xA9, 0x0D, 0x02, 0x05 give ty = 32 + 3 = 35 and d1 = 16384 + 256 + 5
            // = 16645.
            d1 = ((data[1] & 3) << 14) + (data[2] << 7) + data[3];
        }
        private void DecodeSPO(byte[] data, out int ty, out int d1)
        {
            ty = ((data[0] & 7) << 5) + ((data[1] & (124)) >> 2);
            d1 = ((data[1] & 3) << 14) + (data[2] << 7) + data[3];
        }

        private void DecodeParam(byte[] data, out int ty, out int d1)
        {
            // Parameter records carry the ID in byte 1 and a 14-bit value made of 7 bits from byte
            // 2 and 7 from byte 3.
            ty = data[1];
            // Example: bytes 2 and 3 of 3 and 10 give 3 * 128 + 10 = 394.
            d1 = ((data[2]) << 7) + data[3];
        }

        private void DecodeSwitch(byte[] data, out int ty, out int d1, out int d2, out int d3)
        {
            // The caller adds 2000 to d1 of a date sub-type.
            ty = (data[0] & 7);
            d1 = data[1];
            d2 = data[2];
            d3 = data[3];
        }

        private int DecodeType(byte[] data)
        {
            // The record type is held in bits 3-6 of the first byte, so it ranges from 0 to 15.
            // Bit 7 is the sync marker that AnalysisV3Data checks for.
            int ty = (data[0] & (120)) >> 3;
            // Example: a first byte of 0x9A gives 0x18 >> 3 = 3, which is an event record.
            return ty;
        }

        /// <summary>
        /// Releases the stream and the event file and drops the data lists. A parse method must run
        /// again before AnalysisData(int) or any statistics method is called.
        /// </summary>
        public void Dispose()
        {
            if (sfStream != null)
            {
                sfStream.Dispose();
            }
            if (evsFile != null)
            {
                evsFile.Dispose();
            }
            DrawPressList = null;
            DrawFlowList = null;

            DrawPCList = null;
            DrawPulseLineList = null;

            BlockList = null;
            OximeterList = null;

            DrawLineColorList = null;
            BreathList = null;
            EventList = null;
            DrawFlowBaseList = null;
            // ShowBlockInfo is reset to a fresh default rather than nulled.
            ShowBlockInfo = new TBlockInfo();
            V3BreathList = null;

            Flow_f = null;
            FlowBase_f = null;
            InspExpList = null;
            PressBar = null;
            PressCount = null;
        }
    }
}
