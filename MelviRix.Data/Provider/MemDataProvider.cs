/*
 * Keeps fixed-size binary scan records in a list, where a record's position is its data number
 * minus originNo and its time is originTime plus that distance times interval seconds. AppendData
 * adds records only in consecutive number order and trims the front beyond capacity, moving
 * originNo and originTime forward together. Reads go through GetScanData, then GetOffsets finds
 * each tag's slot in the record (a 16-bit status word followed by the value), and DecodeValue
 * turns those bytes into a double. The nested Channel wraps one tag index and splits the status
 * word into its two bytes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider
{
    /// <summary>
    /// Scan data held in memory: at most capacity records, the oldest first. Sent to clients as
    /// a data contract.
    /// </summary>
    [DataContract]
    public class MemDataProvider : IDataProvider
    {
        /// <summary>
        /// Powers of ten indexed by a channel's decimalPoint, so only decimal points 0 to 9 can be
        /// looked up.
        /// </summary>
        private static readonly int[] deciPosRatios = { 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000, 1000000000 };

        /// <summary>Status word of a value that is not held.</summary>
        protected const UInt16 NoDataStatus = (UInt16)((int)DataStatus.NoData << 8);

        [DataMember]
        protected List<TagInfo> tags;
        [DataMember]
        protected long originNo;
        [DataMember]
        protected DateTime originTime;
        [DataMember]
        protected double interval;
        [DataMember]
        protected int capacity;
        [DataMember]
        protected bool ringBuffer;
        /// <summary>One raw record per data number, the first is originNo's.</summary>
        [DataMember]
        protected List<byte[]> records;

        /// <summary>
        /// Cached per-tag byte offsets; they are not data members, so after deserialization they
        /// start empty and GetOffsets rebuilds them.
        /// </summary>
        private int[] offsets;
        /// <summary>
        /// The tags list the offsets were computed for; it is compared by reference to detect a
        /// replaced list.
        /// </summary>
        private List<TagInfo> offsetsTags;

        protected MemDataProvider()
            : this(new List<TagInfo>(), 0, DateTime.MinValue, 1, 1000, true)
        {
        }

        /// <param name="ringBuffer">true: a full buffer drops its oldest record; false: appends beyond capacity are refused.</param>
        /// <param name="unused">No behaviour depends on it; callers pass false.</param>
        public MemDataProvider(List<TagInfo> tags, long originNo, DateTime originTime, double interval, int capacity, bool ringBuffer, bool unused = false)
        {
            this.tags = tags ?? new List<TagInfo>();
            this.originNo = originNo;
            this.originTime = originTime;
            this.interval = interval;
            this.capacity = capacity;
            this.ringBuffer = ringBuffer;
            this.records = new List<byte[]>();
        }

        #region IDataProvider

        public long OriginNo
        {
            get { return originNo; }
        }

        public DateTime OriginTime
        {
            get { return originTime; }
        }

        public long NextNo
        {
            // One past the last held number, so an empty provider has NextNo equal to originNo.
            get { return originNo + records.Count; }
        }

        public double Interval
        {
            get { return interval; }
        }

        public long DataNum
        {
            get { return records.Count; }
        }

        public int TagNum
        {
            get { return tags.Count; }
        }

        public List<TagInfo> Tags
        {
            get { return tags; }
        }

        public bool GetTime(long dataNo, out DateTime time)
        {
            // The time is computed even for numbers outside the held range; only the return value
            // says whether it is valid.
            time = TimeOf(dataNo);
            return dataNo >= originNo && dataNo < NextNo;
        }

        public void GetDataRange(out long originNo, out long endNo)
        {
            originNo = this.originNo;
            // An empty provider reports endNo one below originNo, so the range is empty.
            endNo = NextNo - 1;
        }

        public long GetDataNo(DateTime time)
        {
            if (interval <= 0)
            {
                return -1;
            }
            // Rounds to the nearest number: with interval 1 and a time 2.6 s after originTime the
            // result is originNo + 3.
            long no = originNo + (long)Math.Round((time - originTime).TotalSeconds / interval);
            return (no >= originNo && no < NextNo) ? no : -1;
        }

        public byte[] GetScanData(long dataNo)
        {
            if (dataNo < originNo || dataNo >= NextNo)
            {
                return null;
            }
            return records[(int)(dataNo - originNo)];
        }

        public IChannel GetChannel(int index)
        {
            return new Channel(this, index);
        }

        public bool GetData(int tag, long dataNo, out double value, out UInt16 status)
        {
            byte[] record = GetScanData(dataNo);
            if (record == null || tag < 0 || tag >= tags.Count)
            {
                value = Double.NaN;
                status = NoDataStatus;
                return false;
            }
            // The status word comes first in the tag's slot and the value follows it; DecodeValue
            // may overwrite the status if the type is unknown.
            int offset = GetOffsets()[tag];
            status = BitConverter.ToUInt16(record, offset);
            value = DecodeValue(tags[tag].channelInfo, record, offset + sizeof(UInt16), ref status);
            return true;
        }

        public bool GetData(long startNo, long endNo, out IDataProvider data)
        {
            // The requested range is clamped to the held range, and false is returned when nothing
            // is left after clamping.
            long start = Math.Max(startNo, originNo);
            long end = Math.Min(endNo, NextNo - 1);
            data = null;
            if (end < start)
            {
                return false;
            }
            // The copy shares this provider's tags list, and its capacity equals exactly the
            // number of records copied.
            MemDataProvider copy = new MemDataProvider(tags, start, TimeOf(start), interval, (int)(end - start + 1), ringBuffer);
            // GetRange copies the list but not the byte arrays, so the copy and this provider hold
            // the same record buffers.
            copy.records.AddRange(records.GetRange((int)(start - originNo), (int)(end - start + 1)));
            data = copy;
            return true;
        }

        public bool AppendData(long startNo, byte[] scanBuffer)
        {
            int size = RecordSize;
            // With no tags the record size is 0 and nothing can be appended.
            if (scanBuffer == null || size == 0)
            {
                return false;
            }
            if (records.Count == 0)
            {
                // an empty provider starts at the first number appended
                originTime = TimeOf(startNo);
                originNo = startNo;
            }
            bool result = true;
            // Trailing bytes that do not fill a whole record are ignored.
            int count = scanBuffer.Length / size;
            for (int i = 0; i < count && result; i++)
            {
                long no = startNo + i;
                // Numbers already held are skipped, so overlapping appends add only the new tail.
                if (no < NextNo)
                {
                    continue;
                }
                // a gap or a full buffer that may not drop records refuses the rest
                result = (no == NextNo) && (ringBuffer || records.Count < capacity);
                if (result)
                {
                    byte[] record = new byte[size];
                    Buffer.BlockCopy(scanBuffer, i * size, record, 0, size);
                    records.Add(record);
                }
            }
            // Only a ring buffer can exceed capacity in the loop; for example, capacity 3 holding
            // numbers 1 to 3 and appending 4 and 5 gives 5 records, so 2 are dropped and originNo
            // becomes 3.
            int over = records.Count - capacity;
            if (over > 0)
            {
                records.RemoveRange(0, over);
                // originTime is advanced before originNo because TimeOf reads the old originNo.
                originTime = TimeOf(originNo + over);
                originNo += over;
            }
            return result;
        }

        public bool AppendData(IDataProvider data)
        {
            bool result = true;
            // Records are copied one by one and copying stops at the first refused one; a null
            // record from the source also stops it.
            for (long no = data.OriginNo; no < data.NextNo && result; no++)
            {
                result = AppendData(no, data.GetScanData(no));
            }
            return result;
        }

        /// <summary>
        /// Memory data keeps no marks.
        /// </summary>
        public virtual bool AppendMark(DataMark mark)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Bytes of one record: per tag the status word and the value.
        /// </summary>
        protected int RecordSize
        {
            get
            {
                int[] o = GetOffsets();
                return o[o.Length - 1];
            }
        }

        protected DateTime TimeOf(long dataNo)
        {
            try
            {
                // Example: interval 0.5 and a number 4 past originNo gives originTime plus 2
                // seconds; a result outside DateTime's range falls back to MinValue.
                return originTime.AddTicks((long)Math.Round((dataNo - originNo) * interval * TimeSpan.TicksPerSecond));
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Offset of each tag in a record; the last entry is the record size.
        /// </summary>
        private int[] GetOffsets()
        {
            // The cache is rebuilt when the tags list is replaced or its count changes; editing a
            // tag's type in place keeps the old offsets.
            if (offsets == null || offsetsTags != tags || offsets.Length != tags.Count + 1)
            {
                int[] o = new int[tags.Count + 1];
                for (int i = 0; i < tags.Count; i++)
                {
                    // Each slot is 2 status bytes plus the low byte of the type as the value
                    // width; for types 2 and 1032 the offsets are 0, 4 and 14, so a record is 14
                    // bytes.
                    o[i + 1] = o[i] + sizeof(UInt16) + (tags[i].channelInfo.type & 0xFF);
                }
                offsets = o;
                offsetsTags = tags;
            }
            return offsets;
        }

        /// <summary>
        /// Decodes a value by its type code; integer codes 2, 2050, 4 and 2052 are scaled by the
        /// decimal point. An unknown type gives 0 with a bad status.
        /// </summary>
        private static double DecodeValue(ChannelInfo channel, byte[] record, int index, ref UInt16 status)
        {
            int dataType = channel.type;
            // Unless the code contains all bits of 6145, the 4096 bit is cleared before matching,
            // so 4098 is decoded as case 2.
            if ((dataType & 6145) != 6145)
            {
                dataType &= ~4096;
            }
            double value;
            switch (dataType)
            {
                case 6145:
                    // This case reads a single byte and maps any nonzero value to 1.
                    value = record[index] > 0 ? 1 : 0;
                    break;
                case 2:
                case 258:
                    value = BitConverter.ToInt16(record, index);
                    break;
                case 2050:
                case 2306:
                    value = BitConverter.ToUInt16(record, index);
                    break;
                case 4:
                case 260:
                    value = BitConverter.ToInt32(record, index);
                    break;
                case 2052:
                case 2308:
                    value = BitConverter.ToUInt32(record, index);
                    break;
                case 1028:
                case 1284:
                case 1540:
                    value = BitConverter.ToSingle(record, index);
                    break;
                case 1032:
                case 1288:
                    value = BitConverter.ToDouble(record, index);
                    break;
                default:
                    status = (UInt16)768;
                    return 0;
            }
            // Scaling checks the type as given rather than the masked one; for example, raw 12345
            // with decimalPoint 2 gives 123.45.
            if ((channel.type == 2 || channel.type == 2050 || channel.type == 4 || channel.type == 2052) && channel.decimalPoint > 0)
            {
                value /= deciPosRatios[channel.decimalPoint];
            }
            return value;
        }

        /// <summary>
        /// One tag of this provider.
        /// </summary>
        private class Channel : IChannel
        {
            private MemDataProvider provider;
            private int index;

            public Channel(MemDataProvider provider, int index)
            {
                this.provider = provider;
                this.index = index;
            }

            public int GetDataType()
            {
                return provider.tags[index].channelInfo.type;
            }

            public int GetDeciPos()
            {
                return provider.tags[index].channelInfo.decimalPoint;
            }

            public bool GetData(long dataNo, out double value, out DataStatus status, out byte priData)
            {
                UInt16 word;
                bool result = provider.GetData(index, dataNo, out value, out word);
                // The high byte of the status word is the DataStatus and the low byte is returned
                // as priData.
                status = (DataStatus)(word >> 8);
                priData = (byte)(word & 0xFF);
                return result;
            }
        }
    }
}
