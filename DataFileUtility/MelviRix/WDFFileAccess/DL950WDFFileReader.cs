/*
 * Binds the native WDF access library for C# callers. A caller opens a file with WdfOpenFileEx to
 * get a handle, passes it with a trace and block index to the getters, which hand back their
 * values through ref arguments or StringBuilder buffers, and releases it with WdfCloseFile.
 * WdfGetScaleWave64 wraps the raw wave read: it fills the access parameter block with its
 * defaults, lends the native side an unmanaged buffer, and copies the samples read into a managed
 * array.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MelviRix.WDFFileAccess
{
    /// <summary>
    /// Calls of the native WDF access library (WDFFileAccess.dll; here the stand-in
    /// stubs/WDFFileAccess, bin/libWDFFileAccess.so). Each returns a WDFResultKind number.
    /// String buffers take at least the WDFStringLength of their field.
    /// </summary>
    public static class DL950WDFFileReader
    {
        /// <summary>
        /// Every import below binds to this one library name.
        /// </summary>
        private const string DllName = "WDFFileAccess.dll";

        /// <summary>
        /// The path goes to native code as an ANSI string; the handle is passed by reference so the
        /// native side can write the new handle into it.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern int WdfOpenFileEx(ref IntPtr handle, string path, WDFOpenModeKind mode);

        [DllImport(DllName)]
        public static extern int WdfCloseFile(ref IntPtr handle);

        [DllImport(DllName)]
        public static extern int WdfGetTraceNumber(IntPtr handle, ref uint traceNumber);

        /// <summary>
        /// The native code writes into the StringBuilder's own buffer, so its Capacity must already
        /// be large enough before the call.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern int WdfGetTraceName(IntPtr handle, uint trace, StringBuilder name);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern int WdfGetDate(IntPtr handle, uint trace, uint block, StringBuilder date);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern int WdfGetTime(IntPtr handle, uint trace, uint block, StringBuilder time);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern int WdfGetVUnit(IntPtr handle, uint trace, uint block, StringBuilder unit);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern int WdfGetHUnit(IntPtr handle, uint trace, uint block, StringBuilder unit);

        [DllImport(DllName)]
        public static extern int WdfGetHResolution(IntPtr handle, uint trace, uint block, ref double value);

        [DllImport(DllName)]
        public static extern int WdfGetRawHResolution(IntPtr handle, uint trace, uint block, ref double value);

        [DllImport(DllName)]
        public static extern int WdfGetHOffset(IntPtr handle, uint trace, uint block, ref double value);

        [DllImport(DllName)]
        public static extern int WdfGetVResolution(IntPtr handle, uint trace, uint block, ref double value);

        [DllImport(DllName)]
        public static extern int WdfGetVOffset(IntPtr handle, uint trace, uint block, ref double value);

        [DllImport(DllName)]
        public static extern int WdfGetVMaxData(IntPtr handle, uint trace, uint block, ref double value);

        [DllImport(DllName)]
        public static extern int WdfGetVMinData(IntPtr handle, uint trace, uint block, ref double value);

        /// <summary>
        /// The size comes back as a 64-bit count.
        /// </summary>
        [DllImport(DllName)]
        public static extern int WdfGetBlockSize64(IntPtr handle, uint trace, uint block, ref long blockSize);

        [DllImport(DllName)]
        public static extern int WdfGetVDataType(IntPtr handle, uint trace, uint block, ref WDFVDataType dataType);

        /// <summary>
        /// The extern is private and overloaded by the public wrapper of the same C# name;
        /// EntryPoint pins the native symbol it calls.
        /// </summary>
        [DllImport(DllName, EntryPoint = "WdfGetScaleWave64")]
        private static extern int WdfGetScaleWave64(IntPtr handle, ref WDFAccessParam64 param);

        /// <summary>
        /// Reads up to count samples of dataSize bytes from sample start of a trace's block:
        /// readLen is the number read and data holds their bytes (null on an error).
        /// </summary>
        public static int WdfGetScaleWave64(IntPtr handle, uint trace, uint block, long start, long count, int dataSize, ref long readLen, out byte[] data)
        {
            data = null;
            // Only trace, block, start and count come from the caller; the rest take the library's
            // default values.
            WDFAccessParam64 param = new WDFAccessParam64()
            {
                version = (uint)WDFAccessParam64DefaultValue.WDF_DEFAULT_ACSPRM64_VERSION,
                trace = trace,
                block = block,
                start = start,
                count = count,
                ppRate = (long)WDFAccessParam64DefaultValue.WDF_DEFAULT_ACSPRM64_PPRATE,
                waveType = (int)WDFAccessParam64DefaultValue.WDF_DEFAULT_ACSPRM64_WAVETYPE,
                dataType = (int)WDFAccessParam64DefaultValue.WDF_DEFAULT_ACSPRM64_DATATYPE,
                compMode = (int)WDFAccessParam64DefaultValue.WDF_DEFAULT_ACSPRM64_COMPMODE,
            };
            // count * dataSize is computed as a long, so large reads do not overflow int
            // arithmetic; e.g. count 1000 with dataSize 2 allocates 2000 bytes.
            IntPtr buffer = Marshal.AllocHGlobal(new IntPtr(count * dataSize));
            try
            {
                // The native side writes the samples into this buffer.
                param.dst = buffer;
                int result = WdfGetScaleWave64(handle, ref param);
                // On any other result, readLen stays as the caller passed it and data stays null.
                if (result == (int)WDFResultKind.WDF_OK)
                {
                    readLen = param.cntOut;
                    // The copy covers only cntOut samples, so when fewer than count were read,
                    // e.g. 400 of 1000 with dataSize 2, data holds 800 bytes.
                    data = new byte[param.cntOut * dataSize];
                    Marshal.Copy(buffer, data, 0, data.Length);
                }
                return result;
            }
            finally
            {
                // Runs whether the call succeeds, fails or throws; data is already a managed copy
                // by then, so freeing the buffer does not affect it.
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
