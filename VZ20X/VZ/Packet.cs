/*
 * Wire layouts of the Modbus/TCP requests and of the blocks inside replies. Sequential layout with
 * Pack = 1 lets ModbusProtocol marshal each struct field after field with no padding. The client
 * passes each struct through EndianConvertor.Convert before it sends a request or after it
 * receives a reply.
 */
using System;
using System.Runtime.InteropServices;

namespace MelviRix.Driver.VZ
{
    /// <summary>
    /// アクションコード（ファンクションコード0x46）
    /// </summary>
    enum ActionType : UInt16
    {
        StartMeas = 1,//測定開始
        StopMeas = 2,//測定停止
        Logout = 3,//ログアウト
    }

    /// <summary>
    /// データ取得種別（ファンクションコード0x47）
    /// </summary>
    enum GetDataType : UInt16
    {
        NewData = 1,//未取得の新しいデータ
    }

    /// <summary>
    /// MBAPヘッダ（7バイト）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct MBAPHeader
    {
        public UInt16 TransactionId;
        public UInt16 ProtocolId;
        /// <summary>
        /// This count covers unitId and the PDU after it. A read request gives 6: unit id, function
        /// code, start register and register count.
        /// </summary>
        public UInt16 byteNum;//ユニットID以降のバイト数
        public byte unitId;
    }

    /// <summary>
    /// Read/Writeパケット（Writeはこの後にバイト数とデータが続く）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct ReqPacket
    {
        public MBAPHeader header;
        public byte funcCode;
        public UInt16 startRegister;
        public UInt16 regNum;
    }

    /// <summary>
    /// Actionパケット（この後にアクションのデータが続く）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct ReqActionPacket
    {
        public MBAPHeader header;
        public byte funcCode;
        /// <summary>
        /// ActionType's UInt16 base type makes this field two bytes long, so byteNum 4 counts the
        /// unit id, the function code and this code.
        /// </summary>
        public ActionType actionType;
    }

    /// <summary>
    /// GetDataパケット
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct ReqGetDataPacket
    {
        public MBAPHeader header;
        public byte funcCode;
        public GetDataType dataType;
    }

    /// <summary>
    /// 1行分の測定データ（62バイト）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct DataBlock
    {
        /// <summary>
        /// ByValArray embeds the fixed-size arrays inline. The 32 bytes of values and the 8 status
        /// bytes leave 22 of the block's 62 bytes for the two strings.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Const.MSIZE_DateString)]
        public byte[] date;//yyyy/MM/dd
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Const.MSIZE_TimeString)]
        public byte[] time;//HH:mm:ss.fff
        public Int32 data01;
        public Int32 data02;
        public Int32 data03;
        public Int32 data04;
        public Int32 data05;
        public Int32 data06;
        public Int32 data07;
        public Int32 data08;
        public byte status01;
        public byte status02;
        public byte status03;
        public byte status04;
        public byte status05;
        public byte status06;
        public byte status07;
        public byte status08;
    }

    /// <summary>
    /// 1チャネル分のチャネル情報（26バイト）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct ChInfoBlock
    {
        public Int16 IN;//入力タイプ
        public Int32 RH;//レンジ上限
        public Int32 RL;//レンジ下限
        public Int32 SH;//スケール上限
        public Int32 SL;//スケール下限
        public Int16 SDP;//小数点位置
        public Int16 BSL;//バーンアウト
        public Int16 RJC;//基準接点補償
        /// <summary>
        /// Without U2 a char would marshal as one ANSI byte under the default character set. Two
        /// bytes bring the block to 2 + 16 + 6 + 2 = 26.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)]
        public char UNIT;//単位
    }
}
