/*
 * Reads single records from a recorded data file and decodes them into per-channel values and
 * statuses. Setup checks the file and reads its header once, then closes it. Each ReadData reopens
 * the file, reads one record and closes it again, so no reader stays open between calls.
 * GetDataFromBuffer walks a raw record using the in-memory provider's channel layout and scales
 * values through TransDataByDeciPos.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.Log;

namespace MelviRix.Test.Condition
{
    public class FileCacheDataProvider : FileDataProvider
    {
        /// <summary>
        /// Powers of ten indexed by decimal position, covering positions 0 to 9.
        /// </summary>
        private static int[] deciPosRatios = { 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000, 1000000000 };

        private string filePath;

        public FileCacheDataProvider()
        {
            markEnabled = false;
            filePath = "";
        }

        /// <summary>
        /// Returns false when the file is missing or cannot be opened or its header read; filePath
        /// is kept once the file opens, even if the header read fails.
        /// </summary>
        public bool Setup(string path)
        {
            bool result = File.Exists(path);
            if (result) {
                result = base.OpenReader(path);
                if (result) {
                    result = base.ReadMainInfo(false, -1);
                    base.CloseReader();
                    this.filePath = path;
                }
            }
            return result;
        }

        public bool ReadData(long dataNo, out byte[] data)
        {
            bool result = true;
            data = null;
            try {
                result = base.OpenReader(filePath);
                if (result) {
                    // The same number is passed as start and end to request one record; true can
                    // still come back with data null, which callers check.
                    base.ReadData(ref dataNo, ref dataNo, ref data);
                    base.CloseReader();
                }
            }
            catch (System.Exception ex) {
                LogWriter.Instance.WriteDebugLog(EventLogEntryType.Error, ex.Message);
                base.CloseReader();
                result = false;
            }
            return result;
        }

        public static void GetDataFromBuffer(IDataProvider provider, List<short> channelIndexes, byte[] buffer, out List<double> valueList, out List<ushort> statusList)
        {
            valueList = new List<double>();
            statusList = new List<ushort>();
            // Each tag takes a two-byte status followed by a value. Every tag is walked to keep
            // the offset right, but only tags in channelIndexes are output, in tag order rather
            // than list order.
            int index = 0;
            for (short i = 0; i < provider.TagNum; ++i) {
                IChannel channel = provider.GetChannel(i);
                ushort status = BitConverter.ToUInt16(buffer, index);
                index += sizeof(ushort);
                
                Int32 dataType = channel.GetDataType();
                // Unless all bits of 6145 are set, bit 4096 is cleared before the type is matched
                // below; scaling still receives the unmasked type.
                if ((dataType & 6145) != 6145) {
                    dataType &= ~4096;
                }
                
                if (channelIndexes.Contains(i)) {
                    double value = 0;
                    if (dataType == 6145) {
                        byte valTemp = (buffer[index] > (byte)0) ? (byte)1 : (byte)0;
                        value = TransDataByDeciPos(channel.GetDeciPos(), channel.GetDataType(), valTemp);
                    }
                    else if (dataType == 2 || dataType == 258) {
                        Int16 valTemp = BitConverter.ToInt16(buffer, index);
                        value = TransDataByDeciPos(channel.GetDeciPos(), channel.GetDataType(), valTemp);
                    }
                    else if (dataType == 2050 || dataType == 2306) {
                        UInt16 valTemp = BitConverter.ToUInt16(buffer, index);
                        value = TransDataByDeciPos(channel.GetDeciPos(), channel.GetDataType(), valTemp);
                    }
                    else if (dataType == 4 || dataType == 260) {
                        int valTemp = BitConverter.ToInt32(buffer, index);
                        value = TransDataByDeciPos(channel.GetDeciPos(), channel.GetDataType(), valTemp);
                    }
                    else if (dataType == 2052 || dataType == 2308) {
                        UInt32 valTemp = BitConverter.ToUInt32(buffer, index);
                        value = TransDataByDeciPos(channel.GetDeciPos(), channel.GetDataType(), valTemp);
                    }
                    else if (dataType == 1028 || dataType == 1284 || dataType == 1540) {
                        float valTemp = BitConverter.ToSingle(buffer, index);
                        value = TransDataByDeciPos(channel.GetDeciPos(), channel.GetDataType(), valTemp);
                    }
                    else if (dataType == 1032 || dataType == 1288) {
                        double valTemp = BitConverter.ToDouble(buffer, index);
                        value = TransDataByDeciPos(channel.GetDeciPos(), channel.GetDataType(), valTemp);
                    }
                    else {
                        // An unrecognised type outputs value 0 with status 768, whose high byte is
                        // nonzero, so the sample checks reject it.
                        status = (ushort)768;
                        value = 0;
                    }

                    valueList.Add(value);
                    statusList.Add(status);
                }
                // Advances by the low byte of the type code. Example: type 4 advances 4 bytes,
                // matching the Int32 read.
                index += dataType & 255;
            }
        }

        /// <summary>
        /// Only raw types 2, 2050, 4 and 2052 with a positive deciPos are scaled. Example: Int16
        /// 1234 with deciPos 2 becomes 12.34.
        /// </summary>
        private static double TransDataByDeciPos(int deciPos, int dataType, double data)
        {
            double value = data;
            if (dataType == 2 || 
                dataType == 2050 ||
                dataType == 4 || 
                dataType == 2052) {

                if (deciPos > 0) {
                    value = TransDeciPos(data, deciPos);
                }
            }
            return value;
        }

        private static double TransDeciPos(double value, int deciPos)
        {
            return value/deciPosRatios[deciPos];
        }
    }
}
