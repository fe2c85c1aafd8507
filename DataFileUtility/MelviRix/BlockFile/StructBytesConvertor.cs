using System;
using System.Runtime.InteropServices;

namespace MelviRix.BlockFile
{
    public static class StructBytesConvertor
    {
        /// <summary>
        /// Marshals the struct's size of bytes from offset into T (sequential layout).
        /// </summary>
        public static T BytesToStruct<T>(byte[] bytes, int offset) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, offset, buffer, size);
                return (T)Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
