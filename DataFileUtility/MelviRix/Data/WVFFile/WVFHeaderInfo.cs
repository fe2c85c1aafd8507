/*
 * Turns the in-memory header of a waveform file into a text of [section] lines and Key=Value lines
 * and writes it to disk. The header is three parts that Save reads in order: publicInfo for the
 * [Public] section, privateInfo for [Private], and groups, whose traces each get their own
 * section. TraceTotalNumber and GroupNumber are written as stored, not counted from groups, so the
 * caller must keep them matching the lists. Save returns false, and logs the error, when the file
 * cannot be written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using MelviRix.Log;

namespace MelviRix.Data.WVFFile
{
    public class WVFPublicInfo
    {
        public int traceTotalNum;
        public int groupNum;
    }

    public class WVFPrivateInfo
    {
        public int stdBlockSize;
        /// <summary>
        /// Written with the "R" format and the invariant culture, so the text parses back to the
        /// same double on any machine.
        /// </summary>
        public double stdHResolution;
        /// <summary>
        /// Per trace, the sample of its block where the data starts.
        /// </summary>
        public List<long> startOffsets = new List<long>();
    }

    public class WVFTraceInfo
    {
        public string traceName = "";
        public int blockSize;
        public double vResolution;
        public double vOffset;
        public string vUnit = "";
        public double hResolution;
        public double hOffset;
        public string hUnit = "";
        public DateTime triggerTime;
        public int vDecimalPoint;
        public string vDataType = "";
        public int vMaxData;
        public int vMinData;
    }

    public class WVFGroupInfo
    {
        public int blockNum;
        public int traceNum;
        public List<WVFTraceInfo> traces = new List<WVFTraceInfo>();
    }

    /// <summary>
    /// Header (.hdr) of a .wvf file: a text of [section] lines and Key=Value lines (README).
    /// </summary>
    public class WVFHeaderInfo
    {
        /// <summary>
        /// Written as the [Public] section.
        /// </summary>
        public WVFPublicInfo publicInfo = new WVFPublicInfo();
        public WVFPrivateInfo privateInfo = new WVFPrivateInfo();
        /// <summary>
        /// Each group's list position gives its section number, starting at 1.
        /// </summary>
        public List<WVFGroupInfo> groups = new List<WVFGroupInfo>();

        public bool Save(string path)
        {
            var c = CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            sb.AppendLine("[Public]");
            sb.AppendLine("TraceTotalNumber=" + publicInfo.traceTotalNum);
            sb.AppendLine("GroupNumber=" + publicInfo.groupNum);
            sb.AppendLine("[Private]");
            sb.AppendLine("StdBlockSize=" + privateInfo.stdBlockSize);
            // "R" with the invariant culture always uses '.' as the decimal point, whatever the
            // user's locale, and keeps enough digits to round-trip, e.g. 0.1 is written "0.1".
            sb.AppendLine("StdHResolution=" + privateInfo.stdHResolution.ToString("R", c));
            // Offsets are comma-joined in trace order with no spaces, e.g. 0,128,256; an empty
            // list writes "StartOffsets=" with nothing after it.
            sb.AppendLine("StartOffsets=" + string.Join(",", privateInfo.startOffsets));
            for (int g = 0; g < groups.Count; g++)
            {
                sb.AppendLine($"[Group{g + 1}]");
                sb.AppendLine("BlockNumber=" + groups[g].blockNum);
                sb.AppendLine("TraceNumber=" + groups[g].traceNum);
                for (int t = 0; t < groups[g].traces.Count; t++)
                {
                    WVFTraceInfo trace = groups[g].traces[t];
                    // Trace sections carry both 1-based numbers, so the first trace of the second
                    // group is headed [Group2.Trace1].
                    sb.AppendLine($"[Group{g + 1}.Trace{t + 1}]");
                    sb.AppendLine("TraceName=" + trace.traceName);
                    sb.AppendLine("BlockSize=" + trace.blockSize);
                    sb.AppendLine("VDataType=" + trace.vDataType);
                    sb.AppendLine("VResolution=" + trace.vResolution.ToString("R", c));
                    sb.AppendLine("VOffset=" + trace.vOffset.ToString("R", c));
                    sb.AppendLine("VUnit=" + trace.vUnit);
                    sb.AppendLine("VMaxData=" + trace.vMaxData);
                    sb.AppendLine("VMinData=" + trace.vMinData);
                    sb.AppendLine("VDecimalPoint=" + trace.vDecimalPoint);
                    sb.AppendLine("HResolution=" + trace.hResolution.ToString("R", c));
                    sb.AppendLine("HOffset=" + trace.hOffset.ToString("R", c));
                    sb.AppendLine("HUnit=" + trace.hUnit);
                    // With the invariant culture the '/' separators stay '/' and the time has
                    // millisecond precision, e.g. 2024/01/05 13:07:09.250.
                    sb.AppendLine("TriggerTime=" + trace.triggerTime.ToString("yyyy/MM/dd HH:mm:ss.fff", c));
                }
            }

            try
            {
                // Replaces any existing file at path.
                File.WriteAllText(path, sb.ToString());
                return true;
            }
            catch (Exception ex)
            {
                // The exception does not propagate; it is logged with the path, and the caller
                // only sees false.
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, $"Failed to save wvf header:{path}, {ex.Message}");
                return false;
            }
        }
    }
}
