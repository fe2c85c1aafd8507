using System;
using System.Collections.Generic;

namespace MelviRix.Data.Core
{
    /// <summary>
    /// Scan data numbered by data number: one raw record per number holding, for each tag, a
    /// UInt16 status (high byte: DataStatus, low byte: alarm bits of levels 1-4) and a value of
    /// (type &amp; 0xFF) bytes. The time of a number is OriginTime + (no - OriginNo) * Interval.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>Oldest data number held.</summary>
        long OriginNo { get; }

        /// <summary>Time of OriginNo.</summary>
        DateTime OriginTime { get; }

        /// <summary>One past the newest data number held.</summary>
        long NextNo { get; }

        /// <summary>Seconds per data number.</summary>
        double Interval { get; }

        /// <summary>Number of data numbers held.</summary>
        long DataNum { get; }

        int TagNum { get; }

        List<TagInfo> Tags { get; }

        /// <summary>Time of any data number; true when the number is held.</summary>
        bool GetTime(long dataNo, out DateTime time);

        /// <summary>Held range, both ends included.</summary>
        void GetDataRange(out long originNo, out long endNo);

        /// <summary>Data number at a time, -1 when none is held.</summary>
        long GetDataNo(DateTime time);

        /// <summary>Raw record of one data number, null when not held.</summary>
        byte[] GetScanData(long dataNo);

        IChannel GetChannel(int index);

        /// <summary>Value and status word of one tag at one data number.</summary>
        bool GetData(int tag, long dataNo, out double value, out UInt16 status);

        /// <summary>Copy of the held part of startNo..endNo; null when nothing is held there.</summary>
        bool GetData(long startNo, long endNo, out IDataProvider data);

        /// <summary>Appends raw records numbered from startNo; numbers already held are skipped.</summary>
        bool AppendData(long startNo, byte[] scanBuffer);

        bool AppendData(IDataProvider data);

        bool AppendMark(DataMark mark);
    }

    /// <summary>
    /// One tag of a provider.
    /// </summary>
    public interface IChannel
    {
        /// <summary>Type code of the value; its low byte is the value's size.</summary>
        int GetDataType();

        int GetDeciPos();

        /// <summary>priData is the low byte of the status word (alarm bits).</summary>
        bool GetData(long dataNo, out double value, out DataStatus status, out byte priData);
    }
}
