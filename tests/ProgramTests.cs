/*
 * Exercises the program's view models and helpers without WPF: UserInfoModel saving a profile
 * through MvvmLight messages, Utils' recent-file list, and CaseListModel's usage statistics. The
 * assembly attribute runs the tests one at a time, because they share Messenger.Default and the
 * config.ini in the program root, which the constructor deletes before each test. Each test
 * unregisters its handlers at the end so that none outlive it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using EltaZa.Libs;
using EltaZa.Model;
using EltaZa.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Libs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EltaZa.Tests
{
    /// <summary>The program's non-WPF classes, as its views call them.</summary>
    public class ProgramTests
    {
        private readonly string dir = Recordings.NewFolder();

        public ProgramTests()
        {
            File.Delete(SimpleFilesTool.ProgramRootDirectory + "\\config.ini");
        }

        [Fact]
        public void ProfileIsSavedInTheOpenFolder()
        {
            var model = new UserInfoModel();
            bool titleAsked = false;
            // Once the model saves, it asks for a window title through the setWinTitle message.
            Messenger.Default.Register<string>(this, "setWinTitle", s => titleAsked = true);
            // setFilePath tells the model which open folder the profile belongs to.
            Messenger.Default.Send(dir, "setFilePath");

            Messenger.Default.Send(new UserInfo { Name = "Li Ming", Sex = "0", Tel = "13800000000", Birthday = new DateTime(1980, 5, 6), Weight = "70" }, "setUserInfo");

            Assert.True(titleAsked);
            // A second model pointed at the same folder reads the profile back from disk, and
            // fields never set, such as Address, come back empty.
            UserInfo read = new UserInfoModel { filePath = model.filePath }.getUserConfig();
            Assert.Equal("Li Ming", read.Name);
            Assert.Equal("13800000000", read.Tel);
            Assert.Equal(new DateTime(1980, 5, 6), read.Birthday);
            Assert.Equal("70", read.Weight);
            Assert.Equal("", read.Address);
            Messenger.Default.Unregister(this);
            Messenger.Default.Unregister(model);
        }

        [Fact]
        public void ProfileWithoutFolderReadsDefaultsAndWritesNothing()
        {
            var model = new UserInfoModel();
            // With no folder set, saving writes nothing and reading returns an empty profile.
            model.setUserInfo(new UserInfo { Name = "x" });
            Assert.Equal("", model.getUserConfig().Name);
            Messenger.Default.Unregister(model);
        }

        [Fact]
        public void RecentFilesKeepTheNewestTenOnce()
        {
            // Eleven files, 0.ds to 10.ds, are one more than the list holds.
            var files = Enumerable.Range(0, 11).Select(i => Path.Combine(dir, i + ".ds")).ToList();
            files.ForEach(f => File.WriteAllText(f, ""));

            // A path that does not exist is refused and not recorded.
            Assert.False(Utils.SetRecord(Path.Combine(dir, "missing.ds")));
            files.ForEach(f => Assert.True(Utils.SetRecord(f)));
            // The list runs newest first and keeps ten entries, so files 10 down to 1 remain and
            // file 0 falls off.
            Assert.Equal(Enumerable.Range(1, 10).Reverse().Select(i => files[i]), RecentPaths());

            // A path recorded again moves to the top; its old slot is left blank.
            Utils.SetRecord(files[5]);
            List<string> paths = RecentPaths();
            // The ten slots now hold file 5, files 10 to 6, the blank and files 4 to 2. File 1
            // drops off and the blank is not returned, which leaves nine paths.
            Assert.Equal(new[] { files[5], files[10], files[9], files[8], files[7], files[6], files[4], files[3], files[2] }, paths);
        }

        private static List<string> RecentPaths()
        {
            // Each record is a path followed by "@@" and further fields, and only the path is
            // compared.
            return Utils.GetRecord().Select(r => r.Split(new[] { "@@" }, StringSplitOptions.None)[0]).ToList();
        }

        [Fact]
        public void UsageBucketsAndShares()
        {
            var model = new CaseListModel();
            model.caseList = new ObservableCollection<CaseDataGrid>(new[] { 6.0, 4.5, 3.5, 2.0 }.Select(h => new CaseDataGrid { Hours = h }));
            model.StartTime = new DateTime(2023, 3, 1);
            // 1 to 11 March is a 10-day window.
            model.EndTime = new DateTime(2023, 3, 11);

            model.getBitMapTime();

            CaseListModel.BitMapTime time = model.bitMapTime;
            Assert.Equal(new List<int> { 1, 1, 1, 1 }, time.exceedHour);
            // The expected values fit 4 used days of 10 (40.0), 2 days of at least 4 hours (20.0),
            // the mean of 6 and 4.5 hours (5.25), the mean of 3.5 and 2 hours (2.75) and 16 hours
            // in total.
            Assert.Equal(10, time.choice1);
            Assert.Equal("40.0", time.pro2);
            Assert.Equal("20.0", time.pro3);
            Assert.Equal("5.25", time.use3);
            Assert.Equal("2.75", time.use4);
            Assert.Equal(16.0, time.allTimeHours);
            Messenger.Default.Unregister(model);
        }
    }
}
