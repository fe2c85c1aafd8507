using System;
using System.Collections.Generic;
using System.IO;
using MelviRix.Data.Core;
using MelviRix.Log;

namespace MelviRix.Data.Provider
{
    /// <summary>
    /// Scan data recorded to a .ptf data file. Layout (little-endian):
    /// header: "PTF1", Int32 header size, Int64 record count, Int32 mark count, Int64 origin
    /// number, Int64 origin time (DateTime.ToBinary), Double interval, file GUID, start GUID,
    /// header text, Int32 tag count and per tag its index and ChannelInfo;
    /// then one record per data number from the origin (the MemDataProvider record layout);
    /// then the marks (Int64 data number, Int64 group mask, comment). While recording, marks go
    /// to the mark file "data file.mrk" and are merged into the data file when it is finished.
    /// </summary>
    public class FileDataProvider : MemDataProvider
    {
        private const int FileMagic = 0x31465450;   // "PTF1"
        private const int DataNumOffset = 8;

        /// <summary>Whether marks are kept and written.</summary>
        protected bool markEnabled;

        /// <summary>Marks not yet written to the mark file.</summary>
        private List<DataMark> marks = new List<DataMark>();
        private string filePath;
        private FileStream writer;
        private FileStream reader;
        private int headerSize;
        private long fileOriginNo;
        private DateTime fileOriginTime;
        private long fileDataNum;
        private int fileMarkNum;

        public FileDataProvider()
        {
            markEnabled = true;
            FileHeaderStr = "";
        }

        /// <param name="displaySetting">The test's display layout; the data file does not carry it.</param>
        public FileDataProvider(List<TagInfo> tags, long startNo, DateTime startTime, double interval, int capacity, bool ringBuffer, bool unused, bool markEnabled, DisplaySetting displaySetting)
            : base(tags, startNo, startTime, interval, capacity, ringBuffer, unused)
        {
            this.markEnabled = markEnabled;
            FileHeaderStr = "";
            fileOriginNo = startNo;
            fileOriginTime = startTime;
        }

        public Guid StartGuid { get; set; }

        public Guid FileGuid { get; set; }

        public string FileHeaderStr { get; set; }

        /// <summary>Records in the data file.</summary>
        public long FileDataNum
        {
            get { return fileDataNum; }
        }

        /// <summary>True when data or marks wait to be written.</summary>
        public bool NewDataOrMarkAdded
        {
            get { return fileOriginNo + fileDataNum < NextNo || marks.Count > 0; }
        }

        public override bool AppendMark(DataMark mark)
        {
            if (markEnabled)
            {
                marks.Add(mark);
            }
            return markEnabled;
        }

        #region Writer

        /// <summary>
        /// Opens the data file for writing and starts an empty mark file beside it.
        /// </summary>
        public bool OpenWriter(string path)
        {
            try
            {
                writer = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                filePath = path;
                File.Create(MarkFilePath(path)).Close();
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
                CloseWriter();
                return false;
            }
        }

        /// <summary>
        /// Writes the header; the file's origin is the provider's oldest held number.
        /// </summary>
        public bool WriteInfo()
        {
            try
            {
                fileOriginNo = originNo;
                fileOriginTime = originTime;
                fileDataNum = 0;
                fileMarkNum = 0;
                writer.SetLength(0);
                BinaryWriter bw = new BinaryWriter(writer);
                WriteHeader(bw);
                headerSize = (int)writer.Position;
                writer.Position = sizeof(Int32);
                bw.Write(headerSize);
                writer.Flush();
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
                return false;
            }
        }

        /// <summary>
        /// Appends the records not yet written; numbers no longer held are written as NoData.
        /// </summary>
        public bool WriteData()
        {
            try
            {
                int size = RecordSize;
                BinaryWriter bw = new BinaryWriter(writer);
                writer.Position = headerSize + fileDataNum * size;
                byte[] filler = null;
                for (long no = fileOriginNo + fileDataNum; no < NextNo; no++)
                {
                    byte[] record = GetScanData(no);
                    if (record == null)
                    {
                        record = filler ?? (filler = MakeNoDataRecord());
                    }
                    bw.Write(record);
                }
                fileDataNum = NextNo - fileOriginNo;
                writer.Position = DataNumOffset;
                bw.Write(fileDataNum);
                writer.Flush();
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
                return false;
            }
        }

        /// <summary>
        /// Appends the new marks to the mark file.
        /// </summary>
        public bool WriteMark()
        {
            if (!markEnabled || marks.Count == 0)
            {
                return true;
            }
            try
            {
                using (FileStream stream = new FileStream(MarkFilePath(filePath), FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    WriteMarks(new BinaryWriter(stream), marks);
                }
                marks.Clear();
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
                return false;
            }
        }

        public void CloseWriter()
        {
            if (writer != null)
            {
                writer.Close();
                writer = null;
            }
        }

        /// <summary>
        /// After CloseWriter: moves the marks of the mark file into the data file and deletes
        /// the mark file.
        /// </summary>
        public bool MergeMarkFile()
        {
            string markPath = MarkFilePath(filePath);
            bool result = RecoverFile(filePath, markPath);
            if (result)
            {
                File.Delete(markPath);
            }
            return result;
        }

        /// <summary>
        /// Reopens a data file to record on after its last record: the provider holds that
        /// record, the file's marks go back to a new mark file.
        /// </summary>
        public bool OpenContinueWriter(string path, int capacity)
        {
            string markPath = MarkFilePath(path);
            // a mark file left by a crash is merged first, and the record count set from the file
            bool result = !File.Exists(markPath) || RecoverFile(path, markPath);
            if (result)
            {
                result = OpenReader(path);
            }
            if (result)
            {
                result = ReadMainInfo(true, 1);
                CloseReader();
            }
            if (result)
            {
                this.capacity = capacity;
                try
                {
                    writer = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    filePath = path;
                    writer.SetLength(headerSize + fileDataNum * RecordSize);
                    fileMarkNum = 0;
                    WriteCounts(writer);
                    File.Create(markPath).Close();
                }
                catch (Exception e)
                {
                    LogWriter.Instance.WriteToLog(e);
                    CloseWriter();
                    result = false;
                }
            }
            return result && WriteMark();
        }

        /// <summary>
        /// Lets the recording continue at newStartNo; the numbers between are written as NoData.
        /// </summary>
        public void ExtendProvider(long newStartNo, int capacity)
        {
            this.capacity = capacity;
            if (newStartNo > NextNo)
            {
                records.Clear();
                originTime = TimeOf(newStartNo);
                originNo = newStartNo;
            }
        }

        #endregion

        #region Reader

        public bool OpenReader(string path)
        {
            try
            {
                reader = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                BinaryReader br = new BinaryReader(reader);
                if (reader.Length >= 20 && br.ReadInt32() == FileMagic)
                {
                    headerSize = br.ReadInt32();
                    fileDataNum = br.ReadInt64();
                    fileMarkNum = br.ReadInt32();
                    return true;
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
            }
            CloseReader();
            return false;
        }

        /// <summary>
        /// Reads the header and loads the newest dataNum records (-1: all) into the provider;
        /// with readMarks also the file's marks, as marks not yet written.
        /// </summary>
        public bool ReadMainInfo(bool readMarks, int dataNum)
        {
            try
            {
                reader.Position = 0;
                BinaryReader br = new BinaryReader(reader);
                ReadHeader(br);
                int size = RecordSize;
                long num = (dataNum < 0) ? fileDataNum : Math.Min(dataNum, fileDataNum);
                reader.Position = headerSize + (fileDataNum - num) * size;
                records.Clear();
                for (long i = 0; i < num; i++)
                {
                    records.Add(br.ReadBytes(size));
                }
                originNo = fileOriginNo;
                originTime = fileOriginTime;
                originTime = TimeOf(fileOriginNo + fileDataNum - num);
                originNo = fileOriginNo + fileDataNum - num;
                capacity = (int)Math.Max(capacity, num);
                if (readMarks)
                {
                    reader.Position = headerSize + fileDataNum * size;
                    marks = ReadMarks(br, fileMarkNum);
                }
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
                return false;
            }
        }

        /// <summary>
        /// Reads the records startNo..endNo of the file (narrowed to those it holds); data stays
        /// as it is when there are none.
        /// </summary>
        public bool ReadData(ref long startNo, ref long endNo, ref byte[] data)
        {
            long start = Math.Max(startNo, fileOriginNo);
            long end = Math.Min(endNo, fileOriginNo + fileDataNum - 1);
            if (reader == null || end < start)
            {
                return false;
            }
            int size = RecordSize;
            reader.Position = headerSize + (start - fileOriginNo) * size;
            byte[] buffer = new BinaryReader(reader).ReadBytes((int)(end - start + 1) * size);
            if (buffer.Length != (end - start + 1) * size)
            {
                return false;
            }
            data = buffer;
            startNo = start;
            endNo = end;
            return true;
        }

        public void CloseReader()
        {
            if (reader != null)
            {
                reader.Close();
                reader = null;
            }
        }

        #endregion

        /// <summary>
        /// Merges the marks of markTempFilePath into the data file. The record count is taken from
        /// the file's length unless marks were merged before, so the records written before a
        /// crash are kept. The provider then describes the file (origin, interval, FileDataNum).
        /// </summary>
        public bool RecoverFile(string mainFilePath, string markTempFilePath)
        {
            try
            {
                using (FileStream stream = new FileStream(mainFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    BinaryReader br = new BinaryReader(stream);
                    ReadHeader(br);
                    int size = RecordSize;
                    List<DataMark> all = new List<DataMark>();
                    if (fileMarkNum > 0)
                    {
                        stream.Position = headerSize + fileDataNum * size;
                        all = ReadMarks(br, fileMarkNum);
                    }
                    else
                    {
                        fileDataNum = (size > 0) ? (stream.Length - headerSize) / size : 0;
                    }
                    if (File.Exists(markTempFilePath))
                    {
                        using (FileStream markStream = new FileStream(markTempFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            all.AddRange(ReadMarks(new BinaryReader(markStream), Int32.MaxValue));
                        }
                    }
                    stream.SetLength(headerSize + fileDataNum * size);
                    stream.Position = stream.Length;
                    WriteMarks(new BinaryWriter(stream), all);
                    fileMarkNum = all.Count;
                    WriteCounts(stream);
                }
                records.Clear();
                originNo = fileOriginNo;
                originTime = fileOriginTime;
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
                return false;
            }
        }

        public static string MarkFilePath(string path)
        {
            return path + ".mrk";
        }

        private byte[] MakeNoDataRecord()
        {
            byte[] record = new byte[RecordSize];
            int index = 0;
            foreach (TagInfo tag in tags)
            {
                BitConverter.GetBytes(NoDataStatus).CopyTo(record, index);
                index += sizeof(UInt16) + (tag.channelInfo.type & 0xFF);
            }
            return record;
        }

        private void WriteCounts(FileStream stream)
        {
            BinaryWriter bw = new BinaryWriter(stream);
            stream.Position = DataNumOffset;
            bw.Write(fileDataNum);
            bw.Write(fileMarkNum);
            stream.Flush();
        }

        private void WriteHeader(BinaryWriter bw)
        {
            bw.Write(FileMagic);
            bw.Write(headerSize);
            bw.Write(fileDataNum);
            bw.Write(fileMarkNum);
            bw.Write(fileOriginNo);
            bw.Write(fileOriginTime.ToBinary());
            bw.Write(interval);
            bw.Write(FileGuid.ToByteArray());
            bw.Write(StartGuid.ToByteArray());
            bw.Write(FileHeaderStr ?? "");
            bw.Write(tags.Count);
            foreach (TagInfo tag in tags)
            {
                ChannelInfo ch = tag.channelInfo;
                bw.Write(tag.index);
                bw.Write(ch.no);
                bw.Write(ch.tagNo ?? "");
                bw.Write(ch.tagComment ?? "");
                bw.Write(ch.decimalPoint);
                bw.Write(ch.unit ?? "");
                bw.Write(ch.type);
                bw.Write(ch.min);
                bw.Write(ch.max);
                bw.Write(ch.rangeMin);
                bw.Write(ch.rangeMax);
                bw.Write(ch.origMin);
                bw.Write(ch.origMax);
                bw.Write(ch.alarmTypes.Length);
                foreach (short t in ch.alarmTypes)
                {
                    bw.Write(t);
                }
                bw.Write(ch.alarmValues.Length);
                foreach (double v in ch.alarmValues)
                {
                    bw.Write(v);
                }
            }
        }

        private void ReadHeader(BinaryReader br)
        {
            if (br.ReadInt32() != FileMagic)
            {
                throw new InvalidDataException("Not a data file.");
            }
            headerSize = br.ReadInt32();
            fileDataNum = br.ReadInt64();
            fileMarkNum = br.ReadInt32();
            fileOriginNo = br.ReadInt64();
            fileOriginTime = DateTime.FromBinary(br.ReadInt64());
            interval = br.ReadDouble();
            FileGuid = new Guid(br.ReadBytes(16));
            StartGuid = new Guid(br.ReadBytes(16));
            FileHeaderStr = br.ReadString();
            int tagNum = br.ReadInt32();
            List<TagInfo> list = new List<TagInfo>();
            for (int i = 0; i < tagNum; i++)
            {
                TagInfo tag = new TagInfo();
                ChannelInfo ch = tag.channelInfo;
                tag.index = br.ReadInt16();
                ch.no = br.ReadInt32();
                ch.tagNo = br.ReadString();
                ch.tagComment = br.ReadString();
                ch.decimalPoint = br.ReadInt32();
                ch.unit = br.ReadString();
                ch.type = br.ReadInt32();
                ch.min = br.ReadDouble();
                ch.max = br.ReadDouble();
                ch.rangeMin = br.ReadDouble();
                ch.rangeMax = br.ReadDouble();
                ch.origMin = br.ReadDouble();
                ch.origMax = br.ReadDouble();
                ch.alarmTypes = new short[br.ReadInt32()];
                for (int j = 0; j < ch.alarmTypes.Length; j++)
                {
                    ch.alarmTypes[j] = br.ReadInt16();
                }
                ch.alarmValues = new double[br.ReadInt32()];
                for (int j = 0; j < ch.alarmValues.Length; j++)
                {
                    ch.alarmValues[j] = br.ReadDouble();
                }
                list.Add(tag);
            }
            tags = list;
        }

        private static void WriteMarks(BinaryWriter bw, List<DataMark> list)
        {
            foreach (DataMark mark in list)
            {
                bw.Write(mark.dataNo);
                bw.Write(mark.groupMask);
                bw.Write(mark.comment ?? "");
            }
            bw.Flush();
        }

        /// <summary>
        /// Reads up to count marks; a mark cut short by a crash ends the list.
        /// </summary>
        private static List<DataMark> ReadMarks(BinaryReader br, int count)
        {
            List<DataMark> list = new List<DataMark>();
            try
            {
                for (int i = 0; i < count && br.BaseStream.Position < br.BaseStream.Length; i++)
                {
                    DataMark mark = new DataMark();
                    mark.dataNo = br.ReadInt64();
                    mark.groupMask = br.ReadInt64();
                    mark.comment = br.ReadString();
                    list.Add(mark);
                }
            }
            catch (EndOfStreamException)
            {
            }
            return list;
        }
    }
}
