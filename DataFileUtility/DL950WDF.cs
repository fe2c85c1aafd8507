/*
 * Recognises a particular WDF-style waveform file and reads its device information. IsDL950WDFFile
 * checks a fixed four-byte signature and a device-name prefix, reading both directly from the
 * start of the file. ReadWDFFile uses WDFBlockFile to read the header and then the "ShDR" block.
 * It maps that block onto DL950InfoBlock to get the firmware version, the device serial number and
 * the module type of each of the eight module slots. Both methods open the file themselves, so no
 * earlier call is needed, and ReadWDFFile reports failure through its return value and the log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using MelviRix.BlockFile;
using MelviRix.Log;
using MelviRix.WDFFileAccess;

namespace DataFileUtility
{
    class DL950WDF
    {
        public static bool IsDL950WDFFile(string path)
        {
            bool isMatch = false;
            // FileShare.ReadWrite lets the check open a file that another process still holds open
            // for writing.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BinaryReader sr = new BinaryReader(fs))
                {
                    // ReadBytes returns fewer than four bytes on a short file, so the length test
                    // keeps the index checks inside the array.
                    byte[] bytArr = sr.ReadBytes(4);
                    isMatch = bytArr.Length == 4 && bytArr[0] == 37 && bytArr[1] == 87 && bytArr[2] == 68 && bytArr[3] == 70;
                    if (isMatch)
                    {
                        // Skips the 28 bytes after the signature, so the next 32 bytes, starting
                        // at offset 32, are read as the ASCII device name.
                        bytArr = sr.ReadBytes(28);
                        bytArr = sr.ReadBytes(32);
                        string deviceName = Encoding.ASCII.GetString(bytArr);
                        // StartsWith ignores any padding that follows the name in the 32-byte
                        // field, and it also works on a shorter read near the end of the file.
                        isMatch = deviceName.StartsWith("DL950");
                    }
                }
            }
            return isMatch;
        }

        public static bool ReadWDFFile(string filePath, out string version, out string deviceSerialNo, out List<string> moduleList)
        {
            bool isSuccess = false;

            version = "";
            deviceSerialNo = "";
            // Outputs start as an empty string and an empty list, so callers get these values on
            // any failure, including an exception.
            moduleList = new List<string>();

            WDFBlockFile wdfFile = new WDFBlockFile();

            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader sr = new BinaryReader(fs, Encoding.UTF8))
                    {
                        // Each later step runs only when the previous one succeeded: first the
                        // header, then the block lookup, then the struct mapping.
                        isSuccess = wdfFile.ReadHeader(sr);

                        if (isSuccess)
                        {
                            // Get Info Block
                            byte[] infoBytes = null;
                            isSuccess = wdfFile.ReadBlock(sr, "ShDR", out infoBytes);

                            if (isSuccess)
                            {
                                int infoSize = Marshal.SizeOf(typeof(DL950InfoBlock));

                                // The block bytes are laid out from offset 0 onto DL950InfoBlock,
                                // whose marshalled fields total 888 bytes.
                                DL950InfoBlock infoBlock = StructBytesConvertor.BytesToStruct<DL950InfoBlock>(infoBytes, 0);

                                if (!string.IsNullOrEmpty(infoBlock.firmVersion))
                                {
                                    version = infoBlock.firmVersion;
                                }

                                if (!string.IsNullOrEmpty(infoBlock.deviceSerialNo))
                                {
                                    deviceSerialNo = infoBlock.deviceSerialNo;
                                }

                                List<string> moduleTypeList = new List<string>();
                                if (infoBlock.modules != null)
                                {
                                    // Each of the eight slots adds its moduleType, including empty
                                    // slots, so the list has eight entries whenever the array is
                                    // present.
                                    infoBlock.modules.ToList().ForEach(b => moduleTypeList.Add(b.moduleType));
                                }
                                moduleList = moduleTypeList;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                // Any exception, such as a missing or locked file, is logged with its full text
                // and turned into a false result.
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, $"Failed to Open in BlockFileAccess. Path:{filePath}, Exception:{ex.ToString()}");
            }

            return isSuccess;
        }

        /// <summary>
        /// The layout has only byte-sized fields, so there is no padding. Three 16-byte strings sit
        /// at offsets 0, 16 and 32, followed by 416 unread bytes. The serial number is at 464 and
        /// the eight 44-byte module slots start at 480. Then come 52 bytes and a 4-byte end mark,
        /// for 888 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        private struct DL950InfoBlock
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string company;               // size=16

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string deviceType;               // size=16

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string firmVersion;               // size=16

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 416)]
            public byte[] unkonwn00;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string deviceSerialNo;               // size=16

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public DL950ModuleBlock[] modules;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 52)]
            public byte[] unkonwn01;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] endMark;      // size=4
        };

        /// <summary>
        /// One 44-byte module slot holds a type name, a serial number and 12 unread bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        private struct DL950ModuleBlock
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string moduleType;               // size=16

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string moduleSerialNo;               // size=16

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] unkonwn00;
        };

    }
}
