using System;
using System.IO;

namespace MelviRix.Data.Core
{
    public static class DataProviderHelper
    {
        /// <summary>
        /// Buffer capacity in data numbers for the given minutes of data, at least 1000.
        /// </summary>
        public static int CalcMaxDataNum(double interval, int minutes)
        {
            double num = interval > 0 ? minutes * 60 / interval : 0;
            return (int)Math.Min(Int32.MaxValue, Math.Max(1000, num));
        }

        /// <summary>
        /// Raw records of startNo..endNo (endNo -1: up to the newest), at most maxCount of them.
        /// The range is narrowed to what was served; with nothing to serve, endNo = startNo - 1
        /// and null is returned.
        /// </summary>
        public static byte[] MakeScanData(IDataProvider provider, ref long startNo, ref long endNo, int maxCount)
        {
            long start = Math.Max(startNo, provider.OriginNo);
            long end = (endNo < 0) ? provider.NextNo - 1 : Math.Min(endNo, provider.NextNo - 1);
            if (end - start + 1 > maxCount)
            {
                end = start + maxCount - 1;
            }
            if (end < start)
            {
                endNo = startNo - 1;
                return null;
            }

            MemoryStream stream = new MemoryStream();
            for (long no = start; no <= end; no++)
            {
                byte[] record = provider.GetScanData(no);
                stream.Write(record, 0, record.Length);
            }
            startNo = start;
            endNo = end;
            return stream.ToArray();
        }
    }
}
