/*
 * Feeds synthetic S1 and V3 recordings from Recordings and RecordingWriter through AnalysisFile
 * and AnalysisFileMonth. It checks the blocks, breath and event lists, statistics and curves they
 * derive for a whole night, and again after AnalysisData(int) selects one section. Each test
 * parses by path before it asks for a section, because the section calls work on the state the
 * path call left behind. Event edits are checked by reopening the recording and reading the edits
 * back from the EVT file beside it. The last test round-trips AnalyseData's UseState through the
 * data contract serializer.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using DRATEREX.Analysis;
using DRATEREX.Model;
using Xunit;

namespace EltaZa.Tests
{
    /// <summary>The parser library, called as CaseListModel.setDataList and a details view call it.</summary>
    public class AnalysisTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes its recordings into its
        /// own fresh temporary folder.
        /// </summary>
        private readonly string dir = Recordings.NewFolder();

        [Fact]
        public void S1NightGivesOneBlockWithItsStatistics()
        {
            string path = Recordings.S1Night(dir);
            // isDetailsView false is the case-list reader; the V3 and section tests also run the
            // details reader with true.
            using (var file = new AnalysisFile { isDetailsView = false })
            {
                file.AnalysisData(path);

                Assert.Single(file.BlockList);
                Assert.Equal(new DateTime(2023, 3, 15, 22, 30, 0), file.startTime);
                // The session is 360 s at 10 Hz, which is 3600 samples, so dividing the pressure
                // curve's length by HZ gives back 360 seconds.
                Assert.Equal(360, file.DrawPressList.Length / file.HZ);
                Assert.Equal(93, file.PressAvg);
                Assert.Equal(98, file.PressP95);
                // The single pause from 2:00 to 2:20 is the only event, whichever of the two kinds
                // it is counted as.
                Assert.Equal(1, file.mOSACount + file.mCSACount);
                // One event over 0.1 h of recording gives an index of 1 / 0.1 = 10 per hour.
                Assert.Equal(10, file.mAI);
                Assert.Equal("maskFitState2", file.MaskFitState);
                // The last breath has no next inspiration and stays out of the statistics.
                Assert.All(file.BreathList, b => Assert.True(b.iNextInsp > b.iInsp));
                Assert.InRange(file.IE_Avg, 10, 20);
            }

            // A night that stays above 10 cmH2O reports its own minimum.
            var w = new RecordingWriter();
            DateTime start = new DateTime(2023, 3, 16, 22, 30, 0);
            w.On(start).Param(4, 0).Param(5, 120);
            // There are 3600 samples at a constant 120 tenths with the same 4 s sine flow as
            // S1Session, so the minimum is that constant.
            for (int i = 0; i < 3600; i++) w.S1Sample(120, 300 + 200 * Math.Sin(2 * Math.PI * i / 40));
            w.Off(start.AddSeconds(360)).Save(Path.Combine(dir, "16032023.ds"));
            using (var file = new AnalysisFile { isDetailsView = false })
            {
                file.AnalysisData(Path.Combine(dir, "16032023.ds"));
                Assert.Equal(120, file.PressMin);
            }
        }

        [Fact]
        public void V3NightGivesBreathsApneasAndOximeterRecords()
        {
            string path = Recordings.V3Night(dir);
            using (var file = new AnalysisFile { isDetailsView = true })
            {
                file.AnalysisV3Data(path);

                // V3 recordings are read at 100 Hz, so the 300 s night holds 30000 samples.
                Assert.Equal(100, file.HZ);
                Assert.Equal(73, file.V3BreathList.Count);
                Assert.Equal(1, file.mOSACount);
                // Halving the tidal volume from 1:00 to 1:20 yields the one hypopnea, and the
                // device apnea packet at sample 12000 yields the one obstructive apnea.
                Assert.Equal(1, file.mHICount);
                // Records are written at samples 1000, 2000, … up to 29000, which makes 29, each
                // with an SpO2 field of 96.
                Assert.Equal(29, file.OximeterList.Count);
                Assert.Equal(96, file.Spo2Avg);
                // The first record starts at sample 1000 and its waveform lands there.
                Assert.Equal(1000f, file.DrawPulseLineList[1000]);
                // The k-th of the 100 waveform points carries 1000 + k and lands at sample 1000 +
                // k, so index 1099 holds the last point of the first record.
                Assert.Equal(1099f, file.DrawPulseLineList[1099]);
                // The pulse line has exactly one entry per pressure sample.
                Assert.Equal(file.DrawPressList.Length, file.DrawPulseLineList.Count);
            }
        }

        [Fact]
        public void V3SectionKeepsHypopneasAndRedrawsThePulseLine()
        {
            string path = Recordings.V3Night(dir);
            using (var file = new AnalysisFile { isDetailsView = true })
            {
                file.AnalysisV3Data(path);
                double wholeAhi = file.mAHI;

                // Selecting section 1 twice checks that a repeated call neither doubles the
                // hypopnea count, changes the index nor grows the pulse line.
                file.AnalysisData(1);
                file.AnalysisData(1);

                Assert.Equal(1, file.mHICount);
                Assert.Equal(wholeAhi, file.mAHI);
                Assert.Equal(file.DrawPressList.Length, file.DrawPulseLineList.Count);
            }
            // The case list's reader keeps no detail curves and still shows a section.
            using (var file = new AnalysisFile { isDetailsView = false })
            {
                file.AnalysisV3Data(path);
                file.AnalysisData(1);
                Assert.Equal(1, file.mHICount);
            }
        }

        [Fact]
        public void S1SectionShowsItsOwnEventsAndIndex()
        {
            // Two 6-minute sessions with 420 s between them mean the second session starts at
            // 22:36 + 7 min = 22:43.
            string path = Recordings.S1Night(dir, "17032023.ds", 2, 420);
            using (var file = new AnalysisFile { isDetailsView = true })
            {
                file.AnalysisData(path);
                // The two sessions yield three blocks.
                Assert.Equal(3, file.BlockList.Count);

                // Section 3 is the second session, so startTime moves to 22:43 and its only event
                // is indexed within that section's own samples.
                file.AnalysisData(3);
                Assert.Equal(new DateTime(2023, 3, 15, 22, 43, 0), file.startTime);
                TEvent evt = Assert.Single(file.EventList);
                Assert.InRange(evt.iStart, 0, file.DrawPressList.Length - 1);

                // Switching back to section 1 yields its own index of 10 again rather than keeping
                // section 3's values.
                file.AnalysisData(1);
                Assert.Equal(10, file.mAI);
            }
        }

        [Fact]
        public void EditedEventsPersistInTheEvtFile()
        {
            string path = Recordings.S1Night(dir);
            using (var file = new AnalysisFile { isDetailsView = true })
            {
                file.AnalysisData(path);
                // A central apnea is added at sample 2000 with a length of 150. AddEvent takes it
                // by ref, and the same object is then lengthened and passed to ModifyEvent.
                TEvent added = file.CreateEvent(2000, 150, AnalysisFile.ET_CSA, 1, 1);
                file.AddEvent(ref added);
                added.iLen = 180;
                file.ModifyEvent(added);
                // Deleting index 0 removes the detected pause at 2:00, since the reopened night
                // below holds only the added event.
                file.DeleteEvent(0);
            }
            // By the time the first reader is disposed, the edits sit in an EVT file next to the
            // recording.
            Assert.True(File.Exists(Path.ChangeExtension(path, "EVT")));

            using (var file = new AnalysisFile { isDetailsView = true })
            {
                file.AnalysisData(path);
                TEvent evt = Assert.Single(file.EventList);
                Assert.Equal(2000, evt.iStart);
                Assert.Equal(180, evt.iLen);
                Assert.Equal(AnalysisFile.ET_CSA, evt.iType);
                // The counts are rebuilt from the saved events: one central and no obstructive.
                Assert.Equal(1, file.mCSACount);
                Assert.Equal(0, file.mOSACount);
            }
        }

        [Fact]
        public void MonthAnalysisReadsTheSameNights()
        {
            // Two back-to-back sessions make 12 minutes in all, or 0.2 h.
            string path = Recordings.S1Night(dir, "17032023.ds", 2);
            using (var file = new AnalysisFileMonth())
            {
                file.AnalysisData(path);
                Assert.Equal(3, file.BlockList.Count);
                Assert.Equal(93, file.PressAvg);
                // Its own rules also find a pause at the end of the first session.
                Assert.Equal(15, file.mAI);
                Assert.InRange(file.IE_Avg, 10, 20);

                file.AnalysisData(1);
                Assert.Equal(2, file.EventList.Count);
                // Two events at 20 per hour fit one 6-minute session of 0.1 h.
                Assert.Equal(20, file.mAI);
            }
            using (var file = new AnalysisFileMonth())
            {
                // This repeats the repeated-section check of the details reader, this time on the
                // month class.
                file.AnalysisV3Data(Recordings.V3Night(dir));
                double wholeAhi = file.mAHI;
                file.AnalysisData(1);
                file.AnalysisData(1);

                Assert.Equal(wholeAhi, file.mAHI);
                Assert.Equal(file.DrawPressList.Length, file.DrawPulseLineList.Count);
            }
        }

        [Fact]
        public void CommandAndShortFilesGiveNoBlock()
        {
            string command = Path.Combine(dir, "18032023.ds");
            // One file is a full 4096-byte page whose first byte is 0xAA; the other is 96 bytes
            // short of one page.
            byte[] data = new byte[4096];
            data[0] = 0xAA;
            File.WriteAllBytes(command, data);
            string shortFile = Path.Combine(dir, "19032023.ds");
            File.WriteAllBytes(shortFile, new byte[4000]);

            foreach (string path in new[] { command, shortFile })
            {
                using (var file = new AnalysisFile { isDetailsView = false })
                {
                    // An out-of-range exception while parsing is tolerated, but either way no
                    // block may be produced.
                    try { file.AnalysisData(path); } catch (ArgumentOutOfRangeException) { }
                    Assert.Empty(file.BlockList);
                }
            }
        }

        [Fact]
        public void RemoteRecordingIsInUseUntilItsEndTimeIsSet()
        {
            var data = new AnalyseData { BeginTime = DateTime.Now };
            // With no EndTime set the recording counts as still in use, state 1. DateTime.MinValue
            // counts as unset too, while a real end time gives state 2.
            Assert.Equal(1, data.UseState);
            data.EndTime = DateTime.MinValue;
            Assert.Equal(1, data.UseState);
            data.EndTime = DateTime.Now;
            Assert.Equal(2, data.UseState);

            // The contract goes through the data contract serializer, and the state follows EndTime.
            var serializer = new DataContractSerializer(typeof(AnalyseData));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, data);
                stream.Position = 0;
                Assert.Equal(2, ((AnalyseData)serializer.ReadObject(stream)).UseState);
            }
        }
    }
}
