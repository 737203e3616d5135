using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using DRATEREX.Model;
using EltaZa.Helper;
using EltaZa.Libs;
using Libs;
using Xunit;

namespace EltaZa.Tests
{
    /// <summary>
    /// The online jobs through EltaZa's own classes, against the cloud stand-in that tests/run
    /// starts (App.config WebApi). The tests play the device through the stand-in's device/upload.
    /// </summary>
    public class OnlineTests
    {
        private readonly string dir = Recordings.NewFolder();
        /// <summary>
        /// Ten hex characters of a new GUID make the user name unique per test instance; SignIn
        /// also uses it as the phone number.
        /// </summary>
        private readonly string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
        private readonly string sn = "SN" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>Registers and signs in as MainViewModel does, keeping the user id in config.ini.</summary>
        private SYS_User SignIn()
        {
            // RegistUser's third argument is the phone, set here to the user name, so the
            // registration test can collide on either field.
            Assert.True(WebApi.RegistUser(name, "pw", name, out string error), error);
            SYS_User user = WebApi.Login(name, "pw");
            // The user id is written into config.ini under the program root, where the program
            // reads it back.
            INIHelper.Write("UserId", "userId", user.UserId, SimpleFilesTool.ProgramRootDirectory + "\\config.ini");
            return user;
        }

        private static AnalyseData Upload(string sn, string fileName, byte[] bytes, bool recording)
        {
            using (var client = new HttpClient())
            using (var form = new MultipartFormDataContent())
            {
                form.Add(new StringContent(sn), "sn");
                form.Add(new StringContent(recording ? "true" : "false"), "recording");
                form.Add(new ByteArrayContent(bytes), "file", fileName);
                // .Result blocks the test thread until the upload reply has arrived.
                var reply = client.PostAsync("http://127.0.0.1:5000/device/upload", form).Result;
                Assert.True(reply.IsSuccessStatusCode);
            }
            // Single requires the server to hold exactly one row for this SN and file name.
            return WebApi.GetAnalyseDatas($" EquipSN='{sn}' AND fileName='{fileName}'").Single();
        }

        [Fact]
        public void ConnectionCheckAsksTheConfiguredCloud()
        {
            // EltaZa.exe.config, built from the program's App.config, names the same cloud.
            var settings = ConfigurationManager.OpenExeConfiguration(typeof(Utils).Assembly.Location).AppSettings.Settings;
            Assert.Equal(ConfigurationManager.AppSettings["WebApi"], settings["WebApi"].Value);
            Assert.NotNull(settings["UploadPath"]);
            Assert.True(Utils.IsInternetAvai());
        }

        [Fact]
        public void RegisterRefusesTakenNamesAndPhonesAndLoginChecksThePassword()
        {
            SYS_User user = SignIn();

            // Registering the same name with a new phone is refused with the taken-name message.
            Assert.False(WebApi.RegistUser(name, "other", "x" + name, out string error));
            Assert.Equal("用户名已存在", error);
            // Registering a new name with the same phone is refused with the taken-phone message.
            Assert.False(WebApi.RegistUser("x" + name, "other", name, out error));
            Assert.Equal("手机号已存在", error);
            // A wrong password makes Login return null instead of throwing.
            Assert.Null(WebApi.Login(name, "wrong"));
            Assert.Equal(name, WebApi.GetSYS_User(user.UserId).UserName);
        }

        [Fact]
        public void DevicesAreBoundChangedAndDeleted()
        {
            string userId = SignIn().UserId;
            // Before binding, the server does not know the SN.
            Assert.Null(WebApi.GetEquipment($"sn='{sn}'"));

            Assert.True(WebApi.BindUserEquip(userId, sn, out string msg));
            CustomerEquipment bound = WebApi.GetUserEquipments(userId).Single();
            Assert.Equal(sn, bound.SN);
            // BindingControlViewModel refuses an SN that GetEquipment finds.
            Assert.NotNull(WebApi.GetEquipment($"sn='{sn}'"));
            // Binding the same SN a second time is refused.
            Assert.False(WebApi.BindUserEquip(userId, sn, out msg));

            // Changing the SN keeps the binding, which is then listed under the new SN.
            Assert.True(WebApi.UpdateEquipment(bound.EquipmentId, sn + "B", out msg));
            Assert.Equal(sn + "B", WebApi.GetUserEquipments(userId).Single().SN);

            Assert.True(WebApi.DeleteUserEquip(userId, bound.EquipmentId));
            Assert.Empty(WebApi.GetUserEquipments(userId));
        }

        [Fact]
        public void RemoteNightIsListedFoundAndDownloadedWithResume()
        {
            string userId = SignIn().UserId;
            WebApi.BindUserEquip(userId, sn, out string msg);
            byte[] night = File.ReadAllBytes(Recordings.S1Night(dir));
            Upload(sn, "15032023.ds", night, false);
            // This copy is dated 1 January 2020, outside the March 2023 window, and must not
            // match.
            Upload(sn, "01012020.ds", night, false);

            // The condition that LongRangeControlViewModel builds for one month.
            DateTime start = new DateTime(2023, 3, 1), end = new DateTime(2023, 3, 31);
            string condition = $" EquipSN='{sn}' AND CustomerId='{userId}'"
                + $" AND BeginTime>='{start.ToString("yyyy-MM-dd")}'" + $" AND BeginTime<='{end.ToString("yyyy-MM-dd")} 23:59:59'";
            AnalyseData data = WebApi.GetAnalyseDatas(condition).Single();
            Assert.Equal("15032023.ds", data.fileName);
            // BeginTime is midnight of 15 March, the date in the file name, not the 22:30 session
            // start.
            Assert.Equal(new DateTime(2023, 3, 15), data.BeginTime);
            Assert.Equal(night.Length, data.FileSize);
            // The recording was uploaded with recording=false, so the row already counts as
            // finished, state 2.
            Assert.Equal(2, data.UseState);
            Assert.Equal(data.AnalyseId, WebApi.GetModel<AnalyseData>(" analyseId='" + data.AnalyseId + "'").AnalyseId);

            // The working directory is switched to the test folder before DownFileDir is read to
            // build the local path.
            Environment.CurrentDirectory = dir;
            string local = Path.Combine(SysConfigHelper.DownFileDir, data.filePath + data.fileName);
            var progress = new List<double>();
            var errors = new List<string>();
            new AnalyseDataHelper().AddToDownList(data.AnalyseId, errors.Add, progress.Add);
            Assert.Empty(errors);
            // Progress is reported in percent and ends at 100, with the local file equal to the
            // upload byte for byte.
            Assert.Equal(100, progress.Last());
            Assert.Equal(night, File.ReadAllBytes(local));

            // A cut download resumes from the partial file.
            File.WriteAllBytes(local, night.Take(5000).ToArray());
            progress.Clear();
            new AnalyseDataHelper().AddToDownList(data.AnalyseId, errors.Add, progress.Add);
            Assert.Empty(errors);
            // The first report already exceeds the share held locally, 5000 / length × 100
            // percent, which shows the transfer did not restart at zero.
            Assert.True(progress.First() > 100.0 * 5000 / night.Length);
            Assert.Equal(100, progress.Last());
            Assert.Equal(night, File.ReadAllBytes(local));

            // An unknown recording is reported through the error delegate.
            new AnalyseDataHelper().AddToDownList("missing", errors.Add, progress.Add);
            Assert.Single(errors);

            // The queued download reports its row's progress, and an unknown one its error.
            File.Delete(local);
            var done = new ManualResetEventSlim();
            var failed = new ManualResetEventSlim();
            // The queued calls finish in the background, so completion is awaited with events. The
            // second argument is a row index handed back to the progress callback.
            new AnalyseDataHelper().AddToDownListAsyn("missing", 0, (row, percent) => { }, e => failed.Set());
            new AnalyseDataHelper().AddToDownListAsyn(data.AnalyseId, 3, (row, percent) => { if (row == 3 && percent == 100) done.Set(); }, errors.Add);
            Assert.True(failed.Wait(10000));
            Assert.True(done.Wait(10000));
            // This polls for up to 50 × 100 ms = 5 s while the finished id leaves the shared
            // download list.
            for (int i = 0; i < 50 && AnalyseDataHelper.AnalyseDataDownList.Contains(data.AnalyseId); i++) Thread.Sleep(100);
            Assert.Equal(night, File.ReadAllBytes(local));
            // A failed id is removed from the list as well.
            Assert.DoesNotContain("missing", AnalyseDataHelper.AnalyseDataDownList);
        }

        [Fact]
        public void LiveNightStreamsWhatHasArrived()
        {
            string userId = SignIn().UserId;
            WebApi.BindUserEquip(userId, sn, out string msg);
            byte[] night = File.ReadAllBytes(Recordings.S1Night(dir));
            // Only the first two 4096-byte pages arrive, sent as still recording, so the row is in
            // use with state 1.
            AnalyseData data = Upload(sn, "16032023.ds", night.Take(8192).ToArray(), true);
            Assert.Equal(1, data.UseState);

            var helper = new AnalyseDataHelper();
            long position = 0;
            // GetRealTimeData returns the bytes after position and advances position past them.
            Assert.Equal(night.Take(8192), helper.GetRealTimeData(data.AnalyseId, e => Assert.Fail(e), ref position));
            Assert.Equal(8192, position);
            // When nothing new has arrived it returns nothing and leaves position unchanged.
            Assert.Empty(helper.GetRealTimeData(data.AnalyseId, e => Assert.Fail(e), ref position));
            Assert.Equal(8192, position);

            // The remaining bytes arrive under the same file name with recording false, and the
            // next read returns exactly those bytes.
            Upload(sn, "16032023.ds", night.Skip(8192).ToArray(), false);
            Assert.Equal(night.Skip(8192), helper.GetRealTimeData(data.AnalyseId, e => Assert.Fail(e), ref position));
            Assert.Equal(night.Length, position);
        }

        [Fact]
        public void ReportUploadIsStoredUnderItsUser()
        {
            string userId = SignIn().UserId;
            string report = Path.Combine(dir, "report.docx");
            File.WriteAllText(report, "report");
            var done = new ManualResetEventSlim();

            // Without a stream there is nothing to send.
            new AnalyseDataHelper().UploadReportFile("a1", userId);
            // The progress callback receives the file and a percent, and 100 marks the end of
            // sending.
            new AnalyseDataHelper().UploadReportFile("a1", userId, File.OpenRead(report), (file, percent) => { if (percent == 100) done.Set(); });

            Assert.True(done.Wait(10000));
            // The server stores reports under reports and then the user id, inside the folder
            // named by CLOUD_DATA_DIR. The loop waits in case the file appears after the progress
            // reaches 100.
            string stored = Path.Combine(Environment.GetEnvironmentVariable("CLOUD_DATA_DIR"), "reports", userId, "report.docx");
            for (int i = 0; i < 50 && !File.Exists(stored); i++) Thread.Sleep(100);
            Assert.Equal("report", File.ReadAllText(stored));
        }
    }
}
