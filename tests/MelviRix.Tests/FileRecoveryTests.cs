/*
 * Runs the ProTESTFileRecovery tool as a separate mono process against a scratch data root and
 * checks what it does with crashed recordings left in that root's temp folder. Each test gets its
 * own exe folder holding the tool, its config and a fresh settings store, and that store is
 * shared: the test adds tests through context, the tool rewrites them, and Read fetches the
 * result. WriteCrashedFile produces the unmerged data file and .mrk pair, Run starts the tool and
 * returns its output, and Counts reads a merged file's header back. The ConfigData collection
 * keeps these tests from running at the same time as the other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.Test.Base;
using MelviRix.Test.DBAccess;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// ProTESTFileRecovery as a user runs it after a server crash: `mono ProTESTFileRecovery.exe &lt;data root&gt;`.
    /// </summary>
    [Collection("ConfigData")]
    public class FileRecoveryTests
    {
        /// <summary>
        /// Two separate temp folders keep the tool's own store and log apart from the data root it
        /// scans.
        /// </summary>
        private readonly string exeDir = TestHelper.NewTempDir();
        private readonly string root = TestHelper.NewTempDir();
        /// <summary>
        /// The tests add rows through this context and read them back, and they are the rows the
        /// tool works on.
        /// </summary>
        private readonly ConfigdataEntities context;

        public FileRecoveryTests()
        {
            // The tool's store and log are beside its exe; its assemblies come from bin/.
            File.Copy(Path.Combine(TestHelper.BinDir, "ProTESTFileRecovery.exe"), Path.Combine(exeDir, "ProTESTFileRecovery.exe"));
            File.Copy(Path.Combine(TestHelper.BinDir, "ProTESTFileRecovery.exe.config"), Path.Combine(exeDir, "ProTESTFileRecovery.exe.config"));
            context = DBAccessTests.OpenStore(exeDir);
            // The tool scans root/temp, so the folder must exist before any crashed file is
            // written into it.
            Directory.CreateDirectory(Path.Combine(root, "temp"));
        }

        private string Run()
        {
            // The data root is quoted so a path with spaces stays one argument. MONO_PATH lets
            // mono resolve the tool's assemblies from bin/ after the exe has been copied away from
            // them.
            return TestHelper.RunMono(Path.Combine(exeDir, "ProTESTFileRecovery.exe"), "\"" + root + "\"",
                info => info.EnvironmentVariables["MONO_PATH"] = TestHelper.BinDir);
        }

        private TestSetting AddTest(string name)
        {
            // A test still marked RUNNING, started three days ago with a 1 s interval. Ext01 is
            // set so the dual test's copy can be checked for carrying it over.
            var test = new TestSetting { Name = name, Type = (long)NodeType.TestNode, ParentID = 2, ParentType = (long)NodeType.TestFolder,
                Status = TestRunStatus.RUNNING, StartTime = DateTime.Now.AddDays(-3), Interval = 1, Ext01 = "math" };
            long id = 0;
            // The tests use test.ID afterwards, so Add must fill it in.
            Assert.True(DBTest.Add(context, test, ref id));
            return test;
        }

        /// <summary>
        /// A data file as the server leaves it when it dies while recording: records and a mark in
        /// the .mrk file, never merged.
        /// </summary>
        internal static void WriteCrashedFile(string path, DateTime origin, int records)
        {
            // One channel at index 0. Each record below is 10 bytes, and its value double goes at
            // offset 2.
            var tags = new List<TagInfo> { new TagInfo { index = 0, channelInfo = new ChannelInfo { no = 1, type = 1032, unit = "V" } } };
            // Built with origin and a 1.0 interval. The first test checks an end time of origin
            // plus 4 s for a file of 4 records.
            var writer = new FileDataProvider(tags, 0, origin, 1.0, 1000, true, false, true, new DisplaySetting(50, DataHelper.NUM_WavePerGroup));
            // OpenWriter is handed an existing empty file, which is created and closed here first.
            File.Create(path).Close();
            Assert.True(writer.OpenWriter(path) && writer.WriteInfo());
            for (int i = 0; i < records; i++)
            {
                byte[] record = new byte[10];
                // The values run 0, 1.5, 3.0 and so on, so every record differs.
                BitConverter.GetBytes(1.5 * i).CopyTo(record, 2);
                writer.AppendData(i, record);
            }
            // One mark on record 1. WriteMark puts it in path + .mrk, the side file whose name the
            // tool scans.
            writer.AppendMark(new DataMark { dataNo = 1, groupMask = 1, comment = "m" });
            Assert.True(writer.WriteData() && writer.WriteMark());
            Assert.True(File.Exists(path + ".mrk"));
        }

        private string TempPath(string name)
        {
            return Path.Combine(root, "temp", name);
        }

        /// <summary>Record and mark counts from the file's header.</summary>
        private static string Counts(string path)
        {
            // Header layout: an 8-byte field that is skipped, then the record count as Int64 and
            // the mark count as Int32. Five records and one mark give "5/1".
            using (var br = new BinaryReader(File.OpenRead(path)))
            {
                br.ReadInt64();
                return br.ReadInt64() + "/" + br.ReadInt32();
            }
        }

        private TestSetting Read(long id)
        {
            TestSetting test;
            Assert.True(DBTest.GetItem(context, id, out test));
            return test;
        }

        [Fact]
        public void MovesMergedFilesToTheirTestsMarksTooOldAbortedAndCopiesDualTests()
        {
            // All three start out RUNNING with a start three days back. They differ only in the
            // age of their data and in whether a dual file exists.
            TestSetting fresh = AddTest("fresh"), old = AddTest("old"), dual = AddTest("dual");
            // fresh's data is 30 s old and old's is three days old, and the tool treats the two
            // cases differently.
            WriteCrashedFile(TempPath(fresh.MakeTrendDataFileName()), DateTime.Now.AddSeconds(-30), 5);
            DateTime oldOrigin = DateTime.Now.AddDays(-3);
            WriteCrashedFile(TempPath(old.MakeTrendDataFileName()), oldOrigin, 4);
            WriteCrashedFile(TempPath(dual.MakeTrendDataFileName()), DateTime.Now.AddSeconds(-30), 5);
            // Having both a trend file and a dual-trend file makes this a dual test.
            WriteCrashedFile(TempPath(dual.MakeDualTrendDataFileName()), DateTime.Now.AddSeconds(-30), 5);

            string output = Run();

            // The dual test was the last one added, so the copy the tool creates takes the next
            // ID.
            TestSetting copy = Read(dual.ID + 1);
            // The output is the recovered IDs, each followed by a comma, in any order: the copy
            // and fresh, but neither old nor dual.
            Assert.Equal(new[] { copy.ID, fresh.ID }.OrderBy(i => i), output.TrimEnd(',').Split(',').Select(long.Parse).OrderBy(i => i));
            Assert.EndsWith(",", output);
            // The same list is logged to log/Log.txt in the exe folder.
            Assert.Contains("Recovered file IDs: " + output, File.ReadAllText(Path.Combine(exeDir, "log", "Log.txt")));

            // Each file is merged and in its test's folder; the marks of the single files are gone.
            Assert.Equal("5/1", Counts(root + fresh.MakeRelativeFilePath() + fresh.MakeTrendDataFileName()));
            // old's file is merged and moved as well, even though the test itself is ended.
            Assert.Equal("4/1", Counts(root + old.MakeRelativeFilePath() + old.MakeTrendDataFileName()));
            Assert.Equal("5/1", Counts(root + dual.MakeRelativeFilePath() + dual.MakeTrendDataFileName()));
            Assert.Equal("5/1", Counts(root + dual.MakeRelativeFilePath() + dual.MakeDualTrendDataFileName()));
            // No .ptf is left in temp, so every crashed file was moved.
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "temp"), "*.ptf"));
            Assert.False(File.Exists(TempPath(fresh.MakeTrendDataFileName() + ".mrk")));
            Assert.False(File.Exists(TempPath(old.MakeTrendDataFileName() + ".mrk")));

            // The fresh test can be resumed as it is; the old one ended with its last record.
            Assert.Equal(TestRunStatus.RUNNING, Read(fresh.ID).Status);
            // EndTime stays MinValue for a test that can go on running.
            Assert.Equal(DateTime.MinValue, Read(fresh.ID).EndTime);
            Assert.Equal(TestRunStatus.CANCELED, Read(old.ID).Status);
            // Four records at 1 s from oldOrigin put the end at oldOrigin + 4 s.
            Assert.Equal(oldOrigin.AddSeconds(4), Read(old.ID).EndTime);
            // The dual test itself is ended, and the copy checked below is what can be run again.
            Assert.Equal(TestRunStatus.CANCELED, Read(dual.ID).Status);

            // The copy is named after the dual test with "_recover" appended, starts as CREATED
            // with no start time, and keeps Ext01.
            Assert.Equal("dual_recover", copy.Name);
            Assert.Equal(TestRunStatus.CREATED, copy.Status);
            Assert.Equal(DateTime.MinValue, copy.StartTime);
            Assert.Equal("math", copy.Ext01);
        }

        [Fact]
        public void AMarkNameWithoutAnIdEndsTheScanBeforeAnythingIsTouched()
        {
            TestSetting fresh = AddTest("fresh");
            WriteCrashedFile(TempPath(fresh.MakeTrendDataFileName()), DateTime.Now.AddSeconds(-30), 5);
            // An empty mark whose name has x where the test ID belongs.
            File.WriteAllText(TempPath("test_x_trend.ptf.mrk"), "");

            // No IDs are reported.
            Assert.Equal("", Run());

            // The fresh file, its .mrk and the bad mark all stay in temp, and the fresh test's
            // folder is never created. So nothing was moved before the bad name stopped the scan.
            Assert.Equal(3, Directory.GetFiles(Path.Combine(root, "temp")).Length);
            Assert.False(Directory.Exists(root + fresh.MakeRelativeFilePath()));
            // The failure goes to the log as an error and not to the output.
            Assert.Contains("[Error]", File.ReadAllText(Path.Combine(exeDir, "log", "Log.txt")));
        }

        [Fact]
        public void ARerunReplacesTheEarlierFilesOfADualTest()
        {
            TestSetting dual = AddTest("dual");
            WriteCrashedFile(TempPath(dual.MakeTrendDataFileName()), DateTime.Now.AddSeconds(-30), 5);
            WriteCrashedFile(TempPath(dual.MakeDualTrendDataFileName()), DateTime.Now.AddSeconds(-30), 5);
            // The first run moves both files and creates the first copy, dual.ID + 1.
            Run();
            // Everything left in temp is deleted, so the second run sees only the new files.
            foreach (string mark in Directory.GetFiles(Path.Combine(root, "temp")))
            {
                File.Delete(mark);
            }

            // The same test again, now with 7 records per file, so the moved files can be told
            // apart from the first run's 5.
            WriteCrashedFile(TempPath(dual.MakeTrendDataFileName()), DateTime.Now.AddSeconds(-30), 7);
            WriteCrashedFile(TempPath(dual.MakeDualTrendDataFileName()), DateTime.Now.AddSeconds(-30), 7);
            // Each run makes a new copy, and this one is dual.ID + 2.
            Assert.Equal((dual.ID + 2) + ",", Run());

            // 7/1 in the test folder shows that the second run replaced the files the first run
            // put there.
            Assert.Equal("7/1", Counts(root + dual.MakeRelativeFilePath() + dual.MakeTrendDataFileName()));
            Assert.Equal("7/1", Counts(root + dual.MakeRelativeFilePath() + dual.MakeDualTrendDataFileName()));
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "temp"), "*.ptf"));
        }
    }
}
