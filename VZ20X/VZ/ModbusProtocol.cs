/*
 * Moves packed packet structs to and from byte arrays through unmanaged memory, and turns a raw
 * reading with its status byte into a double. The Modbus/TCP client builds its requests with
 * ToBytes and decodes its replies with FromBytes.
 */
using System;
using System.Runtime.InteropServices;

namespace MelviRix.Driver.VZ
{
    class ModbusProtocol
    {
        /// <summary>
        /// デバイスの値を実数に変換する。+OVER、+Burnoutは+∞、-OVER、-Burnoutは-∞、他の異常はNaN。
        /// </summary>
        public static double ConvertData(Int32 data, byte status, int decimalPoint)
        {
            // Bits outside the mask are ignored.
            switch (status & Const.DATASTS_Mask)
            {
                case Const.DATASTS_None:
                    // The value is scaled by the decimal point: 12345 with decimalPoint 2 gives
                    // 123.45.
                    return data / Math.Pow(10, decimalPoint);
                case Const.DATASTS_PlusOver:
                case Const.DATASTS_PlusBurnout:
                    return double.PositiveInfinity;
                case Const.DATASTS_MinusOver:
                case Const.DATASTS_MinusBurnout:
                    return double.NegativeInfinity;
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// パケット構造体をバイト列にする
        /// </summary>
        public static byte[] ToBytes<T>(T packet) where T : struct
        {
            // Pack = 1 leaves no padding, so a ReqPacket gives 12 bytes.
            int size = Marshal.SizeOf(typeof(T));
            byte[] buf = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(packet, ptr, false);
                Marshal.Copy(ptr, buf, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return buf;
        }

        /// <summary>
        /// バイト列のoffsetからパケット構造体を取り出す
        /// </summary>
        public static T FromBytes<T>(byte[] buf, int offset) where T : struct
        {
            // Pinning fixes the array's address while offset is added to it. Marshal.SizeOf(T)
            // bytes must remain from offset, and the client's reply-length checks make sure of
            // that.
            GCHandle handle = GCHandle.Alloc(buf, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
