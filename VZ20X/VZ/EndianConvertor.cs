/*
 * Swaps the byte order of multi-byte fields so that packet structs can move between host order and
 * the big-endian byte order Modbus uses on the wire. The struct overloads change their argument in
 * place through ref by sending each numeric field to a scalar overload. Each scalar overload
 * reverses the value's bytes, either through IPAddress.HostToNetworkOrder or through the private
 * byte-array reversal. A swap undone by a second swap gives back the first value, so one method
 * serves both packing requests and unpacking replies.
 */
using System;
using System.Text;
using System.Net;

namespace MelviRix.Driver.VZ
{
    class EndianConvertor
    {
        #region Pack

        /// <summary>
        /// MBAPヘッダのエンディアン変換
        /// </summary>
        public static void Convert(ref MBAPHeader header)
        {
            header.TransactionId = EndianConvertor.Convert(header.TransactionId);
            header.ProtocolId = EndianConvertor.Convert(header.ProtocolId);
            header.byteNum = EndianConvertor.Convert(header.byteNum);
        }

        /// <summary>
        /// Readパケットのエンディアン変換
        /// </summary>
        public static void Convert(ref ReqPacket packet)
        {
            // The header is converted first, then the register start and the register count, so a
            // whole request is ready to send after one call.
            Convert(ref packet.header);
            packet.startRegister = EndianConvertor.Convert(packet.startRegister);
            packet.regNum = EndianConvertor.Convert(packet.regNum);
        }

        /// <summary>
        /// Actionパケットのエンディアン変換
        /// </summary>
        public static void Convert(ref ReqActionPacket packet)
        {
            Convert(ref packet.header);
            // The enum goes through UInt16 so that two bytes are swapped; for example a value of
            // 0x0001 becomes 0x0100, which is meaningful only as wire bytes and not as an enum
            // member.
            packet.actionType = (ActionType)EndianConvertor.Convert((UInt16)packet.actionType);
        }

        /// <summary>
        /// GetDataパケットのエンディアン変換
        /// </summary>
        public static void Convert(ref ReqGetDataPacket packet)
        {
            Convert(ref packet.header);
            packet.dataType = (GetDataType)EndianConvertor.Convert((UInt16)packet.dataType);
        }
        #endregion

        #region Unpack

        /// <summary>
        /// DataBlockのエンディアン変換
        /// </summary>
        public static void Convert(ref DataBlock block)
        {
            // Only the eight data fields are swapped; the date and time byte arrays are read byte
            // by byte as ASCII text, so they stay in the order received.
            block.data01 = EndianConvertor.Convert(block.data01);
            block.data02 = EndianConvertor.Convert(block.data02);
            block.data03 = EndianConvertor.Convert(block.data03);
            block.data04 = EndianConvertor.Convert(block.data04);
            block.data05 = EndianConvertor.Convert(block.data05);
            block.data06 = EndianConvertor.Convert(block.data06);
            block.data07 = EndianConvertor.Convert(block.data07);
            block.data08 = EndianConvertor.Convert(block.data08);
        }

        /// <summary>
        /// ChInfoBlockのエンディアン変換
        /// </summary>
        public static void Convert(ref ChInfoBlock block)
        {
            block.IN = EndianConvertor.Convert(block.IN);
            block.RH = EndianConvertor.Convert(block.RH);
            block.RL = EndianConvertor.Convert(block.RL);
            block.SH = EndianConvertor.Convert(block.SH);
            block.SL = EndianConvertor.Convert(block.SL);
            block.SDP = EndianConvertor.Convert(block.SDP);
            block.BSL = EndianConvertor.Convert(block.BSL);
            block.RJC = EndianConvertor.Convert(block.RJC);
            block.UNIT = EndianConvertor.Convert(block.UNIT);
        }

        #endregion

        #region System Type

        /// <summary>
        /// short型エンディアン変換
        /// </summary>
        public static Int16 Convert(Int16 value)
        {
            return IPAddress.HostToNetworkOrder(value);
        }

        /// <summary>
        /// unsigned
        /// </summary>
        public static UInt16 Convert(UInt16 value)
        {
            return BitConverter.ToUInt16(Convert(BitConverter.GetBytes(value)), 0);
        }

        public static Int32 Convert(Int32 value)
        {
            return IPAddress.HostToNetworkOrder(value);
        }
        public static Int64 Convert(Int64 value)
        {
            return BitConverter.ToInt64(Convert(BitConverter.GetBytes(value)), 0);
        }

        /// <summary>
        /// unsigned
        /// </summary>
        public static UInt64 Convert(UInt64 value)
        {
            return BitConverter.ToUInt64(Convert(BitConverter.GetBytes(value)), 0);
        }

        /// <summary>
        /// The raw bytes are reversed, not the numeric value, so the result is a valid float only
        /// after the matching reverse swap.
        /// </summary>
        public static float Convert(float value)
        {
            return BitConverter.ToSingle(Convert(BitConverter.GetBytes(value)), 0);
        }
        public static double Convert(double value)
        {
            return BitConverter.ToDouble(Convert(BitConverter.GetBytes(value)), 0);
        }

        /// <summary>
        /// char型エンディアン変換（プラットフォーム依存を回避するため、1Byteですが2Byte扱いにしています）
        /// </summary>
        public static char Convert(char value)
        {
            return BitConverter.ToChar(Convert(BitConverter.GetBytes(value)), 0);
        }

        /// <summary>
        /// Swaps the two bytes inside each character while keeping the characters in order, so the
        /// length is unchanged; an empty string gives "".
        /// </summary>
        public static string Convert(string value)
        {
            string retString = "";
            for (int i = 0; i < value.Length; ++i)
            {
                retString += Convert(value[i]);
            }
            return retString;
        }

        /// <summary>
        /// 要素順を入れ替えた配列を返す
        /// </summary>
        static byte[] Convert(byte[] value)
        {
            int byteLength = value.Length;
            byte[] retData = new byte[byteLength];        //戻り値用
            for (int i = 0; i < byteLength; ++i)
            {
                retData[i] = value[byteLength - i - 1];
            }

            return retData;
        }
        #endregion
    }
}
