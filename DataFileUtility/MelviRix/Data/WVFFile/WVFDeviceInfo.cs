using System;
using System.Collections.Generic;

namespace MelviRix.Data.WVFFile
{
    /// <summary>
    /// One trace as read from a source file; vResolution and vOffset scale its raw samples.
    /// </summary>
    public class WVFTagInfo
    {
        public string name = "";
        public int blockSize;
        public double vResolution = 1.0;
        public double vOffset;
        public string vUnit = "";
        public int vDecimalPoint;
    }

    /// <summary>
    /// The recording's time base and its traces.
    /// </summary>
    public class WVFDeviceInfo
    {
        public List<WVFTagInfo> tagInfos = new List<WVFTagInfo>();
        public double hResolution = 1.0;
        public double hOffset;
        public string hUnit = "s";
        public DateTime triggerTime;
    }
}
