/*
 * Tests the data-file utility: it detects device WDF files and reads their device info, converts
 * their traces into a .wvf sample file with a .hdr text header, lists and deletes files in a local
 * folder or on an FTP server, checks the trial period and saves settings. WriteWDF builds WDF
 * files byte by byte from Trace descriptions, so each test sets the exact names, types,
 * resolutions and sample counts. Every test gets its own temp folder, which Dispose deletes; xUnit
 * creates and disposes a new instance for each test. The FTP test starts a local Python FTP server
 * on a free port. The trial test moves any existing trial folder aside and puts it back in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using DataFileUtility;
using MelviRix.iSMARTDAC;
using MelviRix.WDFFileAccess;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// DataFileUtility: WDF files (layout in README) through the WDF access stand-in
    /// (stubs/WDFFileAccess, bin/libWDFFileAccess.so); the data-file lists, trial and settings.
    /// </summary>
    public class DataFileUtilityTests : IDisposable
    {
        private readonly string dir = TestHelper.NewTempDir();

        public void Dispose()
        {
            // The recursive delete also removes the .wvf and .hdr outputs the conversion tests
            // leave behind.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Describes one trace for a Trac block; Count is written as given, so it can claim more
        /// samples than Samples holds, as the cut-file case needs.
        /// </summary>
        private class Trace
        {
            public string Name, Unit = "V";
            public WDFVDataType Type;
            /// <summary>
            /// The defaults are 0.001 s per sample, scale 1 and offset 0; the tests change them to
            /// check the header values and the stretching.
            /// </summary>
            public double HResolution = 0.001, VResolution = 1, VOffset;
            public byte[] Samples;
            public int Count;
        }

        private static Trace Int16Trace(string name, params short[] values)
        {
            // Each value becomes two bytes in BitConverter's order, and Count equals the number of
            // values.
            return new Trace { Name = name, Type = WDFVDataType.wdfDataTypeSINT16, Count = values.Length, Samples = values.SelectMany(BitConverter.GetBytes).ToArray() };
        }

        /// <summary>
        /// ASCII, zero-padded to size; text longer than size makes CopyTo throw.
        /// </summary>
        private static byte[] Text(string text, int size)
        {
            byte[] bytes = new byte[size];
            Encoding.ASCII.GetBytes(text).CopyTo(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// A block is a 4-byte tag, an Int32 payload length and then the payload.
        /// </summary>
        private static void Block(BinaryWriter w, string name, byte[] data)
        {
            w.Write(Text(name, 4));
            w.Write(data.Length);
            w.Write(data);
        }

        /// <summary>"%WDF", the device name at 32, the ShDR block (888 bytes), a Trac block per trace.</summary>
        private string WriteWDF(string name, string device, string serialNo, params Trace[] traces)
        {
            string path = Path.Combine(dir, name);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // "%WDF" and the device name each fill a 32-byte field, so the ShDR block starts
                // at offset 64.
                w.Write(Text("%WDF", 32));
                w.Write(Text(device, 32));
                byte[] info = new byte[888];
                // The read test expects the version from offset 32, the serial number from 464 and
                // the module names from 480, with the second at 480 + 44; the rest stays zero and
                // reads back as empty strings.
                Text("MAKER", 16).CopyTo(info, 0);
                Text(device, 16).CopyTo(info, 16);
                Text("2.10", 16).CopyTo(info, 32);
                Text(serialNo, 16).CopyTo(info, 464);
                Text("M-720211", 16).CopyTo(info, 480);
                Text("M-720254", 16).CopyTo(info, 480 + 44);
                Block(w, "ShDR", info);
                foreach (Trace t in traces)
                {
                    var data = new MemoryStream();
                    var d = new BinaryWriter(data);
                    // The Trac payload in order: name, unit, horizontal unit, date and time text,
                    // six doubles, the data type as Int32, the count as Int64, then the raw
                    // samples.
                    d.Write(Text(t.Name, 16));
                    d.Write(Text(t.Unit, 16));
                    d.Write(Text("s", 16));
                    d.Write(Text("2024/05/06", 32));
                    d.Write(Text("07:08:09", 32));
                    d.Write(t.HResolution);
                    // The converted header shows this 1.5 added to the written time: 07:08:09 +
                    // 1.5 s gives TriggerTime 07:08:10.500.
                    d.Write(1.5);
                    d.Write(t.VResolution);
                    d.Write(t.VOffset);
                    d.Write(32767.0);
                    d.Write(-32768.0);
                    d.Write((int)t.Type);
                    // The count is written from Count, not from the real length of Samples.
                    d.Write((long)t.Count);
                    d.Write(t.Samples);
                    Block(w, "Trac", data.ToArray());
                }
            }
            return path;
        }

        [Fact]
        public void RecognisesADL950FileAndReadsItsDeviceInfo()
        {
            string file = WriteWDF("a.wdf", "DL950", "91W000123");
            Assert.True(DL950WDF.IsDL950WDFFile(file));
            string version, serialNo;
            List<string> modules;
            // modules comes back with eight entries: the two written names and six empty strings.
            Assert.True(DL950WDF.ReadWDFFile(file, out version, out serialNo, out modules));
            Assert.Equal("2.10", version);
            Assert.Equal("91W000123", serialNo);
            Assert.Equal(new[] { "M-720211", "M-720254", "", "", "", "", "", "" }, modules);

            // The same layout with another device name is refused, so the check reads the name and
            // not just the %WDF start.
            Assert.False(DL950WDF.IsDL950WDFFile(WriteWDF("b.wdf", "XL120", "1")));
            string text = Path.Combine(dir, "c.wdf");
            File.WriteAllText(text, "not a wdf file, only text");
            // A text file without the WDF layout is refused by both calls.
            Assert.False(DL950WDF.IsDL950WDFFile(text));
            Assert.False(DL950WDF.ReadWDFFile(text, out version, out serialNo, out modules));
            // as a failed download leaves it
            string empty = Path.Combine(dir, "d.wdf");
            File.WriteAllBytes(empty, new byte[0]);
            // A zero-length file makes the check return false without throwing.
            Assert.False(DL950WDF.IsDL950WDFFile(empty));
        }

        [Fact]
        public void ConvertsTracesOfTwoDataTypesIntoWvfAndHdr()
        {
            float[] values = { 0.5f, -1.25f, 3f };
            var ch2 = new Trace { Name = "CH2", Unit = "A", Type = WDFVDataType.wdfDataTypeFLOAT, Count = 3, Samples = values.SelectMany(BitConverter.GetBytes).ToArray() };
            var ch1 = Int16Trace("CH1", 100, -200, 300);
            ch1.VResolution = 0.01;
            ch1.VOffset = 2;
            // ch1 is written before ch2, so the .wvf holds ch1's bytes first.
            string src = WriteWDF("conv.wdf", "DL950", "91W000123", ch1, ch2);

            // Convert is called with null as its first argument; the .hdr goes next to the .wvf
            // under the same base name.
            Assert.Equal(ConvertErrorCode.None, new WDF2WVF().Convert(null, src, Path.Combine(dir, "conv.wvf")));

            // The .wvf holds each trace's raw samples back to back and unscaled; VResolution and
            // VOffset appear only in the header.
            Assert.Equal(ch1.Samples.Concat(ch2.Samples), File.ReadAllBytes(Path.Combine(dir, "conv.wvf")));
            string[] hdr = File.ReadAllLines(Path.Combine(dir, "conv.hdr"));
            Assert.Contains("TraceTotalNumber=2", hdr);
            Assert.Equal(new[] { "CH1", "CH2" }, hdr.Where(l => l.StartsWith("TraceName=")).Select(l => l.Substring(10)));
            // Int16 traces give IS2 and float traces FS4.
            Assert.Equal(new[] { "IS2", "FS4" }, hdr.Where(l => l.StartsWith("VDataType=")).Select(l => l.Substring(10)));
            // The per-trace header lines follow trace order: CH1's 0.01 and offset 2, then CH2's
            // defaults.
            Assert.Equal(new[] { "0.01", "1" }, hdr.Where(l => l.StartsWith("VResolution=")).Select(l => l.Substring(12)));
            Assert.Equal(new[] { "2", "0" }, hdr.Where(l => l.StartsWith("VOffset=")).Select(l => l.Substring(8)));
            Assert.Contains("TriggerTime=2024/05/06 07:08:10.500", hdr);
        }

        [Fact]
        public void StretchesShorterTracesToTheLongestAndRefusesAMissingOrCutSource()
        {
            // FAST has 6 samples 0.001 s apart and SLOW 3 samples 0.002 s apart, so both cover the
            // same span.
            var fast = Int16Trace("FAST", 1, 2, 3, 4, 5, 6);
            var slow = Int16Trace("SLOW", 10, 20, 30);
            slow.HResolution = 0.002;
            string src = WriteWDF("calib.wdf", "DL950", "1", fast, slow);

            Assert.Equal(ConvertErrorCode.None, new WDF2WVF().Convert(null, src, Path.Combine(dir, "calib.wvf")));

            byte[] wvf = File.ReadAllBytes(Path.Combine(dir, "calib.wvf"));
            short[] samples = Enumerable.Range(0, wvf.Length / 2).Select(i => BitConverter.ToInt16(wvf, i * 2)).ToArray();
            // SLOW is stretched to FAST's 6 samples by repeating each sample 0.002 / 0.001 = 2
            // times; the bytes are read back as Int16 pairs.
            Assert.Equal(new short[] { 1, 2, 3, 4, 5, 6, 10, 10, 20, 20, 30, 30 }, samples);
            string[] hdr = File.ReadAllLines(Path.Combine(dir, "calib.hdr"));
            // After stretching, both traces report BlockSize 6 and FAST's 0.001 s resolution.
            Assert.Equal(new[] { "6", "6" }, hdr.Where(l => l.StartsWith("BlockSize=")).Select(l => l.Substring(10)));
            Assert.Equal(new[] { "0.001", "0.001" }, hdr.Where(l => l.StartsWith("HResolution=")).Select(l => l.Substring(12)));

            // ConvertAsync (which gives false here) reads the WPF main window in its body, which Mono cannot load.
            Assert.Equal(ConvertErrorCode.OpenFileFailed, new WDF2WVF().Convert(null, Path.Combine(dir, "none.wdf"), Path.Combine(dir, "none.wvf")));
            // the last trace cut short (a file copied in part): its samples cannot all be read
            var cut = Int16Trace("CUT", 7, 8, 9);
            // Count claims 6 samples, but only 3 (6 bytes) follow, and since this is the last
            // trace the file ends early.
            cut.Count = 6;
            src = WriteWDF("cut.wdf", "DL950", "1", Int16Trace("CH1", 1, 2, 3, 4, 5, 6), cut);
            Assert.Equal(ConvertErrorCode.OpenFileFailed, new WDF2WVF().Convert(null, src, Path.Combine(dir, "cut.wvf")));
            // The failed conversion writes no .hdr.
            Assert.False(File.Exists(Path.Combine(dir, "cut.hdr")));
        }

        [Fact]
        public void ListsTheWdfFilesOfAFolderAndDeletesOneWithItsCompanion()
        {
            // The ".wdf" filter matches without regard to case, so new.WDF is listed while
            // notes.txt and old.pts are not.
            foreach (string name in new[] { "old.wdf", "new.WDF", "notes.txt", "old.pts" })
            {
                File.WriteAllText(Path.Combine(dir, name), name);
            }
            // Write times two hours and one hour ago fix which file counts as older.
            File.SetLastWriteTime(Path.Combine(dir, "old.wdf"), DateTime.Now.AddHours(-2));
            File.SetLastWriteTime(Path.Combine(dir, "new.WDF"), DateTime.Now.AddHours(-1));

            var model = new DataFileListDataModel(new List<string> { ".wdf" });
            // Setting DataFolder fills DataFileItemView.
            model.DataFolder = dir;
            // oldest first, as RefreshFolder sorts
            Assert.Equal(new[] { "old.wdf", "new.WDF" }, model.DataFileItemView.Select(i => i.ItemInfo.FileName));

            // Deleting old.wdf also removes old.pts; notes.txt stays, and the view drops the
            // deleted item.
            Assert.True(model.DeleteFile(model.DataFileItemView[0]));
            Assert.Equal(new[] { "new.WDF", "notes.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "new.WDF" }, model.DataFileItemView.Select(i => i.ItemInfo.FileName));
        }

        /// <summary>
        /// The recorder's FTP server is Debian's pyftpdlib on 127.0.0.1 (anonymous, read-only).
        /// </summary>
        [Fact]
        public void ListsTheFoldersAndWdfFilesOfAnFtpServer()
        {
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            foreach (string name in new[] { "a.wdf", "B.WDF", "c.txt", "sub/d.wdf" })
            {
                // Each file holds its own relative name as text, so sub/d.wdf is 9 bytes long.
                File.WriteAllText(Path.Combine(dir, name), name);
            }
            int port = ServerFixture.FreePort();
            using (Process ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                String.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -d {1}", port, dir)) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is redirected and read asynchronously into a handler that drops
                // each line, so the server's log output cannot fill the pipe and stall it.
                ftp.ErrorDataReceived += (s, e) => { };
                ftp.BeginErrorReadLine();
                try
                {
                    // Waits until the port accepts connections, since the server starts in the
                    // background.
                    Assert.True(TestHelper.WaitForListener(port));

                    var model = new DataFileListDataModel(new List<string> { ".wdf" });
                    var rootDir = new List<bool>();
                    // Records RootDir on each PathChanged: listing the root and then /sub gives
                    // true and then false.
                    model.PathChanged += (s, e) => rootDir.Add(e.RootDir);
                    string errmsg;
                    // An empty path lists the root, and the port is passed as text.
                    Assert.True(model.RefreshFTPFolder("", "127.0.0.1", port.ToString(), "*.*", out errmsg));
                    Assert.Equal("", errmsg);
                    // The folder comes first in the view, ahead of the files.
                    DataFileListItem folder = model.FTPDataFileItemView[0];
                    Assert.Equal("sub", folder.ItemInfo.FileName);
                    Assert.Equal(FileItemType.Directory, folder.ItemInfo.Type);
                    // Only the two WDF names appear, in either case; they are sorted ordinally
                    // before comparing because the server's order is not fixed.
                    Assert.Equal(new[] { "B.WDF", "a.wdf" }, model.FTPDataFileItemView.Skip(1).Select(i => i.ItemInfo.FileName).OrderBy(n => n, StringComparer.Ordinal));
                    Assert.All(model.FTPDataFileItemView.Skip(1), i => Assert.Equal(FileItemType.File, i.ItemInfo.Type));

                    Assert.True(model.RefreshFTPFolder("/sub", "127.0.0.1", port.ToString(), "*.*", out errmsg));
                    DataFileListItem file = model.FTPDataFileItemView.Single();
                    Assert.Equal("d.wdf", file.ItemInfo.FileName);
                    Assert.Equal("/sub", file.ItemInfo.FolderName);
                    // 9 bytes, the length of the text "sub/d.wdf" written into it.
                    Assert.Equal(9, file.ItemInfo.FileSize);
                    // a remote file being recorded stays remote when its size is updated
                    file.ActiveDirectoryName = "/sub";
                    file.ActiveFileNames = new List<string> { "d.wdf" };
                    file.UpdateInfo(12, 3, DateTime.MinValue);
                    Assert.True(file.ItemInfo.IsRemoteFile);
                    Assert.Equal(new[] { true, false }, rootDir);

                    // A port that is not a number makes the refresh return false with a non-empty
                    // message.
                    Assert.False(model.RefreshFTPFolder("", "127.0.0.1", "port", "*.*", out errmsg));
                    Assert.NotEqual("", errmsg);
                }
                finally
                {
                    // Kill in finally stops the server even when an assertion fails.
                    ftp.Kill();
                }
            }
        }

        [Fact]
        public void TheTrialStartsAndIsOverdueAfter30DaysOrWhenTheClockWasSetBack()
        {
            // the trial file's own place (Mono: /usr/share/{...}/059ld/LAIRT)
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "{2B1EF105-0612-4299-8E32-2D82F12D17F2}");
            string file = Path.Combine(root, "059ld", "LAIRT");
            // Writes a bool and then the created and last-check times as DateTime.ToBinary, the
            // layout the checker reads back.
            Action<DateTime, DateTime> write = (created, lastCheck) =>
            {
                using (var w = new BinaryWriter(File.Create(file)))
                {
                    w.Write(true);
                    w.Write(created.ToBinary());
                    w.Write(lastCheck.ToBinary());
                }
            };
            // the machine's own trial is moved aside and put back
            string aside = root + ".aside";
            // The machine's own trial folder is moved away, so the test starts with no trial file.
            if (Directory.Exists(root))
            {
                Directory.Move(root, aside);
            }
            try
            {
                // With no trial file, CheckTrial creates one and reports that the trial is not
                // overdue; a second call right after gives the same answer.
                Assert.False(new TrialChecker().CheckTrial());
                Assert.True(File.Exists(file));
                Assert.False(new TrialChecker().CheckTrial());

                // write relies on the folder the first CheckTrial created; a trial created 31 days
                // ago is overdue.
                write(DateTime.Now.AddDays(-31), DateTime.Now);
                Assert.True(new TrialChecker().CheckTrial());
                // and stays overdue
                Assert.True(new TrialChecker().CheckTrial());
                // A last check two hours ahead of now means the clock reads earlier than a past
                // check, so the trial is overdue even though it was created just now.
                write(DateTime.Now, DateTime.Now.AddHours(2));
                Assert.True(new TrialChecker().CheckTrial());
            }
            finally
            {
                // The test's trial folder is deleted first, then the machine's folder is moved
                // back if it was set aside.
                Directory.Delete(root, true);
                if (Directory.Exists(aside))
                {
                    Directory.Move(aside, root);
                }
            }
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            // The DL950Conv folder does not exist yet.
            string path = Path.Combine(dir, "DL950Conv", "setting.json");
            SystemSetting setting;
            // Load on a file that does not exist returns false but still hands back a default
            // setting whose userName is "anonymous".
            Assert.False(SystemSetting.Load(path, out setting));
            Assert.Equal("anonymous", setting.userName);

            setting.hostName = "recorder";
            setting.portNo = 2121;
            setting.userName = "user";
            setting.password = "pwd";
            setting.localDir = dir;
            setting.remoteDir = "/data";
            // Save succeeds even though its folder did not exist beforehand.
            Assert.True(setting.Save(path));

            SystemSetting loaded;
            Assert.True(SystemSetting.Load(path, out loaded));
            // The port is boxed as ushort because a boxed int 2121 would not equal a boxed ushort
            // in the array comparison.
            Assert.Equal(new object[] { "recorder", (ushort)2121, "user", "pwd", dir, "/data" },
                new object[] { loaded.hostName, loaded.portNo, loaded.userName, loaded.password, loaded.localDir, loaded.remoteDir });
        }
    }
}
