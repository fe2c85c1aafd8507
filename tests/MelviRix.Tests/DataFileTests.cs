/*
 * Writes, reads, recovers and continues data files through FileDataProvider, using two channels
 * whose 14-byte records Record packs. StartRecording follows the recorder's order: it copies the
 * engine's memory data, writes the header under the file-name mutex, appends data and a mark, and
 * then writes both. Marks go to a companion .mrk file until MergeMarkFile appends them to the main
 * file. ReadFile loads a file back through a fresh provider, while ReadMarks reads the merged
 * marks straight from their byte offsets. MemDataProvider is also checked on its own by a
 * DataContractSerializer round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// Shares the LogWriter collection with ConditionCheckTests, so the two classes never run in
    /// parallel.
    /// </summary>
    [Collection("LogWriter")]
    public class DataFileTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 1, 2, 3, 4, 5);

        /// <summary>An Int16 tag with one decimal place and a double tag: 14 bytes a record.</summary>
        private static List<TagInfo> MakeTags()
        {
            return new List<TagInfo>
            {
                new TagInfo { index = 0, channelInfo = new ChannelInfo { no = 1, type = 2, decimalPoint = 1, unit = "C" } },
                new TagInfo { index = 1, channelInfo = new ChannelInfo { no = 2, type = 1032, unit = "V" } }
            };
        }

        /// <summary>
        /// Channel 0's status sits at 0 and its Int16 raw value at 2, channel 1's status at 4 and
        /// its double at 6: 2 + 2 + 2 + 8 = 14 bytes.
        /// </summary>
        private static byte[] Record(ushort status0, short value0, ushort status1, double value1)
        {
            byte[] record = new byte[14];
            BitConverter.GetBytes(status0).CopyTo(record, 0);
            BitConverter.GetBytes(value0).CopyTo(record, 2);
            BitConverter.GetBytes(status1).CopyTo(record, 4);
            BitConverter.GetBytes(value1).CopyTo(record, 6);
            return record;
        }

        /// <summary>
        /// Joins records back to back, so one AppendData call covers several consecutive numbers.
        /// </summary>
        private static byte[] Concat(params byte[][] records)
        {
            var stream = new MemoryStream();
            foreach (byte[] r in records)
            {
                stream.Write(r, 0, r.Length);
            }
            return stream.ToArray();
        }

        /// <summary>Records 100..102 as DAQTestBase does: seeded from the engine's data, header, data, one mark.</summary>
        private static FileDataProvider StartRecording(string path)
        {
            // Origin number 100 at T0, 0.5 s between numbers, room for 1000 records; the two
            // joined records become numbers 100 and 101.
            var engineData = new MemDataProvider(MakeTags(), 100, T0, 0.5, 1000, true, false);
            engineData.AppendData(100, Concat(Record(0, 123, 0, 1.5), Record(0, -7, 0x0001, 2.5)));
            // Tags, origin and interval come from the engine data, so the file keeps the engine's
            // numbering and timing.
            var provider = new FileDataProvider(engineData.Tags, engineData.OriginNo, engineData.OriginTime, engineData.Interval,
                DataProviderHelper.CalcMaxDataNum(engineData.Interval, 10), true, false, true, new DisplaySetting(50, DataHelper.NUM_WavePerGroup));
            provider.StartGuid = Guid.NewGuid();
            provider.FileGuid = Guid.NewGuid();
            provider.FileHeaderStr = "Test A";
            ((IDataProvider)provider).AppendData(engineData);

            File.Create(path).Close();
            Assert.True(provider.OpenWriter(path));
            bool ok = false;
            FileMutexExecutor.MutexExec(Path.GetFileName(path), () => ok = provider.WriteInfo());
            // Number 102 carries PlusOver in the high byte of channel 0's status.
            provider.AppendData(102, Record((ushort)((int)DataStatus.PlusOver << 8), 0, 0, 3.5));
            provider.AppendMark(new DataMark { dataNo = 101, groupMask = 1, comment = "door opened" });
            Assert.True(provider.NewDataOrMarkAdded);
            // && skips WriteMark when WriteData fails, and &= keeps an earlier WriteInfo failure
            // in ok.
            FileMutexExecutor.MutexExec(Path.GetFileName(path), () => ok &= provider.WriteData() && provider.WriteMark());
            Assert.True(ok);
            Assert.False(provider.NewDataOrMarkAdded);
            return provider;
        }

        /// <summary>
        /// The tests read values and tags after CloseReader has run, so ReadMainInfo leaves what
        /// they read held in the provider.
        /// </summary>
        internal static FileDataProvider ReadFile(string path)
        {
            var reader = new FileDataProvider();
            Assert.True(reader.OpenReader(path));
            Assert.True(reader.ReadMainInfo(false, -1));
            reader.CloseReader();
            return reader;
        }

        /// <summary>The merged marks, read by the layout README gives.</summary>
        private static List<string> ReadMarks(string path, int recordSize)
        {
            var result = new List<string>();
            using (var br = new BinaryReader(File.OpenRead(path)))
            {
                // The first Int32 is skipped; then come the header size, the record count and the
                // mark count.
                br.ReadInt32();
                int headerSize = br.ReadInt32();
                long dataNum = br.ReadInt64();
                int markNum = br.ReadInt32();
                // The marks begin right after the records, at header size + record count ×
                // recordSize (14 here).
                br.BaseStream.Position = headerSize + dataNum * recordSize;
                for (int i = 0; i < markNum; i++)
                {
                    // Each mark holds a data number, a group mask and a length-prefixed string as
                    // BinaryReader.ReadString reads it, giving for example "101/1/door opened".
                    result.Add(string.Format("{0}/{1}/{2}", br.ReadInt64(), br.ReadInt64(), br.ReadString()));
                }
                // The marks must end exactly at the end of the file.
                Assert.Equal(br.BaseStream.Length, br.BaseStream.Position);
            }
            return result;
        }

        [Fact]
        public void RecordingReadsBackWithValuesStatusesAndMergedMarks()
        {
            string path = Path.Combine(TestHelper.NewTempDir(), "A_12_x.ptf");
            FileDataProvider writer = StartRecording(path);
            // Before the merge, the mark lives in path + ".mrk".
            Assert.True(File.Exists(path + ".mrk"));
            writer.CloseWriter();
            Assert.True(writer.MergeMarkFile());
            Assert.False(File.Exists(path + ".mrk"));

            FileDataProvider reader = ReadFile(path);
            // Numbers 100 to 102 make 3 records, so NextNo is 103.
            Assert.Equal(3, reader.FileDataNum);
            Assert.Equal(100, reader.OriginNo);
            Assert.Equal(103, reader.NextNo);
            Assert.Equal(T0, reader.OriginTime);
            Assert.Equal(0.5, reader.Interval);
            Assert.Equal("C", reader.Tags[0].channelInfo.unit);
            Assert.Equal("Test A", reader.FileHeaderStr);
            double value;
            ushort status;
            Assert.True(reader.GetData(0, 100, out value, out status));
            // Raw 123 with one decimal place reads as 12.3; it is compared to 9 decimals because
            // the scaling is floating point.
            Assert.Equal(12.3, value, 9);
            Assert.Equal(0, status);
            reader.GetData(1, 101, out value, out status);
            Assert.Equal(2.5, value);
            // The low status byte 0x0001 written for channel 1 comes back as status 1.
            Assert.Equal(1, status);
            reader.GetData(0, 102, out value, out status);
            Assert.Equal((int)DataStatus.PlusOver << 8, status);
            DataStatus dataStatus;
            byte priData;
            // Channel 0 at 101 holds raw -7, read as -0.7, and its zero status maps to
            // DataStatus.Normal.
            reader.GetChannel(0).GetData(101, out value, out dataStatus, out priData);
            Assert.Equal(-0.7, value, 9);
            Assert.Equal(DataStatus.Normal, dataStatus);
            DateTime time;
            reader.GetTime(102, out time);
            // 102 is 2 numbers after origin 100, so 2 × 0.5 s gives T0 + 1 s; GetDataNo maps that
            // time back to 102.
            Assert.Equal(T0.AddSeconds(1), time);
            Assert.Equal(102, reader.GetDataNo(T0.AddSeconds(1)));
            Assert.Equal(new[] { "101/1/door opened" }, ReadMarks(path, 14));
        }

        [Fact]
        public void RecoverFileKeepsTheRecordsACrashLeftAndMergesItsMarks()
        {
            string dir = TestHelper.NewTempDir();
            string path = Path.Combine(dir, "A_12_x.ptf");
            FileDataProvider writer = StartRecording(path);
            // The writer is closed without MergeMarkFile, so the mark stays in the .mrk file for
            // RecoverFile to find.
            writer.CloseWriter();
            // the process died while writing: two whole records and part of a third, header not updated
            using (var stream = new FileStream(path, FileMode.Append))
            {
                // 14 + 14 + 5 = 33 bytes are appended; only whole records count, so 3 + 2 = 5
                // records remain and the 5 stray bytes are dropped.
                byte[] tail = Concat(Record(0, 40, 0, 4.5), Record(0, 50, 0, 5.5), new byte[5]);
                stream.Write(tail, 0, tail.Length);
            }

            var recovered = new FileDataProvider();
            // The mark file is named explicitly; its mark ends up in the recovered file, as
            // ReadMarks shows.
            Assert.True(recovered.RecoverFile(path, path + ".mrk"));
            Assert.Equal(5, recovered.FileDataNum);
            Assert.Equal(T0, recovered.OriginTime);
            Assert.Equal(0.5, recovered.Interval);
            string moved = Path.Combine(dir, "moved.ptf");
            // The recovered file is read under another name, so reading needs neither its old name
            // nor the .mrk file.
            File.Move(path, moved);

            FileDataProvider reader = ReadFile(moved);
            double value;
            ushort status;
            // 104 = 100 + 4 is the second appended record, with 5.5 on channel 1.
            reader.GetData(1, 104, out value, out status);
            Assert.Equal(5.5, value);
            Assert.Equal(new[] { "101/1/door opened" }, ReadMarks(moved, 14));
        }

        [Fact]
        public void ContinuedRecordingKeepsOneNumberingAndFillsTheGap()
        {
            string path = Path.Combine(TestHelper.NewTempDir(), "A_12_x.ptf");
            FileDataProvider writer = StartRecording(path);
            writer.CloseWriter();
            writer.MergeMarkFile();

            var next = new FileDataProvider();
            // Continuing reopens the closed file and starts its memory at the last record:
            // OriginNo 102, one record, time T0 + 1 s.
            Assert.True(next.OpenContinueWriter(path, 1000));
            Assert.Equal(102, next.OriginNo);
            Assert.Equal(1, next.DataNum);
            Assert.Equal(T0.AddSeconds(1), next.OriginTime);
            // Extending to 105 leaves numbers 103 and 104 without appended data.
            next.ExtendProvider(105, 1000);
            next.AppendData(105, Record(0, 60, 0, 6.5));
            next.AppendMark(new DataMark { dataNo = 105, groupMask = 2, comment = "restart" });
            // Here WriteData and WriteMark run without the file-name mutex.
            Assert.True(next.WriteData() && next.WriteMark());
            next.CloseWriter();
            Assert.True(next.MergeMarkFile());

            FileDataProvider reader = ReadFile(path);
            // Numbers 100 to 105 make 6 records; the gap at 103 and 104 reads back with NoData in
            // the status high byte.
            Assert.Equal(6, reader.FileDataNum);
            double value;
            ushort status;
            reader.GetData(0, 103, out value, out status);
            Assert.Equal((int)DataStatus.NoData << 8, status);
            reader.GetData(1, 105, out value, out status);
            Assert.Equal(6.5, value);
            // The new mark follows the one merged earlier, in data-number order.
            Assert.Equal(new[] { "101/1/door opened", "105/2/restart" }, ReadMarks(path, 14));
        }

        [Fact]
        public void MemoryDataTravelsAsADataContract()
        {
            var data = new MemDataProvider(MakeTags(), 100, T0, 0.5, 1000, true, false);
            data.AppendData(100, Concat(Record(0, 123, 0, 1.5), Record(0, -7, 0x0001, 2.5)));
            var serializer = new DataContractSerializer(typeof(MemDataProvider));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, data);
            stream.Position = 0;
            var copy = (MemDataProvider)serializer.ReadObject(stream);

            double value;
            ushort status;
            copy.GetData(1, 101, out value, out status);
            Assert.Equal(2.5, value);
            Assert.Equal(1, status);
            // NextNo is 102 after numbers 100 and 101, so the copy keeps its numbering as well as
            // its values.
            Assert.Equal(102, copy.NextNo);
            Assert.Equal(T0, copy.OriginTime);
        }

        [Fact]
        public void ReaderRefusesAFileWithoutHeader()
        {
            string path = Path.Combine(TestHelper.NewTempDir(), "empty.ptf");
            File.Create(path).Close();
            // A zero-length file has no header, so both the reader and the continue-writer refuse
            // it.
            Assert.False(new FileDataProvider().OpenReader(path));
            Assert.False(new FileDataProvider().OpenContinueWriter(path, 1000));
        }
    }
}
