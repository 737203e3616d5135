/*
 * Reads a binary recording of pressure, flow and related packets into a list of timed blocks, then
 * builds the arrays, breath lists, events and summary statistics that are drawn and reported. Two
 * readers exist. AnalysisData(string) decodes 4-byte packets at fixed offsets at 10 samples per
 * second and smooths each block. AnalysisV3Data finds packet boundaries itself at 100 samples per
 * second and also collects breath, event, model and oximeter records. Both fill BlockList, give a
 * time span to the blank blocks between power-on sessions, and call AnalysisData(0), which lays
 * the blocks (or the one block whose ID is the section) into page-padded drawing arrays, takes
 * events from an EVT file beside the source or detects and writes them, and fills the public
 * statistic fields. HZ, set by the reader, picks the 10 Hz or V3 branch in every later step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRATEREX.Analysis
{
    public class AnalysisFile : IDisposable
    {
        /// <summary>
        /// Oximeter waveform points placed on the drawing sample axis by CalOximeter, with zeros
        /// between records; GetV3AI also times the ODI rate by its count.
        /// </summary>
        public List<float> DrawPulseLineList = new List<float>();
        /// <summary>
        /// V3 breath records for the current section, rebuilt by CalV3Breath; HI detection, the V3
        /// pressure statistics and the V3 mask state read it.
        /// </summary>
        public List<V3Breath> V3BreathList = new List<V3Breath>();
        /// <summary>
        /// PressBar[p] holds the cumulative share, in tenths of a percent, of samples at or below
        /// pressure p, and PressCount[p] holds the share at exactly p. CalPress reallocates both,
        /// and indexes 0..300 match its clamp range.
        /// </summary>
        public int[] PressBar = new int[301];
        public int[] PressCount = new int[301];

        #region DecodeSection
        /// <summary>
        /// Packet type codes, as returned by DecodeType from bits 6..3 of a packet's first byte.
        /// </summary>
        private const int FF_ID_SWITCH = 0;
        private const int FF_ID_PARAM = 1;
        private const int FF_ID_P_A = 2;
        private const int FF_ID_EVENT = 3;
        private const int FF_ID_CP = 4;
        private const int FF_ID_STATE = 5;
        private const int FF_ID_SPO = 6;

        /// <summary>
        /// Sub-codes of a switch packet, taken from the low three bits of its first byte; the other
        /// three bytes carry a date or a time.
        /// </summary>
        private const int FF_ID_SWITCH_ONDATE = 0;
        private const int FF_ID_SWITCH_ONTIME = 1;
        private const int FF_ID_SWITCH_OFFDATE = 2;
        private const int FF_ID_SWITCH_OFFTIME = 3;

        private const int FF_ID_CP_ML = 2;

        /// <summary>
        /// Sub-codes of a V3 state packet. They arrive as a sequence for one breath, opened by the
        /// absorb-time code and closed by the add-humidity code, which appends the record to the
        /// block.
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
        /// Parameter codes, read from the second byte of a parameter packet; each one picks the
        /// TBlockInfo setting that receives the packet's value.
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


        /// <summary>
        /// These calibration codes step by four, so codes between them match no case and the reader
        /// switches ignore them.
        /// </summary>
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
        /// Event sub-codes from the low three bits of an event packet's first byte; the V3 reader
        /// acts only on the apnea code.
        /// </summary>
        private const int FF_ID_EVENT_SNORE = 0;
        private const int FF_ID_EVENT_FLAT = 1;
        private const int FF_ID_EVENT_APNEA = 2;
        private const int FF_ID_EVENT_HYP = 3;
        private const int FF_ID_EVENT_FH = 5;

        /// <summary>
        /// Event type codes stored in TEvent.iType; GetAI and GetV3AI count events by switching on
        /// these values.
        /// </summary>
        public const int ET_APNEA = 2;
        public const int ET_SNORE = 3;
        public const int ET_FLAT = 4;
        public const int ET_OSA = 21;
        public const int ET_CSA = 22;
        public const int ET_HI = 23;
        public const int ET_ODI = 24;

        /// <summary>
        /// Oximeter sub-codes, decoded like state packets. A state code opens a record, later codes
        /// fill it, and a power code files it with the block when its start is nonzero.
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
        #endregion

        /// <summary>
        /// Name part of the source path. Its first eight characters are parsed as day, month and
        /// four-digit year whenever a date must come from the name, so the name has to start that
        /// way.
        /// </summary>
        string FileName;
        /// <summary>
        /// Length of the padded drawing arrays in samples, set by AnalysisData(int); a value above
        /// zero is what lets the per-hour indexes be computed.
        /// </summary>
        public double mDuration;
        /// <summary>
        /// 1 skips the pressure and flow rescaling in the 10 Hz reader and makes CalIsnpExp divide
        /// tidal volume sums by 5 instead of 2.
        /// </summary>
        int DataVer = 0;
        /// <summary>
        /// Stream held during a read; Dispose releases it if it is still set.
        /// </summary>
        FileStream sfStream;
        /// <summary>
        /// Source path; AnalysisData(int) finds the event file by changing its extension to EVT.
        /// </summary>
        private string sfFilePath;
        /// <summary>
        /// Event store opened or created by AnalysisData(int); AddEvent, DeleteEvent and
        /// ModifyEvent forward to it, so they need it set first.
        /// </summary>
        public EventFile evsFile;
        /// <summary>
        /// 10 Hz breaths from CalIsnpExp; their sample indexes refer to the arrays it ran on, the
        /// whole recording for section 0 and a single block otherwise.
        /// </summary>
        public List<TBreath> BreathList;
        public List<Oximeter> OximeterList;
        public List<TEvent> EventList;
        /// <summary>
        /// Drawing arrays for the current section, sized by getMax to whole 30-second pages;
        /// samples past the recorded data stay zero.
        /// </summary>
        public float[] DrawPressList;
        public float[] DrawFlowList;
        public float[] DrawFlowBaseList;
        /// <summary>
        /// Block in view; AnalysisData(int) sets it to the first block for section 0 and to the
        /// block with the section ID otherwise.
        /// </summary>
        public TBlockInfo ShowBlockInfo;
        /// <summary>
        /// Recording sessions in file order. Real blocks get IDs 1, 2, 3 and so on, equal to their
        /// position plus one, and BlankID entries sit between power-on sessions.
        /// </summary>
        public List<TBlockInfo> BlockList = new List<TBlockInfo>();

        /// <summary>
        /// DrawPCList holds the per-sample values of V3 CP packets and DrawLineColorList the model
        /// values; both are filled only when isDetailsView is true.
        /// </summary>
        public float[] DrawPCList;
        public int[] DrawLineColorList;

        /// <summary>
        /// Concatenated smoothed flow and baseline for the 10 Hz path; AnalysisData(int) allocates
        /// them only when HZ is 10.
        /// </summary>
        public float[] Flow_f;
        public float[] FlowBase_f;
        /// <summary>
        /// Per-sample marker written by CalIsnpExp: 1 at an inspiration onset, 2 at an expiration
        /// onset and 0 elsewhere.
        /// </summary>
        float[] InspExpList;

        /// <summary>
        /// Set by SetMaskState or SetV3MaskState to one of three keys, chosen by the share of
        /// breaths that leak above the expected level.
        /// </summary>
        public string MaskFitState = "";
        /// <summary>
        /// When false, the 10 Hz reader dates each block from the file name, and AnalysisData(int)
        /// skips the PC, model and oximeter data.
        /// </summary>
        public bool isDetailsView = true;

        #region 统计信息
        /// <summary>
        /// Breath statistics filled by GetInspExpPress or GetV3InspExpPress. BPM values are
        /// multiplied by 10 on the 10 Hz path, and I:E values are expiration over inspiration times
        /// 10 on both paths.
        /// </summary>
        public int LeakageAvg = 0;
        public int PressMax;
        public int LeakageMax;
        public int TV_Max;
        public int BPM_Max;
        public int IE_Max;
        public int MVV_Max;

        public int PressMin;
        public int PressAvg;
        public int TV_Avg;
        public int BPM_Avg;
        public int IE_Avg;
        public int MVV_Avg;

        /// <summary>
        /// The pressure percentiles come from the CalPress histogram; the other P50, P90 and P95
        /// values come from Percentile over per-breath lists.
        /// </summary>
        public int PressP50;
        public int LeakageP50;
        public int TV_P50;
        public int BPM_P50;
        public int IE_P50;
        public int MVV_P50;

        public int PressP90;
        public int LeakageP90;
        public int TV_P90;
        public int BPM_P90;
        public int IE_P90;
        public int MVV_P90;

        public int PressP95;
        public int LeakageP95;
        public int TV_P95;
        public int BPM_P95;
        public int IE_P95;
        public int MVV_P95;


        /// <summary>
        /// Pressure figures taken from the samples inside each breath's inspiratory or expiratory
        /// window.
        /// </summary>
        public int InspPresAvg;
        public int InspPresMax;
        public int ExpPresAvg;
        public int ExpPresMin;
        public int InspPresP90;
        public int ExpPresP90;

        /// <summary>
        /// Event counts per type, recomputed from EventList by GetAI or GetV3AI.
        /// </summary>
        public int mOSACount;
        public int mCSACount;
        public int mSnoreCount;
        public int mFlatCount;         //扁平呼吸

        public int mHICount;

        /// <summary>
        /// Oximeter figures from CalOximeter. Minimum and average skip zero readings, and all of
        /// them keep their previous values when no oximeter record exists.
        /// </summary>
        public int PulseMax = 0;
        public int PulseMin = 0;
        public int PulseAvg = 0;
        public int Spo2Max = 0;
        public int Spo2Min = 0;
        public int Spo2Avg = 0;

        public int mODICount;

        /// <summary>
        /// Per-hour rates. GetAI divides by the 10 Hz sample count of the blocks in scope, and
        /// GetV3AI divides by the padded 100 Hz drawing length.
        /// </summary>
        public double mAI;
        public double mOSAIndex;
        public double mCSAIndex;
        public double mSnoreIndex;
        public double mFlatIndex;
        public double mAHI;
        public double mHI;

        public double mODIIndex;
        #endregion

        /// <summary>
        /// Longest, mean and summed length of OSA plus CSA events, in iLen units, set by GetAI.
        /// </summary>
        public int mMaxSecOSA;
        public int mAVGSecOSA;
        public int mSumMinOSA;

        #region 画页参数
        /// <summary>
        /// Number of 30-second pages in the drawing arrays; getMax makes the sample count a whole
        /// multiple of one page.
        /// </summary>
        public int FPageCount;

        // 每秒多少个点
        public int HZ = 10;

        /// <summary>
        /// Time of the section's first sample and the end of its last page.
        /// </summary>
        public DateTime startTime;
        public DateTime endTime;
        #endregion
        /// <summary>
        /// Sentinel ID for gap blocks. Real IDs come from a running count that starts at 1, and
        /// InitBlankBlock and GetFlowBlock find gaps by this value.
        /// </summary>
        public int BlankID = 9999;

        public AnalysisFile()
        {
        }

        /// <summary>
        /// 分析数据块，普通分析
        /// </summary>
        /// <param name="filePath">文件路径</param>
        public void AnalysisData(string filePath)
        {
            // m is the number of blocks created so far, so the open block sits at BlockList[m -
            // 1]; p counts pressure and flow packets across the whole file.
            sfFilePath = filePath;
            int m = 0;
            int p = 0;
            int v1;
            int v2;
            int v3;
            int v4;

            byte[] cmdCodes = new byte[6];
            byte[] data = new byte[4096];
            TBlockInfo blockinfo = new TBlockInfo();

            // This path runs at 10 samples per second. Later tests of HZ == 10 select the 10 Hz
            // branches, and HZ == 100 selects the V3 branches.
            HZ = 10;

            // The block, breath and event lists are replaced, so a second read on the same object
            // starts from empty lists.
            BreathList = new List<TBreath>();
            EventList = new List<TEvent>();
            BlockList = new List<TBlockInfo>();

            FileName = Path.GetFileName(filePath);
            // A name ending in "1" sets DataVer 1, which skips the P_A rescaling and changes the
            // tidal volume divisor.
            if (FileName.Substring(FileName.Length - 1, 1) == "1")
            {
                DataVer = 1;
            }
            else
            {
                DataVer = 0;
            }
            // The stream is opened before the try, so a missing file throws to the caller.
            sfStream = new FileStream(filePath, FileMode.Open);
            byte[] bynumber = new byte[2];
            try
            {
                sfStream.Read(bynumber, 0, 2);
                // A file whose first byte is 0xAA or 0x55 produces no blocks here and skips the
                // smoothing and AnalysisData(0) steps below. The file is closed first.
                if (bynumber[0] == 0xAA || bynumber[0] == 0x55)
                {
                    sfStream.Close();
                    return;
                }
                // The probe bytes belong to the first packet, so reading restarts at offset 0.
                sfStream.Seek(0, SeekOrigin.Begin);
                // Only whole 4 KB chunks are read, and a shorter tail at the end of the file is
                // not decoded. Packets sit at fixed 4-byte offsets inside each chunk.
                for (int iHeader = 0; iHeader < sfStream.Length / 4096; iHeader++)
                {
                    sfStream.Read(data, 0, 4096);   // READ 4K data
                    for (int i = 0; i < 1024; i++)
                    {
                        cmdCodes[0] = data[i * 4];
                        cmdCodes[1] = data[i * 4 + 1];
                        cmdCodes[2] = data[i * 4 + 2];
                        cmdCodes[3] = data[i * 4 + 3];

                        // No frame check is made here: every 4-byte slot is decoded by its type
                        // bits, and types without a handler fall into the empty cases.
                        int nCurType = DecodeType(cmdCodes);
                        switch (nCurType)
                        {
                            case FF_ID_SWITCH:
                                #region SWITCH
                                DecodeSwitch(cmdCodes, out v1, out v2, out v3, out v4);
                                switch (v1)
                                {
                                    case FF_ID_SWITCH_ONDATE:
                                        // A date whose three bytes are all nonzero starts a new
                                        // session; a zero in any of them makes the packet ignored.
                                        if (v2 != 0 && v3 != 0 && v4 != 0)
                                        {
                                            {
                                                // For every session after the first, the open block
                                                // is stored back into its slot and a blank gap block
                                                // is appended. The blank takes a slot too, so m
                                                // advances for it and real IDs stay equal to
                                                // position plus one.
                                                if (BlockList.Count > 0)
                                                {
                                                    BlockList[m - 1] = blockinfo;
                                                   
                                                    blockinfo  = new TBlockInfo();
                                                    blockinfo.ID = BlankID;
                                                    blockinfo.PressList = new List<float>();
                                                    blockinfo.FlowList = new List<float>();
                                                    blockinfo.FlowBaseList = new List<float>();
                                                    m += 1;
                                                    BlockList.Add(blockinfo);
                                                }
                                                // Example: the first session gets ID 1 at index 0.
                                                // The next date packet adds a blank at index 1, and
                                                // the new session gets ID 3 at index 2.
                                                m += 1;
                                                blockinfo = new TBlockInfo();
                                                blockinfo.ID = m;
                                                if (isDetailsView == false)
                                                {
                                                    // With the details view off, the date bytes of the
                                                    // packet are ignored and the date comes from the
                                                    // file name.
                                                    blockinfo.iStartYear = Convert.ToInt32(FileName.Substring(4, 4));
                                                    blockinfo.iStartMon = Convert.ToInt32(FileName.Substring(2, 2));
                                                    blockinfo.iStartDay = Convert.ToInt32(FileName.Substring(0, 2));
                                                }
                                                else
                                                {
                                                    // Year bytes are offsets from 2000.
                                                    blockinfo.iStartYear = 2000 + v2;
                                                    blockinfo.iStartMon = v3;
                                                    blockinfo.iStartDay = v4;

                                                    // A month above 12 or a year later than the current
                                                    // year falls back to the date in the file name.
                                                    if (blockinfo.iStartYear > DateTime.Now.Year || blockinfo.iStartMon > 12)
                                                    {
                                                        blockinfo.iStartYear = Convert.ToInt32(FileName.Substring(4, 4));
                                                        blockinfo.iStartMon = Convert.ToInt32(FileName.Substring(2, 2));
                                                        blockinfo.iStartDay = Convert.ToInt32(FileName.Substring(0, 2));
                                                    }
                                                }
                                                
                                                blockinfo.iEndSec = 0;
                                                blockinfo.PressList = new List<float>();
                                                blockinfo.FlowList = new List<float>();
                                                blockinfo.FlowBaseList = new List<float>();
                                                BlockList.Add(blockinfo);
                                            }
                                        }
                                        break;
                                    case FF_ID_SWITCH_ONTIME:
                                        // Time, parameter and end packets that arrive before any
                                        // block exists are dropped by the m > 0 tests.
                                        if (m > 0)
                                        {
                                            blockinfo.iStartHour = v2;
                                            blockinfo.iStartMinute = v3;
                                            blockinfo.iStartSec = v4;

                                            // An hour of 24 or more, or a minute or second of 60
                                            // or more, is reset to 0. This keeps the later
                                            // DateTime construction from throwing.
                                            if (v2 >= 24)
                                            {
                                                blockinfo.iStartHour = 0;
                                            }
                                            if (v3 >= 60)
                                            {
                                                blockinfo.iStartMinute = 0;
                                            }
                                            if (v4 >= 60)
                                            {
                                                blockinfo.iStartSec = 0;
                                            }
                                        }
                                        break;
                                    case FF_ID_SWITCH_OFFDATE:
                                        if (m > 0)
                                        {
                                            // The end fields are stored on the open block.
                                            // InitBlankBlock reads only iEndHour from them and
                                            // otherwise works from start times and sample counts.
                                            blockinfo.iEndYear = 2000 + v2;
                                            blockinfo.iEndMon = v3;
                                            blockinfo.iEndDay = v4;
                                        }
                                        break;
                                    case FF_ID_SWITCH_OFFTIME:
                                        if (m > 0)
                                        {
                                            blockinfo.iEndHour = v2;
                                            blockinfo.iEndMinute = v3;
                                            blockinfo.iEndSec = v4;
                                        }
                                        break;
                                    default:

                                        break;
                                }
                                #endregion
                                break;
                            case FF_ID_PARAM:
                                #region PARAM
                                DecodeParam(cmdCodes, out v1, out v2);
                                // Parameters are stored on the open block, and a later packet with
                                // the same code overwrites the earlier value.
                                if (m > 0)
                                {
                                    switch (v1)
                                    {
                                        case FF_ID_PARAM_RampTime:
                                            blockinfo.iRamp = v2;
                                            break;
                                        case FF_ID_PARAM_HumidityLevel:
                                            blockinfo.iHumidity = v2;
                                            break;
                                        case FF_ID_PARAM_AutoOn:
                                            blockinfo.iAutoOn = v2;
                                            break;
                                        case FF_ID_PARAM_AutoOff:
                                            blockinfo.iAutoOff = v2;
                                            break;
                                        case FF_ID_PARAM_WorkMode:
                                            blockinfo.iWorkMode = v2;
                                            break;
                                        case FF_ID_PARAM_Pressure:
                                            blockinfo.iPressure = v2;
                                            break;
                                        case FF_ID_PARAM_MaxPress:
                                            blockinfo.iMaxPress = v2;
                                            break;
                                        case FF_ID_PARAM_MinPress:
                                            blockinfo.iMinPress = v2;
                                            break;
                                        case FF_ID_PARAM_IPAP:
                                            blockinfo.iIPAP = v2;
                                            break;
                                        case FF_ID_PARAM_EPAP:
                                            blockinfo.iEPAP = v2;
                                            break;
                                        case FF_ID_PARAM_BackRate:
                                            blockinfo.iBackRate = v2;
                                            break;
                                        case FF_ID_PARAM_InspTime:
                                            blockinfo.iIE = v2;
                                            break;
                                        case FF_ID_PARAM_InspTriggle:
                                            blockinfo.iInspTriggle = v2;
                                            break;
                                        case FF_ID_PARAM_ExpLevel:
                                            blockinfo.iExpLevel = v2;
                                            break;
                                        case FF_ID_PARAM_HZ:
                                            blockinfo.iHz = v2;
                                            break;
                                        case FF_ID_PARAM_SN:
                                            blockinfo.iSn = v2;
                                            break;
                                        case FF_ID_PARAM_VER:
                                            blockinfo.iVer = v2;
                                            break;
                                        case FF_ID_PARAM_InspSense:
                                            blockinfo.iInspSense = v2;
                                            break;
                                        case FF_ID_PARAM_PWM_4:
                                            blockinfo.iPWM4 = v2;
                                            break;
                                        case FF_ID_PARAM_PWM_10:
                                            blockinfo.iPWM10 = v2;
                                            break;
                                        case FF_ID_PARAM_PWM_25:
                                            blockinfo.iPWM25 = v2;
                                            break;
                                        case FF_ID_PARAM_P_0:
                                            blockinfo.iP0 = v2;
                                            break;
                                        case FF_ID_PARAM_P_4:
                                            blockinfo.iP4 = v2;
                                            break;
                                        case FF_ID_PARAM_P_10:
                                            blockinfo.iP10 = v2;
                                            break;
                                        case FF_ID_PARAM_P_25:
                                            blockinfo.iP25 = v2;
                                            break;
                                        case FF_ID_PARAM_F_0:
                                            blockinfo.iF0 = v2;
                                            break;
                                        case FF_ID_PARAM_F_4:
                                            blockinfo.iF4 = v2;
                                            break;
                                        case FF_ID_PARAM_F_10:
                                            blockinfo.iF10 = v2;
                                            break;
                                        case FF_ID_PARAM_F_25:
                                            blockinfo.iF25 = v2;
                                            break;
                                        default:
                                            break;
                                    }


                                }
                                #endregion
                                break;
                            case FF_ID_P_A:

                                #region P_A
                                DecodePA(cmdCodes, out v1, out v2);
                                if (DataVer == 0)
                                {
                                    // DataVer 0 samples are rescaled linearly. For example, raw
                                    // pressure 3250 gives 350 - 5 = 345, and raw flow 2600 gives
                                    // 1600 - 300 = 1300. The rescaled flow is then floored at 10.
                                    v1 = (int)Math.Round(v1 * 350d * 1d / 3250d - 5d);
                                    v2 = (int)Math.Round(v2 * 1600d * 1d / 2600d - 300d);
                                    if (v2 < 10)
                                        v2 = 10;
                                }
                                if (m > 0)
                                {
                                    // A pressure above 300 is dropped. The continue also skips the
                                    // p increment below.
                                    if (v1 > 300)
                                    {
                                        continue;
                                    }
                                    // The three lists stay index-aligned: each kept sample adds
                                    // one entry to each list, and flow goes into both the flow and
                                    // the baseline list.
                                    blockinfo.PressList.Add((UInt16)v1);
                                    blockinfo.FlowList.Add(v2);
                                    blockinfo.FlowBaseList.Add(v2);
                                }
                                else
                                {
                                    // Samples that arrive before any on-date packet open a block
                                    // dated from the file name at 12:00. The sample that triggers
                                    // this is not stored.
                                    m += 1;
                                    int nYear = Convert.ToInt32(FileName.Substring(4, 4));
                                    int nMon = Convert.ToInt32(FileName.Substring(2, 2));
                                    int nDay = Convert.ToInt32(FileName.Substring(0, 2));
                                    DateTime time = new DateTime(nYear, nMon, nDay, 12, 0, 0);
                                    blockinfo = InitBlock(m, time);

                                    BlockList.Add(blockinfo);
                                }
                                p++;

                                #endregion
                                break;
                            // Event, CP, state and oximeter packets are not decoded by this
                            // reader.
                            case FF_ID_EVENT:

                                break;
                            case FF_ID_CP:

                                break;
                            case FF_ID_STATE:

                                break;
                            case FF_ID_SPO:

                                break;
                            default:

                                break;
                        }
                    }
                }
                // After the last chunk the open block is stored back. blockinfo.ID is still 0 only
                // when no block was ever opened.
                if (blockinfo.ID > 0)
                {
                    BlockList[m - 1] = blockinfo;
                }
            }
            catch (Exception)
            {
                // A read or decode failure is swallowed. The stream is released, the final
                // store-back is skipped, and the blocks gathered so far still go through the steps
                // below.
                sfStream.Dispose();
            }

            if (sfStream != null)
            {
                sfStream.Close();
                sfStream.Dispose();
            }

            // 表示前面一部分没有时间信息，则可以用后一部分的时间来初始化以前的空白部分。
            InitBlankBlock();
            // Each block gets smoothed data: FEnd 50 for flow, 20 for pressure and 3 for the
            // baseline, where a smaller FEnd smooths more.
            if (BlockList.Count > 0)
            {
                TBlockInfo block;
                for (int j = 0; j < BlockList.Count; j++)
                {
                    block = BlockList[j];
                    p = block.PressList.Count;
                    // flow_f and flowBase_f both start from the raw flow values, since FlowList
                    // and FlowBaseList received identical values. The arrays keep the unrounded
                    // filter output, while the list overload rounds each value to a whole number.
                    float[] flow_f = new float[p];
                    float[] flowBase_f = new float[p];
                    block.FlowList.CopyTo(flow_f);
                    block.FlowBaseList.CopyTo(flow_f);
                    block.FlowBaseList.CopyTo(flowBase_f);
                    LowPass_Float(ref flow_f, 50);
                    LowPass_Float(ref flowBase_f, 3);
                    // These variables refer to the block's own lists, which are filtered in place,
                    // so the assignments below store the same lists again.
                    List<float> pressFloat = block.PressList;
                    List<float> flowFloat = block.FlowList;
                    List<float> baseFloat = block.FlowBaseList;
                    LowPass_Float(ref pressFloat, 20);
                    LowPass_Float(ref flowFloat, 50);
                    LowPass_Float(ref baseFloat, 3);
                    block.PressList = pressFloat;
                    block.FlowList = flowFloat;
                    block.FlowBaseList = baseFloat;
                    block.Flow_f = flow_f;
                    block.FlowBase_f = flowBase_f;
                    // Storing the block back makes BlockList hold its new Flow_f and FlowBase_f
                    // arrays.
                    BlockList[j] = block;
                }
            }

            // Builds the whole-recording arrays, breaths, events and statistics.
            AnalysisData(0);
        }

        /// <summary>
        /// Gives each blank block the time span between its neighbours and fills it with zero
        /// samples at 10 Hz. A blank always has a block on each side, because the reader inserts
        /// one only after an existing block and adds the next block right after it. The gap starts
        /// where the earlier block's samples end, counted in whole 300-sample pages of 30 s, and
        /// ends at the next block's start. Example: 1,250 samples give 4 pages, so the gap starts
        /// 120 s after that block's start.
        /// </summary>
        private void InitBlankBlock()
        {
            TBlockInfo blockinfo;
            TBlockInfo blockinfo1;
            TBlockInfo blockinfo2;
            DateTime dt;
            DateTime dt_start;
            for (int j = 0; j < BlockList.Count; j++)
            {
                blockinfo = BlockList[j];
                if (blockinfo.ID == BlankID)
                {
                    blockinfo1 = BlockList[j - 1];
                    blockinfo2 = BlockList[j + 1];

                    // A neighbour whose start hour and end hour are both 0 counts as having no
                    // usable time, and the blank is left without a time span or samples.
                    if (blockinfo1.iStartHour == 0 && blockinfo1.iEndHour == 0 
                        || blockinfo2.iEndHour == 0 && blockinfo2.iStartHour == 0)
                    {
                        continue;
                    }

                    dt = new DateTime(blockinfo1.iStartYear, blockinfo1.iStartMon, blockinfo1.iStartDay, blockinfo1.iStartHour, blockinfo1.iStartMinute, blockinfo1.iStartSec);
                    DateTime dtend = dt.AddSeconds(blockinfo1.PressList.Count/300*30);
                  
                    dt_start = new DateTime(blockinfo2.iStartYear, blockinfo2.iStartMon, blockinfo2.iStartDay, blockinfo2.iStartHour, blockinfo2.iStartMinute, blockinfo2.iStartSec);
                    
                    // If the computed end passes the next start, the two times are swapped so the
                    // gap still runs forward, and the zero fill spans their difference.
                    if (DateTime.Compare(dtend, dt_start) > 0)
                    {
                        DateTime temp = dtend;
                        dtend = dt_start;
                        dt_start = temp;
                    }
                    blockinfo.iStartYear = dtend.Year;
                    blockinfo.iStartMon = dtend.Month;
                    blockinfo.iStartDay = dtend.Day;
                    blockinfo.iStartHour = dtend.Hour;
                    blockinfo.iStartMinute = dtend.Minute;
                    blockinfo.iStartSec = dtend.Second;

                    blockinfo.iEndYear = dt_start.Year;
                    blockinfo.iEndMon = dt_start.Month;
                    blockinfo.iEndDay = dt_start.Day;
                    blockinfo.iEndHour = dt_start.Hour;
                    blockinfo.iEndMinute = dt_start.Minute;
                    blockinfo.iEndSec = dt_start.Second;

                    double ds = (dt_start - dtend).TotalSeconds;
                    // ds × 10 zero samples keep the gap at the 10 Hz rate, so sample positions
                    // after the gap line up with clock time. Example: a 300 s gap adds 3,000 zeros
                    // to each list.
                    for (int i = 0; i < ds*10; i++)
                    {
                        blockinfo.PressList.Add(0);
                        blockinfo.FlowList.Add(0);
                        blockinfo.FlowBaseList.Add(0);
                    }

                    BlockList[j] = blockinfo;
                }
            }
        }

        /// <summary>
        /// Reads a V3 recording at 100 Hz. Unlike the 10 Hz reader, it finds packet boundaries
        /// itself, so stray bytes are skipped. It also decodes events, CP values, per-breath state
        /// and oximeter records into the open block. It does no smoothing, fills no FlowBaseList,
        /// and ends with V3InitBlankBlock and AnalysisData(0).
        /// </summary>
        public void AnalysisV3Data(string filePath)
        {
            #region 初始化
            sfFilePath = filePath;
            int m = 0;      // Block 序号
            int p = 0;      // 数据的个数
            int v1;
            int v2;
            int v3;
            int v4;
            // breathInfo and tempOximeter carry half-built records from packet to packet, across
            // block changes too, until their closing packet arrives.
            V3Breath breathInfo = new V3Breath();
            byte[] cmdCodes = new byte[6];
            TBlockInfo blockinfo = new TBlockInfo();
            HZ = 100;

            BreathList = new List<TBreath>();
            EventList = new List<TEvent>();
            BlockList = new List<TBlockInfo>();
            Oximeter tempOximeter = new Oximeter();
            tempOximeter.PulseLineList = new List<float>();
            
            FileName = Path.GetFileName(filePath);
            // DataVer is set to 1 for a name ending in "1" and is left as it was otherwise.
            if (FileName.Substring(FileName.Length - 1, 1) == "1")
            {
                DataVer = 1;
            }
            #endregion

            // A stream left over from an earlier read is released before the new one is opened.
            if (sfStream != null)
            {
                sfStream.Dispose();
            }
            /*
             *      每个数据包定义：
             *      
             *  |  电文类型 | 数据  |  数据    |
             *  |bit7 ~ bit3|bit2~0 |  7位     |
             *  |    5位    | 3位   |   7位    |
             *  |    6位    | 2位   |   7位    |
             *  |    7位    | 1位   |   7位    |
             *  电文类型定义：：
             *  0   SWITCH      开机信息
             *  1   PARR         机器参数
             *  2   P_A          压力流量电文
             *  3   EVENT        事件电文
             *  4   CP           初始参数及模型电文
             *  5   STATE        状态电文
             *  6   SPO          血氧参数
             */
            sfStream = new FileStream(filePath, FileMode.Open);
            try
            {
            sfStream.Seek(0, SeekOrigin.Begin);
            // Only whole 4 KB chunks are scanned, so a shorter tail at the end of the file is
            // skipped.
            int fLength = (int)sfStream.Length;
            // 读取 4K 字节
            byte[] data = new byte[4096];
            // cmdCodes 里存放过滤的字节
            Queue<byte> cmdQueue = new Queue<byte>(4);
            for (int iHeader = 0; iHeader < fLength / 4096; iHeader++)
            {
                sfStream.Read(data, 0, 4096);   // 读取 4K 字节

                for (int j = 0; j < 4096; j++)
                {
                    // The queue outlives each chunk, so a packet split across a 4 KB boundary is
                    // still assembled.
                    cmdQueue.Enqueue(data[j]);
                    if (cmdQueue.Count < 4)
                    {
                        continue;
                    }
                    cmdCodes = cmdQueue.ToArray();

                    // Frame rule: the first byte has bit 7 set and the other three have it clear.
                    // On a mismatch the oldest byte is dropped and the window slides by one byte.
                    // Example: bytes 12 91 02 45 10 (hex) fail at 12, then 91 02 45 10 is
                    // accepted.
                    if (cmdCodes[0] < 128 || cmdCodes[1] >= 128 || cmdCodes[2] >= 128 || cmdCodes[3] >= 128)
                    {
                        cmdQueue.Dequeue();
                        continue;
                    }
                    // Clearing the queue after a match keeps packets from overlapping.
                    cmdQueue.Clear();

                    int nCurType = DecodeType(cmdCodes);
                    switch (nCurType)
                    {
                        case FF_ID_SWITCH:
                            #region SWITCH
                            DecodeSwitch(cmdCodes, out v1, out v2, out v3, out v4);
                            switch (v1)
                            {
                                case FF_ID_SWITCH_ONDATE:
                                    // Same session logic as the 10 Hz reader, except the new block
                                    // is dated only from the packet, with no file-name fallback,
                                    // and every list the V3 path uses is created for both the
                                    // blank and the new block.
                                    if (v2 != 0 && v3 != 0 && v4 != 0)
                                    {
                                        {
                                            if (BlockList.Count > 0)
                                            {
                                                BlockList[m - 1] = blockinfo;
                                                blockinfo = new TBlockInfo();
                                                blockinfo.ID = BlankID;
                                                blockinfo.PressList = new List<float>();
                                                blockinfo.FlowList = new List<float>();
                                                blockinfo.FlowBaseList = new List<float>();
                                                blockinfo.PCList = new List<float>();
                                                blockinfo.v3Breath = new List<V3Breath>();
                                                blockinfo.v3Event = new List<TEvent>();
                                                blockinfo.iModelList = new List<int>();
                                                blockinfo.OximeterList = new List<Oximeter>();
                                                m += 1;
                                                BlockList.Add(blockinfo);
                                            }
                                            m += 1;
                                            blockinfo = new TBlockInfo();
                                            blockinfo.ID = m;
                                            blockinfo.iStartYear = 2000 + v2;
                                            blockinfo.iStartMon = v3;
                                            blockinfo.iStartDay = v4;
                                            blockinfo.iEndSec = 0;
                                            blockinfo.PressList = new List<float>();
                                            blockinfo.FlowList = new List<float>();
                                            blockinfo.FlowBaseList = new List<float>();
                                            blockinfo.PCList = new List<float>();
                                            blockinfo.v3Breath = new List<V3Breath>();
                                            blockinfo.v3Event = new List<TEvent>();
                                            blockinfo.iModelList = new List<int>();
                                            blockinfo.OximeterList = new List<Oximeter>();
                                            BlockList.Add(blockinfo);
                                        }
                                    }
                                    break;
                                case FF_ID_SWITCH_ONTIME:
                                    if (m > 0)
                                    {
                                        // Start time values are stored as read, without the range
                                        // resets of the 10 Hz reader.
                                        blockinfo.iStartHour = v2;
                                        blockinfo.iStartMinute = v3;
                                        blockinfo.iStartSec = v4;
                                    }
                                    break;
                                case FF_ID_SWITCH_OFFDATE:
                                    if (m > 0)
                                    {
                                        blockinfo.iEndYear = 2000 + v2;
                                        blockinfo.iEndMon = v3;
                                        blockinfo.iEndDay = v4;
                                    }
                                    break;
                                case FF_ID_SWITCH_OFFTIME:
                                    if (m > 0)
                                    {
                                        blockinfo.iEndHour = v2;
                                        blockinfo.iEndMinute = v3;
                                        blockinfo.iEndSec = v4;
                                    }
                                    break;
                                default:

                                    break;
                            }
                            #endregion
                            break;
                        case FF_ID_PARAM:
                            #region PARAM
                            DecodeParam(cmdCodes, out v1, out v2);
                            if (m > 0)
                            {
                                switch (v1)
                                {
                                    case FF_ID_PARAM_RampTime:
                                        blockinfo.iRamp = v2;
                                        break;
                                    case FF_ID_PARAM_HumidityLevel:
                                        blockinfo.iHumidity = v2;
                                        break;
                                    case FF_ID_PARAM_AutoOn:
                                        blockinfo.iAutoOn = v2;
                                        break;
                                    case FF_ID_PARAM_AutoOff:
                                        blockinfo.iAutoOff = v2;
                                        break;
                                    case FF_ID_PARAM_WorkMode:
                                        blockinfo.iWorkMode = v2;
                                        break;
                                    case FF_ID_PARAM_Pressure:
                                        blockinfo.iPressure = v2;
                                        break;
                                    case FF_ID_PARAM_MaxPress:
                                        blockinfo.iMaxPress = v2;
                                        break;
                                    case FF_ID_PARAM_MinPress:
                                        blockinfo.iMinPress = v2;
                                        break;
                                    case FF_ID_PARAM_IPAP:
                                        blockinfo.iIPAP = v2;
                                        break;
                                    case FF_ID_PARAM_EPAP:
                                        blockinfo.iEPAP = v2;
                                        break;
                                    case FF_ID_PARAM_BackRate:
                                        blockinfo.iBackRate = v2;
                                        break;
                                    case FF_ID_PARAM_InspTime:
                                        blockinfo.iIE = v2;
                                        break;
                                    case FF_ID_PARAM_InspTriggle:
                                        blockinfo.iInspTriggle = v2;
                                        break;
                                    case FF_ID_PARAM_ExpLevel:
                                        blockinfo.iExpLevel = v2;
                                        break;
                                    case FF_ID_PARAM_HZ:
                                        blockinfo.iHz = v2;
                                        break;
                                    case FF_ID_PARAM_SN:
                                        blockinfo.iSn = v2;
                                        break;
                                    case FF_ID_PARAM_VER:
                                        blockinfo.iVer = v2;
                                        break;
                                    case FF_ID_PARAM_InspSense:
                                        blockinfo.iInspSense = v2;
                                        break;
                                    case FF_ID_PARAM_PWM_4:
                                        blockinfo.iPWM4 = v2;
                                        break;
                                    case FF_ID_PARAM_PWM_10:
                                        blockinfo.iPWM10 = v2;
                                        break;
                                    case FF_ID_PARAM_PWM_25:
                                        blockinfo.iPWM25 = v2;
                                        break;
                                    case FF_ID_PARAM_P_0:
                                        blockinfo.iP0 = v2;
                                        break;
                                    case FF_ID_PARAM_P_4:
                                        blockinfo.iP4 = v2;
                                        break;
                                    case FF_ID_PARAM_P_10:
                                        blockinfo.iP10 = v2;
                                        break;
                                    case FF_ID_PARAM_P_25:
                                        blockinfo.iP25 = v2;
                                        break;
                                    case FF_ID_PARAM_F_0:
                                        blockinfo.iF0 = v2;
                                        break;
                                    case FF_ID_PARAM_F_4:
                                        blockinfo.iF4 = v2;
                                        break;
                                    case FF_ID_PARAM_F_10:
                                        blockinfo.iF10 = v2;
                                        break;
                                    case FF_ID_PARAM_F_25:
                                        blockinfo.iF25 = v2;
                                        break;
                                    default:
                                        break;
                                }


                            }
                            #endregion
                            break;
                        case FF_ID_P_A:
                            #region P_A
                            DecodePA(cmdCodes, out v1, out v2);
                            if (m > 0)
                            {
                                // Samples are stored without rescaling or a pressure limit. p
                                // counts them across all blocks, so the positions recorded by
                                // events, breaths and oximeter records are whole-recording sample
                                // indexes.
                                blockinfo.PressList.Add((UInt16)v1);
                                blockinfo.FlowList.Add(v2);
                                p++;
                            }
                            else
                            {
                                // As in the 10 Hz reader, a sample before any block opens one
                                // dated from the file name at 12:00, and that sample is not stored
                                // or counted.
                                m += 1;
                                int nYear = Convert.ToInt32(FileName.Substring(4, 4));
                                int nMon = Convert.ToInt32(FileName.Substring(2, 2));
                                int nDay = Convert.ToInt32(FileName.Substring(0, 2));
                                DateTime time = new DateTime(nYear, nMon, nDay, 12, 0, 0);
                                blockinfo = InitBlock(m, time);

                                BlockList.Add(blockinfo);
                            }
                            #endregion
                            break;
                        case FF_ID_EVENT:
                            #region EVENT
                            // v1 receives the sub-code and v2 the packet's second byte, which
                            // becomes the event length.
                            DecodeEvent(cmdCodes, out v1, out v2, out v3, out v4);
                            switch (v1)
                            {
                                case FF_ID_EVENT_SNORE:
                                    break;
                                case FF_ID_EVENT_FLAT:
                                    break;
                                case FF_ID_EVENT_APNEA:
                                    if (m > 0)
                                    {
                                        // The event starts at the current sample count, which is
                                        // the index of the next sample to be stored.
                                        blockinfo.v3Event.Add(new TEvent { iStart = p, iLen = (UInt16)v2 });
                                    }
                                    break;
                                case FF_ID_EVENT_HYP:
                                    break;
                                case FF_ID_EVENT_FH:
                                    break;
                                default:
                                    break;
                            }
                            #endregion
                            break;
                        case FF_ID_CP:
                            #region CP
                            // CP packets share the P_A bit layout. The first field goes to PCList
                            // and the second to iModelList, which become DrawPCList and
                            // DrawLineColorList.
                            DecodeCP(cmdCodes, out v1, out v2);
                            if (m > 0)
                            {
                                blockinfo.iModelList.Add(v2);
                                blockinfo.PCList.Add(v1);
                            }
                            #endregion
                            break;
                        case FF_ID_STATE:

                            #region STATE
                            DecodeSTATE(cmdCodes, out v1, out v2);
                            if (m > 0)
                            {
                                switch (v1)
                                {
                                    // The absorb-time packet opens a record stamped with the
                                    // current sample count, the following codes fill it, and
                                    // add-humidity appends it to the block. A code that arrives
                                    // before any opening packet writes into the record left over
                                    // from before.
                                    case FF_ID_STATE_ABSORBTIME:
                                        breathInfo = new V3Breath();
                                        breathInfo.V3Start = p;
                                        breathInfo.V3iInsp = v2;
                                        break;
                                    case FF_ID_STATE_CALLTIME:
                                        breathInfo.V3iExp = v2;
                                        break;
                                    case FF_ID_STATE_TV:
                                        breathInfo.V3TV = v2;
                                        break;
                                    case FF_ID_STATE_LEAKAGE:
                                        breathInfo.V3Leakage = v2;
                                        break;
                                    case FF_ID_STATE_FREQUENCY:
                                        breathInfo.V3BPM = v2;
                                        break;
                                    case FF_ID_STATE_QTEM:
                                        breathInfo.V3qTem = v2;
                                        break;
                                    case FF_ID_STATE_QHUM:
                                        breathInfo.V3qHum = v2;
                                        break;
                                    case FF_ID_STATE_GHUM:
                                        breathInfo.V3gHum = v2;
                                        break;
                                    case FF_ID_STATE_ADDHUM:
                                        breathInfo.V3AddHum = v2;
                                        blockinfo.v3Breath.Add(breathInfo);
                                        break;
                                    default:
                                        break;
                                }

                            }
                            #endregion
                            break;
                        case FF_ID_SPO:
                            #region SPO
                            DecodeSPO(cmdCodes, out v1, out v2);
                            if (m > 0)
                            {
                                switch (v1)
                                {
                                    // tempOximeter is replaced only by a state packet, or by a
                                    // power packet while its Start is 0. A power packet with a
                                    // nonzero Start files the current record with the block.
                                    case FF_ID_SPO_VER:
                                        tempOximeter.Ver = v2;
                                        break;
                                    case FF_ID_SPO_POWER:
                                        tempOximeter.Power = v2;
                                        if (tempOximeter.Start == 0)
                                        {
                                            tempOximeter = new Oximeter();
                                            tempOximeter.PulseLineList = new List<float>();
                                            
                                        }
                                        else
                                        {
                                            blockinfo.OximeterList.Add(tempOximeter);
                                        }
                                        break;
                                    case FF_ID_SPO_REDBRIGHTNESS:
                                        break;
                                    case FF_ID_SPO_IRLED:
                                        break;
                                    case FF_ID_SPO_STATE:
                                        tempOximeter = new Oximeter();
                                        tempOximeter.PulseLineList = new List<float>();
                                        tempOximeter.Start = p;
                                        break;
                                    case FF_ID_SPO_SPO2:
                                        tempOximeter.SpO2 = v2;
                                        break;
                                    case FF_ID_SPO_PLUSE:
                                        tempOximeter.Pulse = v2;
                                        break;
                                    case FF_ID_SPO_PORTINTO:
                                        tempOximeter.SpO2Reperfusio = v2;
                                        break;
                                    // Each waveform packet appends one point to the open record's
                                    // pulse line.
                                    case FF_ID_SPO_PLUSELINE:
                                        tempOximeter.PulseLineList.Add(v2);
                                        break;
                                    default:
                                        break;
                                }


                            }
                            #endregion
                            break;
                        default:

                            break;
                    }
                }
            }
            // Stores the open block back, as the 10 Hz reader does.
            if (blockinfo.ID > 0)
            {
                BlockList[m - 1] = blockinfo;
            }
            }
            catch (Exception)
            {
                // On failure the stream is released and the final store-back is skipped; whatever
                // BlockList already holds is still processed.
                if(sfStream!=null)
                {
                    sfStream.Dispose();
                }
            }
            if (sfStream != null)
            {
                sfStream.Close();
            }
            // 表示前面一部分没有时间信息，则可以用后一部分的时间来初始化以前的空白部分。
            V3InitBlankBlock();

            AnalysisData(0);
        }

        /// <summary>
        /// Creates a block with the given ID, a start taken from time, and empty lists for every
        /// sample and record type, so later Add calls from either reader find their lists. The end
        /// fields other than iEndSec keep their defaults.
        /// </summary>
        TBlockInfo InitBlock(int BlockNum , DateTime time)
        {
            TBlockInfo blockinfo = new TBlockInfo();
            blockinfo.ID = BlockNum;
            blockinfo.iStartYear = time.Year;
            blockinfo.iStartMon = time.Month;
            blockinfo.iStartDay = time.Day;
            blockinfo.iStartHour = time.Hour;
            blockinfo.iStartMinute = time.Minute;
            blockinfo.iStartSec = time.Second;
            blockinfo.iEndSec = 0;
            blockinfo.PressList = new List<float>();
            blockinfo.FlowList = new List<float>();
            blockinfo.FlowBaseList = new List<float>();
            blockinfo.PCList = new List<float>();
            blockinfo.v3Breath = new List<V3Breath>();
            blockinfo.v3Event = new List<TEvent>();
            blockinfo.iModelList = new List<int>();
            blockinfo.OximeterList = new List<Oximeter>();
            return blockinfo;
        }
        /// <summary>
        /// Dates each V3 blank block the same way as InitBlankBlock, but with 3,000-sample pages at
        /// 100 Hz and no zero fill. V3 blanks therefore hold no samples and take no space in the
        /// drawing arrays. Example: 10,500 samples give 3 whole pages, so the gap starts 90 s after
        /// the earlier block's start.
        /// </summary>
        private void V3InitBlankBlock()
        {
            TBlockInfo blockinfo;
            TBlockInfo blockinfo1;
            TBlockInfo blockinfo2;
            DateTime dt;
            DateTime dt_start;
            for (int j = 0; j < BlockList.Count; j++)
            {
                blockinfo = BlockList[j];
                if (blockinfo.ID == BlankID)
                {
                    blockinfo1 = BlockList[j - 1];
                    blockinfo2 = BlockList[j + 1];

                    if (blockinfo1.iStartHour == 0 && blockinfo1.iEndHour == 0
                        || blockinfo2.iEndHour == 0 && blockinfo2.iStartHour == 0)
                    {
                        continue;
                    }

                    dt = new DateTime(blockinfo1.iStartYear, blockinfo1.iStartMon, blockinfo1.iStartDay, blockinfo1.iStartHour, blockinfo1.iStartMinute, blockinfo1.iStartSec);
                    DateTime dtend = dt.AddSeconds(blockinfo1.PressList.Count / 3000 * 30);

                    dt_start = new DateTime(blockinfo2.iStartYear, blockinfo2.iStartMon, blockinfo2.iStartDay, blockinfo2.iStartHour, blockinfo2.iStartMinute, blockinfo2.iStartSec);
                    
                    if (DateTime.Compare(dtend, dt_start) > 0)
                    {
                        DateTime temp = dtend;
                        dtend = dt_start;
                        dt_start = temp;
                    }
                    blockinfo.iStartYear = dtend.Year;
                    blockinfo.iStartMon = dtend.Month;
                    blockinfo.iStartDay = dtend.Day;
                    blockinfo.iStartHour = dtend.Hour;
                    blockinfo.iStartMinute = dtend.Minute;
                    blockinfo.iStartSec = dtend.Second;

                    blockinfo.iEndYear = dt_start.Year;
                    blockinfo.iEndMon = dt_start.Month;
                    blockinfo.iEndDay = dt_start.Day;
                    blockinfo.iEndHour = dt_start.Hour;
                    blockinfo.iEndMinute = dt_start.Minute;
                    blockinfo.iEndSec = dt_start.Second;

                    BlockList[j] = blockinfo;
                }
            }
        }

        /// <summary>
        /// Rebuilds V3BreathList from the blocks' state records and skips the first and last record
        /// of each block, so a block with fewer than three records adds nothing. Each kept record
        /// takes V3Start from the record before it and V3NextxTime from the next record's
        /// inspiratory time. For section 0 the starts stay whole-recording indexes; for another
        /// section only ShowBlockInfo's records are used.
        /// </summary>
        void CalV3Breath(int section)
        {
            V3BreathList = new List<V3Breath>();
            TBlockInfo blockinfo;
            V3Breath breath;
            int offset =0;
            if(section == 0)
            {
                for (int j = 0; j < BlockList.Count; j++)
                {
                    blockinfo = BlockList[j];
                    for (int k = 1; k < blockinfo.v3Breath.Count-1; k++)
                    {
                         breath = blockinfo.v3Breath[k];
                         breath.V3Start = blockinfo.v3Breath[k - 1].V3Start;
                        if(k< blockinfo.v3Breath.Count - 1)
                        {
                            breath.V3NextxTime = blockinfo.v3Breath[k + 1].V3iInsp;
                        }
                        V3BreathList.Add(breath);
                    }
                }
            }
            else
            {
                // getMax has already set ShowBlockInfo to the block with this ID at the start of
                // AnalysisData(int).
                blockinfo = ShowBlockInfo;
                for (int j = 0; j < BlockList.Count; j++)
                {
                    if (BlockList[j].ID ==  section)
                    {
                        break;
                    }
                    // The offset is the sample count of every block before this one, which turns
                    // whole-recording starts into block-relative ones.
                    offset += BlockList[j].PressList.Count;
                }
                for (int k = 1; k < blockinfo.v3Breath.Count - 1; k++)
                {
                    breath = blockinfo.v3Breath[k];
                    breath.V3Start = blockinfo.v3Breath[k - 1].V3Start - offset;
                    if (k < blockinfo.v3Breath.Count - 1)
                    {
                        breath.V3NextxTime = blockinfo.v3Breath[k + 1].V3iInsp;
                    }
                    V3BreathList.Add(breath);
                }

            }
        }
        /// <summary>
        /// For section 0, copies every block's apnea events into EventList as OSA events tagged
        /// with their block ID; for any other section EventList starts empty. HI events from
        /// CalculationHI are then appended, so V3BreathList has to be built first.
        /// </summary>
        void CalV3Events(int section)
        {
            EventList = new List<TEvent>();
            if(section == 0)
            {
                TBlockInfo blockinfo;
                TEvent evt;
                for (int j = 0; j < BlockList.Count; j++)
                {
                    blockinfo = BlockList[j];
                    for (int k = 0; k < blockinfo.v3Event.Count; k++)
                    {
                        evt = blockinfo.v3Event[k];
                        evt.BlockID = (Byte)blockinfo.ID;
                        evt.iType = ET_OSA;
                        EventList.Add(evt);
                    }
                }
            }
            
            CalculationHI();
        }

        /// <summary>
        /// Creates the event file anew with FileMode.Create, appends each event without reloading,
        /// then reloads once. The EventFile stays in evsFile for later edits.
        /// </summary>
        void AddEventToFile(string filePath , List<TEvent> evEvents)
        {
            evsFile = new EventFile(filePath, FileMode.Create);
            foreach (TEvent evt in evEvents)
            {
                evsFile.AppendEventWithOutReload(evt);
            }
            evsFile.ReloadEvents();
        }
        #region 事件配置文件操作
        /// <summary>
        /// These editing methods forward to evsFile, so AnalysisData(int) must have opened or
        /// created it before any of them is called.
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
        /// Builds an event. len must fit in 16 bits and type and blockId in 8 bits for the stored
        /// values to equal the arguments.
        /// </summary>
        public TEvent CreateEvent(int start, int len, int type,Byte iValidation ,int blockId)
        {
            return new TEvent { iStart = start, iLen = (UInt16)len, iType = (Byte)type, iValidation = iValidation, BlockID = (Byte)blockId };
        }
        #endregion


        /// <summary>
        /// Sorts a copy of the values and returns the element at index Length × percentile / 100,
        /// cast to int. Example: 10 values give index 9, the largest, for percentile 90, and index
        /// 5 for 50. Callers pass only 50, 90 or 95, and only non-empty sequences, so the index
        /// stays inside the array.
        /// </summary>
        public static int Percentile(IEnumerable<float> seq, int percentile)
        {
            float[] data = seq.ToArray();
            Array.Sort(data);
            return (int)data[data.Length * percentile / 100];
        }

        #region V3的AI计算
        /// <summary>
        /// Counts OSA, CSA, HI and ODI events in EventList and turns them into per-hour rates. No
        /// other type is counted, so the snore and flat counts stay 0 on this path.
        /// </summary>
        public  void GetV3AI()
        {
            mAI = 0;
            mOSAIndex = 0;
            mCSAIndex = 0;
            mSnoreIndex = 0;
            mFlatIndex = 0;
            mODIIndex = 0;
            mAHI = 0;
            mHI = 0;
            mOSACount = 0;
            mCSACount = 0;
            mSnoreCount = 0;
            mFlatCount = 0;
            mHICount = 0;
            mODICount = 0;

            for (int i = 0; i < EventList.Count; i++)
            {
                switch(EventList[i].iType)
                {
                    case ET_OSA:
                        mOSACount++;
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
            if (mDuration > 0)
            {
                // Hours at 100 samples per second over the padded drawing length. Example: 360,000
                // samples give 1 h, so 4 OSA, 2 CSA and 6 HI events give an AHI of 12.0 and an AI
                // of 6.0.
                double h = (DrawPressList.Length / 100.0 / 3600);
                mAHI = Math.Round( (mOSACount +mCSACount+mHICount)  / h,1);
                mAI = Math.Round((mOSACount + mCSACount) / h, 1);
                mHI = Math.Round(mHICount / h, 1);
                mOSAIndex = Math.Round(mOSACount / h, 1);
                mCSAIndex = Math.Round(mCSACount / h, 1);
                // The ODI rate is timed by the pulse line instead, and only when it has points.
                if(DrawPulseLineList.Count>0)
                {
                    h = (DrawPulseLineList.Count / 100.0 / 3600);
                    mODIIndex = Math.Round(mODICount / h, 1);
                }
            }
        }
        /// <summary>
        /// Adds HI events from V3BreathList. A breath whose TV falls by more than 30% and less than
        /// 70% from the one before opens a candidate, and a later rise within the same bounds
        /// closes it. The candidate becomes an event only if it spans more than 9.5 s. The search
        /// stops at the first qualifying rise, or once the scanned breath starts more than 25 s
        /// after the opening one. Example: TV 500 then 300 is a 40% fall.
        /// </summary>
        void CalculationHI()
        {
            V3Breath breath;
            TEvent evt;
            int v1;
            int v2;
            for (int j = 0; j < V3BreathList.Count-1; j++)
            {
                breath = V3BreathList[j] ;
                v1 = V3BreathList[j].V3TV;
                v2 = V3BreathList[j + 1].V3TV;
                // The fall is relative to the earlier breath. A TV of 0 makes the ratio infinite
                // or NaN, which fails both bounds.
                double fall =  (v1 -v2)*1.0/v1*100;        // 判断小的潮气量
                if (fall>30 &&  fall < 70)
                {
                    evt = new TEvent();
                    evt.iStart = V3BreathList[j+1].V3Start;
                    for (int m = j+1; m < V3BreathList.Count - 1; m++)
                    {
                        v1 = V3BreathList[m].V3TV;
                        v2 = V3BreathList[m + 1].V3TV;
                        // The rise is relative to the later, larger breath, so 300 then 500 is a
                        // 40% rise and a doubling is 50%.
                        double rise = (v2 - v1) * 1.0 / v2 * 100;        // 判断大的潮气量
                        if(rise>30 && rise<70)
                        {
                            int len = V3BreathList[m].V3Start - evt.iStart;
                            // len must be over 950 samples, which is 9.5 s at 100 Hz. For example,
                            // 999 samples give 9.99, which passes the test.
                            if ((len / 100.0) > 9.5)
                            {
                                evt.iLen = (UInt16)len;
                                evt.iType = ET_HI;
                                // The block is the first GetFlowBlock entry whose cumulative
                                // sample end lies above the event start.
                                evt.BlockID = (Byte)GetFlowBlock().First(T => T.Value > evt.iStart).Key;
                                EventList.Add(evt);
                                // Resuming the outer loop after the closing breath keeps HI events
                                // from overlapping.
                                j = m;
                            }                                    
                            break;
                        }
                            
                        // Integer division by 100 means the scan stops once the start gap reaches
                        // 2,600 samples, which is 26 s at 100 Hz.
                        if((V3BreathList[m].V3Start-breath.V3Start)/100 > 25)
                        {                            
                            break;
                        }
                            
                    }

                }    
            }
        }
        #endregion

        /// <summary>
        /// Builds the drawing arrays and every derived result, either for section 0 (all blocks in
        /// order) or for the block whose ID equals section. The steps run in a fixed order: arrays
        /// and the pressure histogram, then breaths, then events from the EVT file or fresh
        /// detection, then statistics, indexes and mask state. Each call replaces the previous
        /// section's results.
        /// </summary>
        public void AnalysisData(int section)
        {
            // For a nonzero section, getMax also sets ShowBlockInfo.
            int dataCount = getMax(section);
            
            // 画波形的点
            DrawPressList = new float[dataCount];
            DrawFlowList = new float[dataCount];
            if (isDetailsView)
            {
                DrawPCList = new float[dataCount];
                DrawLineColorList = new int[dataCount];
            }
            // Smoothed flow and baseline arrays exist only on the 10 Hz path; V3 blocks carry
            // none.
            if (HZ == 10)
            {
                Flow_f = new float[dataCount];
                FlowBase_f = new float[dataCount];
                DrawFlowBaseList = new float[dataCount];
            }

            int pressCount = 0;
            int pcCount = 0;
            int minVCount = 0;
            int flowBaseCount = 0;
            int flowCount = 0;

            // Blocks are laid end to end, blanks included, so a block's first sample sits at the
            // summed lengths of the blocks before it. Each kind of list keeps its own counter
            // because the lists can differ in length.
            if (section == 0)
            {
                if (BlockList.Count>0)
                {

                    TBlockInfo tblockinfo;
                    for (int j = 0; j < BlockList.Count; j++)
                    {
                        tblockinfo = BlockList[j];
                        if (tblockinfo.PressList.Count > 0)
                        {
                            tblockinfo.PressList.CopyTo(DrawPressList, pressCount);
                            pressCount += tblockinfo.PressList.Count;
                        }
                        if (tblockinfo.FlowList.Count > 0)
                        {
                            tblockinfo.FlowList.CopyTo(DrawFlowList, flowCount);
                            if (tblockinfo.Flow_f != null)
                            {
                                tblockinfo.Flow_f.CopyTo(Flow_f, flowCount);
                            }
                            flowCount += tblockinfo.FlowList.Count;
                        }
                        // V3 blocks never fill FlowBaseList, so this guard also keeps the
                        // unallocated baseline arrays out of the 100 Hz path.
                        if (tblockinfo.FlowBaseList.Count > 0)
                        {
                            tblockinfo.FlowBaseList.CopyTo(DrawFlowBaseList, flowBaseCount);
                            tblockinfo.FlowBase_f.CopyTo(FlowBase_f, flowBaseCount);
                            flowBaseCount += tblockinfo.FlowBaseList.Count;
                        }
                        if (isDetailsView)
                        {
                            // Blocks opened by a date packet in the 10 Hz reader have no PCList or
                            // iModelList, hence the null checks.
                            if (tblockinfo.PCList != null)
                            {
                                if (tblockinfo.PCList.Count > 0)
                                {
                                    tblockinfo.PCList.CopyTo(DrawPCList, pcCount);
                                    pcCount += tblockinfo.PCList.Count;
                                }
                            }
                            if (tblockinfo.iModelList != null)
                            {
                                if (tblockinfo.iModelList.Count > 0)
                                {
                                    tblockinfo.iModelList.CopyTo(DrawLineColorList, minVCount);
                                    minVCount += tblockinfo.iModelList.Count;
                                }
                            }
                        }
                    }

                }
                if (BlockList.Count >0)
                {
                    // Section 0 shows the first block's settings.
                    ShowBlockInfo = BlockList[0];
                }

                // CalPress rebuilds the histograms from the recorded samples, not the page padding,
                // and CalIsnpExp rebuilds BreathList before the events and statistics below read it.
                CalPress(DrawPressList.Take(pressCount).ToArray());
                if (HZ == 10)
                    CalIsnpExp(DrawFlowList.ToArray(), Flow_f.ToArray(), FlowBase_f.ToArray());


                // Example at 10 Hz: 1,500 samples give 5 pages and an end time 150 s after the
                // start.
                FPageCount = dataCount / (30 * HZ);
                // This needs at least one block, and its start must form a valid date and time for
                // the DateTime constructor.
                startTime = new DateTime(
                    BlockList[0].iStartYear,
                    BlockList[0].iStartMon,
                    BlockList[0].iStartDay,
                    BlockList[0].iStartHour,
                    BlockList[0].iStartMinute,
                    BlockList[0].iStartSec
                    );
                endTime = startTime.AddSeconds(FPageCount * 30);
            }
            else
            {
                // Find returns the block with this ID, so section must name an existing block.
                ShowBlockInfo = BlockList.Find(T => T.ID == section);

                // For a single block, breath indexes are block-relative, matching the drawing
                // arrays, which start at the block's first sample.
                CalPress(ShowBlockInfo.PressList.ToArray());
                if (HZ == 10)
                    CalIsnpExp(ShowBlockInfo.FlowList.ToArray(), ShowBlockInfo.Flow_f, ShowBlockInfo.FlowBase_f);

                ShowBlockInfo.PressList.CopyTo(DrawPressList, 0);
                ShowBlockInfo.FlowList.CopyTo(DrawFlowList, 0);
                if (ShowBlockInfo.FlowBaseList.Count > 0)
                {
                    ShowBlockInfo.FlowBaseList.CopyTo(DrawFlowBaseList, 0);
                }
                if (isDetailsView && ShowBlockInfo.PCList!=null)
                {
                    ShowBlockInfo.PCList.CopyTo(DrawPCList, 0);
                }
                if(isDetailsView && ShowBlockInfo.iModelList != null)
                {
                    ShowBlockInfo.iModelList.CopyTo(DrawLineColorList, 0);
                }


                FPageCount = dataCount / (30 * HZ);
                startTime = new DateTime(
                    ShowBlockInfo.iStartYear,
                    ShowBlockInfo.iStartMon,
                    ShowBlockInfo.iStartDay,
                    ShowBlockInfo.iStartHour,
                    ShowBlockInfo.iStartMinute,
                    ShowBlockInfo.iStartSec
                    );
                endTime = startTime.AddSeconds(FPageCount * 30);
            }



            // This is the padded length, so it includes the zero samples that fill out the last
            // page.
            mDuration = DrawPressList.Length;
            if (HZ == 10)
            {

                // Events live beside the source file with the extension changed to EVT. Whether
                // that file exists decides between reading stored events and detecting new ones.
                string evFile = Path.ChangeExtension(sfFilePath, "EVT");
                if (File.Exists(evFile))
                {
                    // The first open reads every stored event, whatever the section.
                    if (evsFile == null)
                    {
                        evsFile = new EventFile(evFile, FileMode.Open);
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
                                // The offset counts all samples before this block, blanks
                                // included, since 10 Hz blanks hold zero-filled samples. Example:
                                // earlier blocks of 3,000 and 600 samples give 3,600, so a stored
                                // start of 4,000 becomes 400.
                                int offset = BlockList.TakeWhile(T => T.ID != section).Sum(T => T.PressList.Count);
                                List<TEvent> evEvents = new List<TEvent>();
                                evsFile.FindEvents(section, ref evEvents);

                                if (evEvents != null)
                                {
                                    if (evEvents.Count > 0)
                                    {
                                        TEvent evt;
                                        for (int j = 0; j < evEvents.Count; j++)
                                        {
                                            evt = evEvents[j];
                                            evt.iStart = evt.iStart - offset;
                                            EventList.Add(evt);
                                        }
                                    }
                                }
                        }
                    }
                }
                else
                {
                    
                    // With no EVT file, events are detected from BreathList and written out, which
                    // also sets evsFile.
                    CalEvents(BreathList);
                    AddEventToFile(evFile, EventList);

                }

                // Statistics run after the event list is settled, since GetAI counts EventList.
                GetInspExpPress();
                GetAI(section);

                SetMaskState();
            }

            //抓取潮氣偏小多數判據
            if (HZ == 100)
            {
                // V3 breaths must exist before the event steps: CalV3Events feeds CalculationHI
                // from them, and the loop below snaps events to them.
                CalV3Breath(section);
                string evFile = Path.ChangeExtension(sfFilePath, "EVT");
                if (File.Exists(evFile))
                {
                    if (evsFile == null)
                    {
                        evsFile = new EventFile(evFile, FileMode.Open);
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

                            // V3 blank blocks hold no samples, so whether they are included in
                            // this sum does not change the offset.
                            offset = BlockList.Where(T => T.ID < section).Sum(T => T.PressList.Count);
                            List<TEvent> evEvents = new List<TEvent>();
                            evsFile.FindEvents(section, ref evEvents);
                            if (evEvents != null)
                            {
                                if (evEvents.Count > 0)
                                {
                                    TEvent evt;
                                    for (int j = 0; j < evEvents.Count; j++)
                                    {
                                        evt = evEvents[j];
                                        // Stored V3 events use whole-recording sample indexes and
                                        // are shifted into the section's own indexes, as in the
                                        // 10 Hz branch above.
                                        evt.iStart = evt.iStart - offset;
                                        EventList.Add(evt);
                                    }
                                }

                            }                                                   
                        }
                    }
                }
                else
                {
                    CalV3Events(section);
                    AddEventToFile(evFile, EventList);
                }
                int sc = 0;
                // Automatic OSA and CSA events are moved to the end of the inspiration of the
                // breath just before the first breath that starts after them, and stretched to
                // that next breath's start. Example: a previous breath at 5,000 with V3iInsp 12
                // gives a start of 5,120; a next breath at 5,800 gives a length of 680. Only
                // EventList changes; the EVT file keeps the stored positions.
                for (int j = EventList.Count - 1; j > -1; j--)
                {
                    sc = 0;
                    TEvent evt = EventList[j];
                    if ((evt.iType == ET_OSA || evt.iType == ET_CSA) && evt.iValidation == (byte)ValEvtEnum.VAL_EVT_AUTO)
                    {
                        sc = V3BreathList.FindIndex(v => v.V3Start > evt.iStart);
                        // sc is -1 when no breath starts after the event and 0 when the first
                        // breath does; in both cases the event stays as it is.
                        if (sc > 0)
                        {
                            evt.iStart = V3BreathList[sc-1].V3Start + (int)(V3BreathList[sc - 1].V3iInsp * HZ / 10.0);
                            evt.iLen = (UInt16)(V3BreathList[sc].V3Start - evt.iStart);
                            EventList[j] = evt;
                        }
                    }
                }

                // Statistics come after the adjustment, so counts and rates see the final event
                // list.
                GetV3InspExpPress();
                GetV3AI();
                // Oximeter data are rebuilt only in the details view.
                if (isDetailsView)
                {
                    CalOximeter(section);
                }
               

                SetV3MaskState();
            }
        }

        /// <summary>
        /// Fills the breath and pressure statistics from BreathList and DrawPressList. Each breath
        /// adds its TV, leak, BPM × 10, BPM × TV and an I:E value. Its pressure samples from iInsp
        /// onward count as inspiratory before iExp and expiratory from iExp on. If there is no
        /// inspiratory or no expiratory sample, the method returns early and every statistic keeps
        /// its old value.
        /// </summary>
        private void GetInspExpPress()
        {
            TBreath breath;
            List<float> insp = new List<float>();
            List<float> exp = new List<float>();
            List<float> tv = new List<float>();
            List<float> leak = new List<float>();
            List<float> bpm = new List<float>();
            List<float> mv = new List<float>();
            List<float> ie = new List<float>();

            for (int i = 0 , start = 0; i < BreathList.Count; i++)
            {
                breath = BreathList[i];
                tv.Add(breath.iTV);
                leak.Add(breath.iLeak);
                bpm.Add(breath.iBPM*10);
                mv.Add(breath.iBPM * breath.iTV);
                // Expiration time over inspiration time, times 10. Example: iInsp 100, iExp 130
                // and iNextInsp 190 give 60 / 30 × 10 = 20.
                double tieValue = (breath.iNextInsp - breath.iExp)*1.0 / (breath.iExp - breath.iInsp) * 10;
                ie.Add((float)tieValue);
                // At HZ 10 the factor is 1, so the window ends at iNextInsp; it is then clipped to
                // the array length.
                start = breath.iNextInsp * HZ / 10;

                start = (start > DrawPressList.Length) ? DrawPressList.Length :  start;

                for (int j = breath.iInsp; j < start; j++)
                {
                    if(j<breath.iExp)
                    {
                        insp.Add(DrawPressList[j]);
                    }
                    else
                    {
                        exp.Add(DrawPressList[j]);
                    }
                }
            }

            if (insp.Count == 0 || exp.Count == 0)
            {
                return;
            }

            InspPresAvg = (int)insp.Average(t => t);
            InspPresMax = (int)insp.Max(t => t);
            ExpPresAvg = (int)exp.Average(t => t);
            ExpPresMin = (int)exp.Min(t => t);
            InspPresP90 = Percentile(insp, 90);
            ExpPresP90 = Percentile(exp, 90);

            LeakageMax = (int)leak.Max(t => t);
            TV_Max = (int)tv.Max(t => t);
            MVV_Max = (int)mv.Max(t => t);
            BPM_Max = (int)bpm.Max(t => t);
            IE_Max = (int)ie.Max(t => t);

            LeakageAvg = (int)leak.Average(t => t);
            TV_Avg = (int)tv.Average(t => t);
            MVV_Avg = (int)mv.Average(t => t);
            BPM_Avg = (int)bpm.Average(t => t);
            IE_Avg = (int)ie.Average(t => t);

            LeakageP50 = Percentile(leak, 50);
            TV_P50 = Percentile(tv, 50);
            MVV_P50 = Percentile(mv, 50);
            BPM_P50= Percentile(bpm, 50);
            IE_P50 = Percentile(ie, 50);

            LeakageP90 = Percentile(leak, 90);
            TV_P90 = Percentile(tv, 90);
            MVV_P90 = Percentile(mv, 90);
            BPM_P90 = Percentile(bpm, 90);
            IE_P90 = Percentile(ie, 90);

            LeakageP95 = Percentile(leak, 95);
            TV_P95 = Percentile(tv, 95);
            MVV_P95 = Percentile(mv, 95);
            BPM_P95 = Percentile(bpm, 95);
            IE_P95 = Percentile(ie, 95);
        }

        /// <summary>
        /// V3 counterpart of GetInspExpPress over V3BreathList. A breath's window runs from V3Start
        /// for (V3iInsp + V3iExp) × HZ / 10 samples, and samples below V3Start + V3iInsp × HZ / 10
        /// + 10 count as inspiratory. Example at 100 Hz: V3Start 1,000, V3iInsp 12 and V3iExp 20
        /// give samples 1,000 to 1,319, inspiratory below 1,130. InspPresP90 and ExpPresP90 are not
        /// set here.
        /// </summary>
        private void GetV3InspExpPress()
        {
            V3Breath breath;
            List<float> tv = new List<float>();
            List<float> leak = new List<float>();
            List<float> bpm = new List<float>();
            List<float> mv = new List<float>();
            List<float> ie = new List<float>();
            float num = 0;
            int count = 0;
            InspPresAvg = 0;
            InspPresMax = 0;

            float numEx = 0;
            int countEx = 0;
            ExpPresAvg = 0;
            // The minimum starts at 200 and only positive samples can lower it, so zero padding
            // never counts as the minimum.
            ExpPresMin = 200;

            for (int i = 0, start = 0; i < V3BreathList.Count; i++)
            {
                breath = V3BreathList[i];
                tv.Add(breath.V3TV);
                leak.Add(breath.V3Leakage);
                bpm.Add(breath.V3BPM);
                // Here MV is BPM × TV / 10, and BPM is not multiplied by 10 as it is on the 10 Hz
                // path.
                mv.Add(breath.V3BPM * breath.V3TV / 10);
                double tieValue = (breath.V3iExp) * 1.0 / (breath.V3iInsp) * 10;
                ie.Add((float)tieValue);
                start = (int)(breath.V3Start + (breath.V3iInsp + breath.V3iExp) * (HZ / 10.0));

                start = (start > DrawPressList.Length) ? DrawPressList.Length : start;

                for (int j = breath.V3Start; j < start; j++)
                {
                    if (j < breath.V3Start + breath.V3iInsp * (HZ / 10.0) + 10)
                    {
                        num += DrawPressList[j];
                        count++;
                        if (DrawPressList[j] > InspPresMax)
                        {
                            InspPresMax = (int)DrawPressList[j];
                        }
                    }
                    else
                    {
                        numEx += DrawPressList[j];
                        countEx++;
                        if (DrawPressList[j] > 0)
                        {
                            if (DrawPressList[j] < ExpPresMin)
                            {
                                ExpPresMin = (int)DrawPressList[j];
                            }
                        }
                    }
                }
            }
            if (tv.Count == 0)
            {
                return;
            }
            InspPresAvg = (int)(num / count);
            ExpPresAvg = (int)(numEx / countEx);

            LeakageMax = (int)leak.Max(t => t);
            TV_Max = (int)tv.Max(t => t);
            MVV_Max = (int)mv.Max(t => t);
            BPM_Max = (int)bpm.Max(t => t);
            IE_Max = (int)ie.Max(t => t);

            LeakageAvg = (int)leak.Average(t => t);
            TV_Avg = (int)tv.Average(t => t);
            MVV_Avg = (int)mv.Average(t => t);
            BPM_Avg = (int)bpm.Average(t => t);
            IE_Avg = (int)ie.Average(t => t);

            LeakageP50 = Percentile(leak, 50);
            TV_P50 = Percentile(tv, 50);
            MVV_P50 = Percentile(mv, 50);
            BPM_P50 = Percentile(bpm, 50);
            IE_P50 = Percentile(ie, 50);

            LeakageP90 = Percentile(leak, 90);
            TV_P90 = Percentile(tv, 90);
            MVV_P90 = Percentile(mv, 90);
            BPM_P90 = Percentile(bpm, 90);
            IE_P90 = Percentile(ie, 90);

            LeakageP95 = Percentile(leak, 95);
            TV_P95 = Percentile(tv, 95);
            MVV_P95 = Percentile(mv, 95);
            BPM_P95 = Percentile(bpm, 95);
            IE_P95 = Percentile(ie, 95);
        }

        /// <summary>
        /// Returns the longest sample list in scope, rounded up to whole 30-second pages, and sets
        /// ShowBlockInfo for a nonzero section. Example at 10 Hz: 1,234 samples leave 34 over a
        /// 300-sample page, so 1,500 is returned; 0 samples return 0.
        /// </summary>
        public int getMax(int section)
        {
            int pressMax = 0;
            int pressCount = 0;
            int pcCount = 0;
            int minVCount = 0;
            int flowBaseCount = 0;
            int flowCount = 0;

            if (section == 0)
            {
                pressCount = BlockList.Sum(T => T.PressList.Count);
                flowBaseCount = BlockList.Sum(T => T.FlowBaseList.Count);
                flowCount = BlockList.Sum(T => T.FlowList.Count);
                if (HZ == 100)
                {
                    // Only V3 blocks are sure to have a PCList, so the PC count is read only at
                    // 100 Hz.
                    pcCount = BlockList.Sum(T => T.PCList.Count);
                }
            }
            else
            {

                ShowBlockInfo = BlockList.Find(T => T.ID == section);
                pressCount = ShowBlockInfo.PressList.Count;
                flowBaseCount = ShowBlockInfo.FlowBaseList.Count;
                flowCount = ShowBlockInfo.FlowList.Count;
                if (HZ == 100)
                {
                    pcCount = ShowBlockInfo.PCList.Count;
                }
            }
            if (pressMax < pressCount)
                pressMax = pressCount;
            if (pressMax < pcCount)
                pressMax = pcCount;
            if (pressMax < minVCount)
                pressMax = minVCount;
            if (pressMax < flowBaseCount)
                pressMax = flowBaseCount;
            if (pressMax < flowCount)
                pressMax = flowCount;

            int m = pressMax % (30 * HZ);
            if (m != 0)
            {
                pressMax = pressMax + 30 * HZ - m;
            }

            return pressMax;
        }
        /// <summary>
        /// 血氧波形处理
        /// </summary>
        /// <param name="section"></param>
        public void CalOximeter(int section)
        {
            int offset = 0;
            OximeterList = new List<Oximeter>();
            DrawPulseLineList = new List<float>();
            if (section == 0)
            {
                for (int j = 0; j < BlockList.Count; j++)
                {
                    TBlockInfo tblockinfo = BlockList[j];
                    for (int k = 0; k < tblockinfo.OximeterList.Count; k++)
                    {
                        if(DrawPulseLineList.Count == 0)
                        {
                            // This sets only the capacity; the count stays 0 until points are
                            // added.
                            DrawPulseLineList = new List<float>(DrawPressList.Length);
                        }
                        Oximeter oximeter = tblockinfo.OximeterList[k];
                        // If the pulse line lags a record's start by more than 100 samples, it is
                        // padded with zeros up to that start. The record's waveform points are
                        // then appended right after the existing ones.
                        if (DrawPulseLineList.Count < oximeter.Start - 100)
                        {
                            // Example: with no points yet and a record at 500, 500 zeros are added
                            // first; a record at 80 gets none, since 0 is not below -20.
                            float[] emptyArray = new float[oximeter.Start - DrawPulseLineList.Count];
                            DrawPulseLineList.AddRange(emptyArray);
                        }
                        DrawPulseLineList.AddRange(oximeter.PulseLineList);
                        OximeterList.Add(oximeter);
                    }
                }
            }
            else
            {
                TBlockInfo tblockinfo = ShowBlockInfo;
                for (int j = 0; j < BlockList.Count; j++)
                {
                    if (BlockList[j].ID == section)
                    {
                        break;
                    }
                    offset += BlockList[j].PressList.Count;
                }
                for (int k = 0; k < tblockinfo.OximeterList.Count; k++)
                {
                    if (DrawPulseLineList.Count == 0)
                    {
                        DrawPulseLineList = new List<float>(DrawPressList.Length);
                    }
                    Oximeter oximeter = tblockinfo.OximeterList[k];
                    // Makes the start block-relative, to match the section's drawing arrays.
                    oximeter.Start = tblockinfo.OximeterList[k].Start - offset;
                    if (DrawPulseLineList.Count < oximeter.Start - 100)
                    {
                        float[] emptyArray = new float[oximeter.Start - DrawPulseLineList.Count];
                        DrawPulseLineList.AddRange(emptyArray);
                    }
                    DrawPulseLineList.AddRange(oximeter.PulseLineList);
                    OximeterList.Add(oximeter);
                }

            }
            // A non-empty pulse line is padded to the drawing length so both share one axis; a
            // longer one is left as it is.
            if (DrawPulseLineList.Count < DrawPressList.Length && DrawPulseLineList.Count != 0)
            {
                float[] emptyArray = new float[DrawPressList.Length - DrawPulseLineList.Count];
                DrawPulseLineList.AddRange(emptyArray);
            }
            if(OximeterList.Count == 0)
            {
                return;
            }
            // The maximum covers every record, while the minimum and average count only readings
            // above 0. Example: SpO2 95, 0 and 97 give maximum 97, minimum 95 and an average of
            // 192 / 2 = 96 by integer division.
            PulseMax = OximeterList.Max(t => t.Pulse);
            Spo2Max = OximeterList.Max(t => t.SpO2);
            PulseMin = PulseMax;
            Spo2Min = Spo2Max;
            int sumSpo2 = 0;
            int sumPulse = 0;
            int spocount = 0;
            int pulsecount = 0;
            for (int i = 0; i < OximeterList.Count; i++)
            {
                sumSpo2 += OximeterList[i].SpO2;
                sumPulse += OximeterList[i].Pulse;
                if (OximeterList[i].SpO2 > 0)
                {
                    if (OximeterList[i].SpO2 < Spo2Min)
                    {
                        Spo2Min = OximeterList[i].SpO2;
                    }
                    spocount++;
                }
                if (OximeterList[i].Pulse > 0)
                {
                    if (OximeterList[i].Pulse < PulseMin)
                    {
                        PulseMin = OximeterList[i].Pulse;
                    }
                    pulsecount++;
                }
            }
            // Averages change only when both pulse and SpO2 had at least one positive reading.
            if (pulsecount > 0 && spocount > 0)
            {
                PulseAvg = sumPulse / pulsecount;
                Spo2Avg = sumSpo2 / spocount;
            }
        }
        /// <summary>
        /// Length of the longest drawing array, with DrawPCList included at 100 Hz.
        /// </summary>
        private int getMaxCount()
        {
            int count = DrawPressList.Length;
            if (count < DrawFlowList.Length)
            {
                count = DrawFlowList.Length;
            }
            if (HZ == 100)
            {
                if (count < DrawPCList.Length)
                {
                    count = DrawPCList.Length;
                }
            }
            return count;
        }
        #region 计算漏气状态
        /// <summary>
        /// Counts the breaths whose measured leak exceeds the expected leak at their pressure by
        /// more than 5, and maps their share to one of three states: under 20%, under 40%, or more.
        /// Example: pressure 100 gives 32 expected; an iLeak of 400 gives 40, which is 8 over, so
        /// the breath counts. 25 such breaths out of 100 give maskFitState2. With no breaths the
        /// share is 0.
        /// </summary>
        private void SetMaskState()
        {
            int iBreathCount = BreathList.Count;
            double dError = 0;
            double dPred;
            double dTheo;
            for (int i = 0; i < iBreathCount; i++)
            {
                
                // The pressure at the inspiration onset, scaled by one tenth for the expected-leak
                // formula.
                dTheo = (DrawPressList[BreathList[i].iInsp] / 10.0);
                double drag = getCurLeak(32, dTheo);
                double dleak = (BreathList[i].iLeak / 10.0);             
                if ((dleak - drag) > 5)
                {
                    dError += 1;
                }
            }
            dPred = iBreathCount > 0 ? ((dError / iBreathCount) * 100) : 0;
            if (dPred < 20)
            {
                MaskFitState = "maskFitState1";
            }
            else if (dPred < 40)
            {
                MaskFitState = "maskFitState2";
            }
            else
            {
                MaskFitState = "maskFitState3";
            }
        }

        /// <summary>
        /// Same rule over V3BreathList, using the pressure at each breath's V3Start and V3Leakage
        /// as the measured leak.
        /// </summary>
        private void SetV3MaskState()
        {
            int iBreathCount = V3BreathList.Count;
            double dError = 0;
            double dPred;
            double dTheo;

            for (int i = 0; i < iBreathCount; i++)
            {                
                dTheo = (DrawPressList[V3BreathList[i].V3Start] / 10.0);
                double drag = getCurLeak(32, dTheo);
                double dleak = (V3BreathList[i].V3Leakage / 10.0);
                if ((dleak - drag) > 5)
                {
                    dError += 1;
                }
            }
            dPred = iBreathCount > 0 ? ((dError / iBreathCount) * 100) : 0;
            if (dPred < 20)
            {
                MaskFitState = "maskFitState1";
            }
            else if (dPred < 40)
            {

                MaskFitState = "maskFitState2";
            }
            else
            {
                MaskFitState = "maskFitState3";
            }
        }

        /// <summary>
        /// Expected leak = x × sqrt(p / 10). With x = 32, p = 10 gives 32 × 1 = 32, and p = 40
        /// gives 64.
        /// </summary>
        private double getCurLeak(int x, double p)
        {
            double v = x * Math.Sqrt((p / 10));
            return v;
        }
        #endregion

        /// <summary>
        /// Builds the pressure histogram and limits for the given samples. Bins 0..39 stay empty
        /// because values are clamped up to 40. Each percentile is the first bin whose cumulative
        /// share reaches 500, 900 or 950 per mille. Example: 600 samples at 100 and 400 at 120 give
        /// P50 = 100 and P90 = P95 = 120.
        /// </summary>
        private void CalPress(float[] prList)
        {
            PressBar = new int[301];
            PressCount = new int[301];
            PressAvg = 0;
            PressMin = 300;
            PressMax = 0;
            int count = prList.Count();
            int pres;
            for (int i = 0; i < count; i++)
            {
                pres = (int)prList[i];
                // Values are clamped to 40..300 for the histogram and the limits. The average uses
                // the unclamped values.
                if (pres < 40)
                    pres = 40;
                if (pres > 300)
                    pres = 300;
                PressAvg += (int)prList[i];
                // The first 15 s of samples (150 at 10 Hz) are ignored for the minimum.
                if (pres < PressMin && i > (15 * HZ))
                    PressMin = pres;
                if (pres > PressMax)
                    PressMax = pres;
                PressCount[pres]++;
            }
            PressAvg = (int)Math.Round(PressAvg * 1.0 / count);
            int m = 0;
            PressP50 = 0;
            PressP90 = 0;
            PressP95 = 0;
            for (int j = 0; j <= 300; j++)
            {
                m += PressCount[j];
                // Each bin is rounded on its own, so the per-mille bins need not add up to exactly
                // 1000; PressBar uses the unrounded running total instead.
                PressCount[j] = (int)Math.Round(1000 * PressCount[j] * 1.0 / count);

                PressBar[j] = (int)Math.Round(1000L * m * 1.0 / count);
                if (PressBar[j] >= 500 & PressP50 == 0)
                {
                    PressP50 = j;
                }
                if (PressBar[j] >= 900 & PressP90 == 0)
                {
                    PressP90 = j;
                }
                if (PressBar[j] >= 950 & PressP95 == 0)
                {
                    PressP95 = j;
                }
            }
        }

        /// <summary>
        /// 计算吸气与呼气
        /// </summary>
        /// <param name="fwList">原始数据</param>
        /// <param name="flow_f">低通滤波数据</param>
        /// <param name="flowBase_f">基线数据</param>
        private void CalIsnpExp(float[] fwList , float[] flow_f , float[] flowBase_f)
        {
            // Finds breaths by comparing the smoothed flow with the smoothed baseline raised by 3,
            // one sample on each side of i. Inspiration begins when the sample before lies more
            // than 0.1 below that level and the sample after is at or above it; expiration begins
            // in the opposite case. The phases alternate, starting with inspiration, and the scan
            // covers indexes 10 to Length − 3.
            BreathList = new List<TBreath>();
            float iLeak = 0; ;
            float fwValue = 0;
            float fbValue = 0;
            float fbValueCur = 0;
            bool isIns = false;
            bool isExp = true;
            int iCounter = 0;
            int vSum = 0;
            float flowSum = 0;
            int flowCount = 0;
            // Maps block IDs to cumulative sample ends, so each breath can record its block.
            Dictionary<int, int> blockDic = GetFlowBlock();
            isIns = false;
            isExp = true;
            InspExpList = new float[fwList.Length];
            int losscount = 0;
            for (int i = 10; i < flow_f.Length - 2; i++)
            {
                // iLeak is the smoothed flow just before i, and it is stored as the breath's iLeak
                // at inspiration onset.
                iLeak = flow_f[i - 1];
                fwValue = flow_f[i + 1];
                fbValue = flowBase_f[i - 1] + 3;
                fbValueCur = flowBase_f[i + 1] + 3;
                InspExpList[i] = 0;
                // Zero samples counted since the last closed breath are subtracted from that
                // breath's iNextInsp when the next inspiration closes it.
                if (flow_f[i] == 0)
                {
                    losscount++;
                }
                if (((fbValue - iLeak) > 0.1) && ((fwValue - fbValueCur) >= 0) && (isExp == true))
                {
                    InspExpList[i] = 1;

                    isIns = true;
                    isExp = false;
                    iCounter += 1;

                    // The block is the first dictionary entry whose cumulative end lies above i.
                    BreathList.Add(new TBreath
                    {
                        iInsp = i,
                        iLeak = iLeak,
                        blockId = blockDic.Where(T => blockDic.Values.Any(k => k > i) && T.Value > i).First().Key
                    });

                    // From the second breath on, the previous breath is closed: iNextInsp becomes
                    // i minus the zero count, BPM is 600 over its length in samples, and MV is BPM
                    // × TV. Example: iInsp 200 and iNextInsp 240 give 600 / 40 = 15.
                    if (iCounter > 1)
                    {
                        TBreath tbr = BreathList[iCounter - 2];
                        tbr.iNextInsp = i - losscount;
                        BreathList[iCounter - 2] = tbr;
                        tbr.iBPM = 600.0f / (BreathList[iCounter - 2].iNextInsp - BreathList[iCounter - 2].iInsp);
                        BreathList[iCounter - 2] = tbr;
                        tbr.iMV = BreathList[iCounter - 2].iBPM * BreathList[iCounter - 2].iTV;
                        BreathList[iCounter - 2] = tbr;
                        losscount = 0;
                    }
                }

                // During inspiration, vSum adds the absolute gap between flow and the raised
                // baseline, and the raw flow is summed for its average; outside inspiration all
                // three reset.
                if (isIns)
                {
                    vSum += (int)Math.Abs(Math.Round(iLeak - fbValue));
                    flowSum += fwList[i];
                    flowCount++;
                }
                else
                {
                    vSum = 0;
                    flowSum = 0;
                    flowCount = 0;
                }
                if ((((iLeak - fbValue) > 0.1) && ((fbValueCur - fwValue) > 0.0)) && (isIns == true))
                {
                    InspExpList[i] = 2;

                    isIns = false;
                    isExp = true;
                    if (iCounter <= BreathList.Count)
                    {
                        TBreath tbr = BreathList[iCounter - 1];
                        tbr.iExp = i;

                        // Example: a vSum of 1,000 gives a TV of 200 for DataVer 1 and 500
                        // otherwise.
                        if (DataVer == 1)
                        {
                            tbr.iTV = (int)Math.Round(vSum * 1.0 / 5);
                        }
                        else
                        {
                            tbr.iTV = (int)Math.Round(vSum * 1.0 / 2);
                        }
                        tbr.iIpAvgFlow = flowSum / flowCount;
                        BreathList[iCounter - 1] = tbr;
                    }
                }
            }
                // The last breath has no next inspiration, so it is dropped as the older variant
                // does.
                if (BreathList.Count > 0)
                BreathList.Remove(BreathList[BreathList.Count - 1]);
                // Breaths from index 2 on with a TV of 10 or less are merged into the breath
                // before them: that breath's iNextInsp jumps to the following breath's iInsp, and
                // its BPM is not recomputed. Indexes are handled from last to first so removals do
                // not shift the ones still pending.
                List<int> removeIndex = new List<int>();
                for (int i = 2; i < BreathList.Count; i++)
                {
                    if (BreathList[i].iTV <= 10)
                    {
                        removeIndex.Add(i);
                    }
                }

                int m = removeIndex.Count - 1;
                while (m >= 0)
                {
                    // A breath is merged only when at least two breaths follow it.
                    if (removeIndex[m] + 1 < BreathList.Count - 1)
                    {
                        TBreath tbr = BreathList[removeIndex[m] - 1];
                        tbr.iNextInsp = BreathList[removeIndex[m] + 1].iInsp;
                        BreathList[removeIndex[m] - 1] = tbr;
                        BreathList.Remove(BreathList[removeIndex[m]]);
                    }
                    m--;
                }
        }

        /// <summary>
        /// Same detection over the Flow_f and FlowBase_f fields, without the average inspiratory
        /// flow and without merging small breaths.
        /// </summary>
        private void CalIsnpExp()
        {
            BreathList = new List<TBreath>();
            float iLeak = 0; ;
            float fwValue = 0;
            float fbValue = 0;
            float fbValueCur = 0;
            bool isIns = false;
            bool isExp = true;
            int iCounter = 0;
            int vSum = 0;
            float[] fwList = Flow_f.ToArray();
            float[] fbList = FlowBase_f.ToArray();
            Dictionary<int, int> blockDic = GetFlowBlock();
            InspExpList = new float[fwList.Length];
            int losscount = 0;
            for (int i = 10; i < fwList.Length-2; i++)
            {
                iLeak = fwList[i - 1];
                fwValue = fwList[i + 1];
                fbValue = fbList[i - 1] + 3;
                fbValueCur = fbList[i + 1] + 3;
                InspExpList[i] = 0;
                if (fwList[i] == 0)
                {
                    losscount++;
                }
                if (((fbValue - iLeak) > 0.1) && ((fwValue - fbValueCur) >= 0) && (isExp == true))
                {
                    InspExpList[i] = 1;

                    isIns = true;
                    isExp = false;
                    iCounter += 1;

               
                    BreathList.Add(new TBreath
                    {
                        iInsp = i,
                        iLeak = iLeak,
                        blockId = blockDic.Where(T => blockDic.Values.Any(k => k > i) && T.Value > i).First().Key
                    });

                    if (iCounter > 1)
                    {
                        TBreath tbr = BreathList[iCounter - 2];
                        tbr.iNextInsp = i - losscount;
                        BreathList[iCounter - 2] = tbr;
                        tbr.iBPM = 600.0f / (BreathList[iCounter - 2].iNextInsp - BreathList[iCounter - 2].iInsp);
                        BreathList[iCounter - 2] = tbr;
                        tbr.iMV = BreathList[iCounter - 2].iBPM * BreathList[iCounter - 2].iTV;
                        BreathList[iCounter - 2] = tbr;
                        losscount = 0;
                    }
                }

                if (isIns)
                {
                    vSum += (int)Math.Abs(Math.Round(iLeak - fbValue));
                }
                else
                {
                    vSum = 0;
                }
                if ((((iLeak - fbValue) > 0.1) && ((fbValueCur - fwValue) > 0.0)) && (isIns == true))
                {
                    InspExpList[i] = 2;

                    isIns = false;
                    isExp = true;
                    if (iCounter <= BreathList.Count)
                    {
                        TBreath tbr = BreathList[iCounter - 1];
                        tbr.iExp = i;

                        if (DataVer == 1)
                        {
                            tbr.iTV = (int)Math.Round(vSum * 1.0 / 5);
                        }
                        else
                        {
                            tbr.iTV = (int)Math.Round(vSum * 1.0 / 2);
                        }
                        BreathList[iCounter - 1] = tbr;
                    }
                }
            }
            if (BreathList.Count > 0)
            BreathList.Remove(BreathList[BreathList.Count - 1]);
        }

        /// <summary>
        /// Maps each real block ID to the running sample count at its end, so a sample index
        /// belongs to the first block whose value lies above it. Blank blocks add their samples to
        /// the running count but get no entry, so their samples fall to the next real block.
        /// Example: block 1 with 3,000, a blank with 600 and block 3 with 4,000 give {1: 3,000, 3:
        /// 7,600}, and index 3,200 maps to block 3.
        /// </summary>
        private Dictionary<int, int> GetFlowBlock()
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            for (int i = 0 , count = 0; i < BlockList.Count; i++)
            {
                count += BlockList[i].FlowList.Count;
                if (BlockList[i].ID == BlankID)
                {
                    continue;
                }
                result.Add(BlockList[i].ID , count);
            }
            return result;
        }
        // **********************分析事件***********************
        private void CalEvents(List<TBreath> brList)
        {
            int i;

            EventList = new List<TEvent>();

            for (i = 2; i < brList.Count - 3; i++)
            {
                if (brList[i].iNextInsp - brList[i].iExp >= 100 &
                    brList[i].iNextInsp - brList[i].iExp < 4.95f * 100 &
                    brList[i].iLeak < 70f * 10)
                {
                    TEvent evt = new TEvent();
                    if (brList[i - 1].iTV > brList[i].iTV & brList[i + 1].iTV < brList[i + 2].iTV & (brList[i].iNextInsp - brList[i].iExp) < 1.5f * 100)
                    {
                        evt.iType = ET_CSA;
                    }
                    else
                    {
                        evt.iType = ET_OSA;
                    }                   
                    evt.iStart = brList[i].iExp;
                    evt.iLen = (UInt16)(brList[i + 1].iInsp - evt.iStart);
                    evt.BlockID = (Byte)brList[i].blockId;
                    EventList.Add(evt);
                }
            }
        }

        /// <summary>
        /// 统计分析结果及相关信息
        /// </summary>
        public void GetAI(int section = 0)
        {
            // Counts events by type and sums the OSA and CSA lengths; HI events are not counted
            // here. Rates use the FlowBaseList samples of the non-blank blocks in scope, with
            // 36,000 samples being one hour at 10 Hz. Example: 2 OSA and 1 CSA over 72,000 samples
            // give an AI of 1.5. Only mAI is rounded to one decimal.
            mOSACount = 0;
            mCSACount = 0;
            mSnoreCount = 0;
            mFlatCount = 0;
            mOSAIndex = 0;
            mCSAIndex = 0;
            mSnoreIndex = 0;
            mFlatIndex = 0;
            mMaxSecOSA = 0;
            mAVGSecOSA = 0;
            mSumMinOSA = 0;
            mODICount = 0;
            mODIIndex = 0;

            for (int i = 0 ; i<EventList.Count ; i++)
            {
                switch(EventList[i].iType)
                {
                    case ET_OSA:
                        mOSACount ++;
                        mSumMinOSA +=EventList[i].iLen;
                        if(mMaxSecOSA < EventList[i].iLen)
                        {
                            mMaxSecOSA = EventList[i].iLen;
                        }
                        break;
                    case ET_CSA :
                        mCSACount += 1;
                        mSumMinOSA += EventList[i].iLen;   
                        if(mMaxSecOSA < EventList[i].iLen)
                        {
                            mMaxSecOSA = EventList[i].iLen;
                        }
                        break;
                    case ET_FLAT :
                        mFlatCount += 1;
                        break;
                    case ET_SNORE :
                        mSnoreCount += 1;
                        break;
                    case ET_ODI:
                        mODICount += 1;
                    break;
                    case ET_HI:                    

                        break;
                }
            }
            if (mDuration > 0)
            {
                List<TBlockInfo> flowBlock = BlockList.Where(T => !(T.ID == BlankID) && (section == 0 || T.ID == section)).ToList();
                if(flowBlock!=null && flowBlock.Count > 0)
                {
                    int flowCount = flowBlock.Sum(T => T.FlowBaseList.Count);
                    mAI = Math.Round((mOSACount + mCSACount) * 36000 * 1.0 / flowCount, 1);
                    mOSAIndex = (mOSACount * 36000.0) / flowCount;
                    mCSAIndex = (mCSACount * 36000.0) / flowCount;
                    mFlatIndex = (mFlatCount * 36000.0) / flowCount;
                    mSnoreIndex = (mSnoreCount * 36000.0) / flowCount;
                }
            }
            if ((mOSACount + mCSACount) > 0)
            {
                // Mean event length, rounded; example: lengths 120 and 150 give 135.
                mAVGSecOSA = (int)Math.Round(mSumMinOSA * 1.0 / (mOSACount + mCSACount));
            }
            else
            {
                mAVGSecOSA = 0;
            }
        }
        #region 低通滤波
        /// <summary>
        /// Zero-phase smoothing: a one-pole filter runs forward and then backward, and each output
        /// is (previous output × (100 − FEnd) + sample × FEnd) / 100. A smaller FEnd smooths more,
        /// and starting from the end sample leaves that sample unchanged on each pass. Example,
        /// FEnd 50 on 0, 100, 0: forward gives 0, 50, 25, and backward gives 18.75, 37.5, 25. Null
        /// or empty input is left as it is.
        /// </summary>
        private void LowPass_Float(ref float[] chdata, float FEnd)
        {
            if (chdata == null || chdata.Length == 0) return;
            int count = chdata.Length;
            float temp = chdata[0];
            for (int i = 0; i < count; i++)
            {
                chdata[i] = ((temp * (100 - FEnd)) + (chdata[i] * FEnd)) / 100;
                temp = chdata[i];
            }
            temp = chdata[count - 1];
            for (int i = count - 1; i >= 0; i--)
            {
                chdata[i] = ((temp * (100 - FEnd)) + (chdata[i] * FEnd)) / 100;
                temp = chdata[i];
            }
        }

        /// <summary>
        /// Integer version: the sum is divided by 100 in integer arithmetic, so each output is
        /// truncated toward zero before Math.Round sees it.
        /// </summary>
        private void LowPass_Float(ref int[] chdata, int FEnd)
        {
            if (chdata == null || chdata.Length == 0) return;
            int count = chdata.Length;
            int temp = chdata[0];
            for (int i = 0; i < count; i++)
            {
                chdata[i] = (int)Math.Round((temp * (100 - FEnd) + (chdata[i] * FEnd)) / 100 * 1.0);
                temp = chdata[i];
            }
            temp = chdata[count - 1];
            for (int i = count - 1; i >= 0; i--)
            {
                chdata[i] = (int)Math.Round((temp * (100 - FEnd) + (chdata[i] * FEnd)) / 100 * 1.0);
                temp = chdata[i];
            }
        }

        /// <summary>
        /// List version: each output is rounded to a whole number, and that rounded value carries
        /// into the next step.
        /// </summary>
        private void LowPass_Float(ref List<float> chdata, float FEnd)
        {
            if (chdata == null || chdata.Count == 0) return;
            int count = chdata.Count;
            float temp = chdata[0];
            for (int i = 0; i < count; i++)
            {
                chdata[i] = (float)Math.Round((temp * (100 - FEnd) + (chdata[i] * FEnd)) / 100 * 1.0);
                temp = chdata[i];
            }
            temp = chdata[count - 1];
            for (int i = count - 1; i >= 0; i--)
            {
                chdata[i] = (float)Math.Round((temp * (100 - FEnd) + (chdata[i] * FEnd)) / 100 * 1.0);
                temp = chdata[i];
            }
        }

        /// <summary>
        /// Integer list version, with the same integer division as the int[] overload.
        /// </summary>
        private void LowPass_Float(ref List<int> chdata, int FEnd)
        {
            if (chdata == null || chdata.Count == 0) return;
            int count = chdata.Count;
            int temp = chdata[0];
            for (int i = 0; i < count; i++)
            {
                chdata[i] = (int)Math.Round((temp * (100 - FEnd) + (chdata[i] * FEnd)) / 100 * 1.0);
                temp = chdata[i];
            }
            temp = chdata[count - 1];
            for (int i = count - 1; i >= 0; i--)
            {
                chdata[i] = (int)Math.Round((temp * (100 - FEnd) + (chdata[i] * FEnd)) / 100 * 1.0);
                temp = chdata[i];
            }
        }
        /// <summary>
        /// Pads the list with zeros or trims its tail so its count equals length.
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
        #endregion

        #region 解码区域
        /// <summary>
        /// Pressure d1 has 12 bits: the low 3 bits of byte 0, the 7 low bits of byte 1 and bits
        /// 6..5 of byte 2, when bytes 1 to 3 are below 128 as framed packets are. Flow d2 has 12
        /// bits: the low 5 bits of byte 2 and byte 3. Example: 91 02 45 10 (hex) gives d1 = 512 + 8
        /// + 2 = 522 and d2 = 640 + 16 = 656.
        /// </summary>
        private void DecodePA(Byte[] data, out int d1, out int d2)
        {
            d1 = ((data[0] & 0x07) << 9) + (data[1] << 2) + ((data[2] & 0x60) >> 5);
            d2 = ((data[2] & 0x1f) << 7) + data[3];
        }

        /// <summary>
        /// The sub-code comes from the low 3 bits of byte 0; the other three bytes are returned
        /// unchanged.
        /// </summary>
        private void DecodeEvent(Byte[] data, out int ty, out int d1, out int d2, out int d3)
        {
            ty = data[0] & 0x07;
            d1 = data[1];
            d2 = data[2];
            d3 = data[3];
        }

        /// <summary>
        /// Same bit layout as DecodePA.
        /// </summary>
        private void DecodeCP(Byte[] data, out int d1, out int d2)
        {
            d1 = ((data[0] & 0x07) << 9) + (data[1] << 2) + ((data[2] & 0x60) >> 5);
            d2 = ((data[2] & 0x1f) << 7) + data[3];
        }

        /// <summary>
        /// The sub-code has 8 bits: the low 3 bits of byte 0, then bits 6..2 of byte 1. The value
        /// has 16 bits: bits 1..0 of byte 1, then bytes 2 and 3 at 7 bits each. Example: A8 08 03
        /// 20 (hex) gives sub-code 2 (TV) and value 384 + 32 = 416.
        /// </summary>
        private void DecodeSTATE(Byte[] data, out int ty, out int d1)
        {
            ty = ((data[0] & 0x07) << 5) + ((data[1] & 0x7c) >> 2);
            d1 = ((data[1] & 0x03) << 14) + (data[2] << 7) + data[3];
        }
        /// <summary>
        /// Same layout as DecodeSTATE.
        /// </summary>
        private void DecodeSPO(Byte[] data, out int ty, out int d1)
        {
            ty = ((data[0] & 0x07) << 5) + ((data[1] & 0x7c) >> 2);
            d1 = ((data[1] & 0x03) << 14) + (data[2] << 7) + data[3];
        }
        /// <summary>
        /// The code is byte 1, and the value is byte 2 × 128 + byte 3.
        /// </summary>
        private void DecodeParam(Byte[] data, out int ty, out int d1)
        {
            ty = data[1];
            d1 = (data[2] << 7) + data[3];
        }

        /// <summary>
        /// The sub-code comes from the low 3 bits of byte 0; bytes 1 to 3 carry the three date or
        /// time parts.
        /// </summary>
        private void DecodeSwitch(Byte[] data, out int ty, out int d1, out int d2, out int d3)
        {
            ty = data[0] & 0x07;
            d1 = data[1];
            d2 = data[2];
            d3 = data[3];
        }

        /// <summary>
        /// The type is bits 6..3 of byte 0, so it ranges from 0 to 15, and bit 7, the frame mark
        /// the V3 reader checks, is masked off. Example: 91 (hex) gives 2, a pressure and flow
        /// packet.
        /// </summary>
        private int DecodeType(Byte[] data)
        {
            int ret = (data[0] & 0x78) >> 3;
            return ret;
        }
        #endregion
        /// <summary>
        /// Releases the source stream and the event store if they are held, and drops the
        /// references to the arrays and lists.
        /// </summary>
        public void Dispose()
        {
            if(sfStream!=null)
            {
                sfStream.Dispose();
            }
            if(evsFile!=null)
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
            ShowBlockInfo = default(TBlockInfo);
            V3BreathList = null;
            Flow_f = null;
            FlowBase_f = null;
            InspExpList = null;

            PressBar = null;
            PressCount = null;


        }

    }
}
