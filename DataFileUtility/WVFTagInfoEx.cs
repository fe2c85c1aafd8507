using MelviRix.Data.WVFFile;

namespace DataFileUtility
{
    public class WVFTagInfoEx : WVFTagInfo
    {
        public int vMaxData = 0;
        public int vMinData = 0;

        public string vDataType = "";
        /// <summary>
        /// Kept per trace because the device-level resolution is overwritten in calibration mode.
        /// </summary>
        public double hRawResolution = 1.0; // if calibration, means resoluation before calibration.
    }
}
