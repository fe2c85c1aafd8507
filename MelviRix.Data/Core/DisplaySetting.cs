/*
 * Holds a test's display layout, meaning groups of waves with their axes, plus data marks, and
 * turns it into bytes and back. GetBytes walks the DisplaySetting fields, then each GroupSetting,
 * its WaveSetting entries and their AxisSetting, in a fixed field order. Parse reads that same
 * order back through the Read methods, so any change to a Write method must be mirrored in its
 * Read method. Save and Load wrap these for the .pts file with marks included, and they log
 * failures and report them as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelviRix.Log;

namespace MelviRix.Data.Core
{
    /// <summary>
    /// Each enum below is written as its Int32 value and read back by an unchecked cast, so
    /// reordering members changes what saved bytes mean, and an out-of-range number from the bytes
    /// is kept as it is.
    /// </summary>
    public enum LabelMode
    {
        OnlyCh,
        fixedRevI
    }

    public enum DigitFormat
    {
        NORMAL,
        digit_auto
    }

    public enum MeterType
    {
        NORMAL,
        LINE
    }

    public enum AxisType
    {
        NORMAL,
        auto
    }

    public enum TitleMode
    {
        AUTO,
        @fixed
    }

    /// <summary>
    /// Display layout of a test's data (groups, waves, marks); kept in the test's .pts file and
    /// sent to clients as bytes. Layout (little-endian): Int32 version, Int32 group count, Int32
    /// waves per group, showAlarm, labelMode, autoX, autoY; per group its fields and the count of
    /// waves that follow (up to the last one with a logical channel), then those waves; with marks,
    /// Int32 count and per mark its key, data number, group mask and comment.
    /// </summary>
    public class DisplaySetting
    {
        /// <summary>
        /// Parse rejects bytes whose first Int32 differs from this and leaves the setting
        /// unchanged.
        /// </summary>
        private const int Version = 1;

        public GroupSetting[] groups;
        /// <summary>Marks by key; keys are given in the order the marks are added.</summary>
        public SortedList<int, DataMark> dataMarks = new SortedList<int, DataMark>();
        public bool showAlarm;
        public LabelMode labelMode;
        public bool autoX;
        public bool autoY;

        /// <summary>
        /// Every group gets the same number of waves, because GetBytes writes only the count of
        /// groups[0] and Parse gives every group that many.
        /// </summary>
        public DisplaySetting(int groupNum, int wavePerGroup)
        {
            groups = new GroupSetting[groupNum];
            for (int i = 0; i < groupNum; i++)
            {
                groups[i] = new GroupSetting(wavePerGroup);
            }
        }

        public void AddMark(DataMark mark)
        {
            // Keys come from the largest key rather than the count, since the SortedList keeps
            // keys ascending. With keys 0, 1, 2 the next key is 3, and after 1 is deleted the next
            // is still 3. After 2 is deleted, the next key is 2 again.
            int key = (dataMarks.Count > 0) ? dataMarks.Keys[dataMarks.Count - 1] + 1 : 0;
            dataMarks.Add(key, mark);
        }

        /// <summary>
        /// Takes the groups of groupMask off the marks on data numbers start..end (end -1: to the
        /// newest); a mark left in no group is deleted.
        /// </summary>
        public void DeleteMark(long groupMask, long start, long end)
        {
            // Iterates over a copy because removing from the SortedList while enumerating it would
            // throw. For example, groupMask 0b0110 on a mark with mask 0b0111 leaves 0b0001 and
            // the mark stays, but on a mark with 0b0100 it leaves 0 and the mark is removed. Marks
            // in range whose mask is already 0 are removed too.
            foreach (KeyValuePair<int, DataMark> pair in dataMarks.ToList())
            {
                DataMark mark = pair.Value;
                if (mark.dataNo >= start && (end < 0 || mark.dataNo <= end))
                {
                    mark.groupMask &= ~groupMask;
                    if (mark.groupMask == 0)
                    {
                        dataMarks.Remove(pair.Key);
                    }
                }
            }
        }

        public void ResetMarks()
        {
            dataMarks.Clear();
        }

        public byte[] GetBytes(bool withMarks)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(stream);
            // BinaryWriter writes bools as one byte and strings with a length prefix, which is
            // what the BinaryReader in Parse expects.
            bw.Write(Version);
            bw.Write(groups.Length);
            // With no groups the wave count written is 0.
            bw.Write(groups.Length > 0 ? groups[0].waves.Length : 0);
            bw.Write(showAlarm);
            bw.Write((int)labelMode);
            bw.Write(autoX);
            bw.Write(autoY);
            foreach (GroupSetting g in groups)
            {
                g.Write(bw);
            }
            if (withMarks)
            {
                bw.Write(dataMarks.Count);
                foreach (KeyValuePair<int, DataMark> pair in dataMarks)
                {
                    bw.Write(pair.Key);
                    bw.Write(pair.Value.dataNo);
                    bw.Write(pair.Value.groupMask);
                    // A null comment is written as an empty string because BinaryWriter rejects
                    // null strings; group names and axis titles get the same treatment.
                    bw.Write(pair.Value.comment ?? "");
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Takes the layout (and with withMarks the marks) from GetBytes' form; bytes of another
        /// form leave the setting as it was.
        /// </summary>
        public bool Parse(byte[] data, bool withMarks)
        {
            try
            {
                // Everything is read into locals and assigned only at the end, so an exception or
                // a version mismatch halfway leaves the current setting untouched. Short or
                // malformed input, null data, a negative group count, a wave count above
                // wavePerGroup or a duplicate mark key all throw here and end as a logged false.
                BinaryReader br = new BinaryReader(new MemoryStream(data));
                if (br.ReadInt32() != Version)
                {
                    return false;
                }
                GroupSetting[] newGroups = new GroupSetting[br.ReadInt32()];
                int wavePerGroup = br.ReadInt32();
                bool newShowAlarm = br.ReadBoolean();
                LabelMode newLabelMode = (LabelMode)br.ReadInt32();
                bool newAutoX = br.ReadBoolean();
                bool newAutoY = br.ReadBoolean();
                for (int i = 0; i < newGroups.Length; i++)
                {
                    newGroups[i] = new GroupSetting(wavePerGroup);
                    newGroups[i].Read(br);
                }
                // Without withMarks the current marks are kept, and any mark bytes after the
                // groups are left unread.
                SortedList<int, DataMark> newMarks = dataMarks;
                if (withMarks)
                {
                    newMarks = new SortedList<int, DataMark>();
                    for (int n = br.ReadInt32(); n > 0; n--)
                    {
                        int key = br.ReadInt32();
                        // The initializer assigns in the written order, which matches the dataNo,
                        // groupMask, comment order used by GetBytes.
                        newMarks.Add(key, new DataMark() { dataNo = br.ReadInt64(), groupMask = br.ReadInt64(), comment = br.ReadString() });
                    }
                }
                groups = newGroups;
                showAlarm = newShowAlarm;
                labelMode = newLabelMode;
                autoX = newAutoX;
                autoY = newAutoY;
                dataMarks = newMarks;
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
                return false;
            }
        }

        /// <summary>
        /// Writes the .pts file: the layout with its marks.
        /// </summary>
        public bool Save(string path)
        {
            try
            {
                // Write failures, such as a missing folder or a locked file, are logged and give
                // false.
                File.WriteAllBytes(path, GetBytes(true));
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
                return false;
            }
        }

        public bool Load(string path)
        {
            try
            {
                // Parse logs its own failures; this catch covers reading the file, such as a
                // missing path.
                return Parse(File.ReadAllBytes(path), true);
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
                return false;
            }
        }
    }

    /// <summary>
    /// One display group: its waves and view state.
    /// </summary>
    public class GroupSetting
    {
        /// <summary>ARGB colours handed out by GetColor, one after the other.</summary>
        private static readonly int[] colors =
        {
            unchecked((int)0xFFFF0000), unchecked((int)0xFF0000FF), unchecked((int)0xFF008000), unchecked((int)0xFFFF00FF),
            unchecked((int)0xFF00C0C0), unchecked((int)0xFFFF8000), unchecked((int)0xFF800080), unchecked((int)0xFF808000),
            unchecked((int)0xFF000080), unchecked((int)0xFF800000), unchecked((int)0xFF008080), unchecked((int)0xFF404040),
            unchecked((int)0xFFFF80C0), unchecked((int)0xFF80C000), unchecked((int)0xFF0080FF), unchecked((int)0xFFC0A000)
        };

        public bool use;
        public string groupName = "";
        public int zoneMode;
        /// <summary>Data numbers per line; -100 scales the X axis automatically.</summary>
        public int dataPerLine = 1;
        public long cursorA = -1;
        public long cursorB = -1;
        public long viewStartDataNo;
        public WaveSetting[] waves;

        /// <summary>
        /// waveNum fixes the array that Read fills, so a stored wave count above it makes Parse
        /// fail.
        /// </summary>
        public GroupSetting(int waveNum)
        {
            waves = new WaveSetting[waveNum];
            for (int i = 0; i < waveNum; i++)
            {
                waves[i] = new WaveSetting();
            }
        }

        public static int GetColor(int index)
        {
            // Indices wrap over the sixteen colours, so 17 gives the second colour, and -3 is
            // taken as 3 and gives the fourth.
            return colors[Math.Abs(index) % colors.Length];
        }

        internal void Write(BinaryWriter bw)
        {
            bw.Write(use);
            bw.Write(groupName ?? "");
            bw.Write(zoneMode);
            bw.Write(dataPerLine);
            bw.Write(cursorA);
            bw.Write(cursorB);
            bw.Write(viewStartDataNo);
            int count = waves.Length;
            // Trailing waves with no logical channel are not written. With channels 5, -1, 7, -1
            // the count is 3, and the interior -1 wave is still written in full.
            while (count > 0 && waves[count - 1].logicalChNo < 0)
            {
                count--;
            }
            bw.Write(count);
            for (int i = 0; i < count; i++)
            {
                waves[i].Write(bw);
            }
        }

        internal void Read(BinaryReader br)
        {
            use = br.ReadBoolean();
            groupName = br.ReadString();
            zoneMode = br.ReadInt32();
            dataPerLine = br.ReadInt32();
            cursorA = br.ReadInt64();
            cursorB = br.ReadInt64();
            viewStartDataNo = br.ReadInt64();
            // Only the first count waves are read; the rest keep their current values, which on a
            // group built by Parse are the WaveSetting defaults.
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                waves[i].Read(br);
            }
        }
    }

    /// <summary>
    /// One wave of a group: the logical channel it shows (-1: none) and how.
    /// </summary>
    public class WaveSetting
    {
        /// <summary>
        /// A value of -1 also lets GroupSetting.Write drop this wave when it is trailing.
        /// </summary>
        public long logicalChNo = -1;
        public bool use;
        public double scaleMin;
        public double scaleMax = 100;
        public double zoneMin;
        public double zoneMax = 100;
        public DigitFormat format;
        public MeterType meterType;
        public int color;
        public AxisSetting yAxis = new AxisSetting();

        /// <summary>
        /// Field order here must match Read exactly, because the stream carries no field tags or
        /// sizes that could recover from a mismatch.
        /// </summary>
        internal void Write(BinaryWriter bw)
        {
            bw.Write(logicalChNo);
            bw.Write(use);
            bw.Write(scaleMin);
            bw.Write(scaleMax);
            bw.Write(zoneMin);
            bw.Write(zoneMax);
            bw.Write((int)format);
            bw.Write((int)meterType);
            bw.Write(color);
            yAxis.Write(bw);
        }

        internal void Read(BinaryReader br)
        {
            logicalChNo = br.ReadInt64();
            use = br.ReadBoolean();
            scaleMin = br.ReadDouble();
            scaleMax = br.ReadDouble();
            zoneMin = br.ReadDouble();
            zoneMax = br.ReadDouble();
            format = (DigitFormat)br.ReadInt32();
            meterType = (MeterType)br.ReadInt32();
            color = br.ReadInt32();
            yAxis.Read(br);
        }
    }

    /// <summary>
    /// The Y axis of a wave: its number, scale type, title, four trip lines and grid.
    /// </summary>
    public class AxisSetting
    {
        public short no;
        public AxisType type;
        public TitleMode titleMode;
        public string title = "";
        /// <summary>
        /// The trip arrays are written and read without a stored length, using tripUse.Length for
        /// all three arrays, so all three must keep at least that length and stay the same on both
        /// sides.
        /// </summary>
        public bool[] tripUse = new bool[4];
        public double[] tripValue = new double[4];
        public int[] tripColor = new int[4];
        /// <summary>Wave drawn in front (-1: none).</summary>
        public long frontChNo = -1;
        public bool gridUse;
        public double gridValue = 1.0;

        internal void Write(BinaryWriter bw)
        {
            bw.Write(no);
            bw.Write((int)type);
            bw.Write((int)titleMode);
            bw.Write(title ?? "");
            for (int i = 0; i < tripUse.Length; i++)
            {
                bw.Write(tripUse[i]);
                bw.Write(tripValue[i]);
                bw.Write(tripColor[i]);
            }
            bw.Write(frontChNo);
            bw.Write(gridUse);
            bw.Write(gridValue);
        }

        internal void Read(BinaryReader br)
        {
            no = br.ReadInt16();
            type = (AxisType)br.ReadInt32();
            titleMode = (TitleMode)br.ReadInt32();
            title = br.ReadString();
            for (int i = 0; i < tripUse.Length; i++)
            {
                tripUse[i] = br.ReadBoolean();
                tripValue[i] = br.ReadDouble();
                tripColor[i] = br.ReadInt32();
            }
            frontChNo = br.ReadInt64();
            gridUse = br.ReadBoolean();
            gridValue = br.ReadDouble();
        }
    }
}
