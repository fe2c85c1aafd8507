/*
 * Fixed values shared by the VZ driver code: byte and element sizes of packet parts, register
 * start addresses and counts, request function codes, and the codes for per-value data status and
 * whole-unit status.
 */
using System;

namespace MelviRix.Driver.VZ
{
    class Const
    {
        /// <summary>
        /// Seven bytes is the length of the standard Modbus TCP MBAP header.
        /// </summary>
        public const int MSIZE_MBAPHeader = 7;//MBAPヘッダのバイト数
        public const int MSIZE_DateString = 10;//日付文字列の要素数
        public const int MSIZE_TimeString = 12;//時刻文字列の要素数
        public const int MSIZE_DataBlock = 62;//DataBlockのバイト数
        public const int MSIZE_ChInfoBlock = 26;//ChInfoBlockのバイト数
        public const int MSIZE_UserName = 18;//ユーザ名の要素数
        public const int MSIZE_Password = 18;//パスワードの要素数

        /// <summary>
        /// VZ20X builds channel dictionaries keyed 1 to this value, and DataBlock has one field per
        /// channel, data01 to data08, so changing this count also needs matching block fields.
        /// </summary>
        public const int NUM_VZChannel = 8;//最大チャンネル数

        public const int NUM_MaxReadRegister = 100;//最大読込レジスタ数
        public const UInt16 NUMREG_Time = 4;//日時のレジスタ数
        public const UInt16 NUMREG_ChInfo = 13;//チャネル情報のレジスタ数
        public const UInt16 NUMREG_SerialNo = 6;//シリアル番号のレジスタ数
        public const UInt16 NUMREG_Interval = 1;//記録周期のレジスタ数

        public const UInt16 REGADDR_SetTime = 0;//時刻設定開始アドレス
        public const UInt16 REGADDR_GetTime = 4;//時刻取込開始アドレス
        public const UInt16 REGADDR_ChInfo = 6010;//チャネル情報開始アドレス
        public const UInt16 REGADDR_SerialNo = 5520;//シリアル番号開始アドレス
        public const UInt16 REGADDR_UserName = 500;//ログインユーザ名開始アドレス
        public const UInt16 REGADDR_Password = 510;//ログインページワード開始アドレス
        public const UInt16 REGADDR_Interval = 6800;//記録周期開始アドレス

        /// <summary>
        /// 0x03 and 0x10 are the standard Modbus codes for reading holding registers and writing
        /// multiple registers.
        /// </summary>
        public const byte FUNC_Read = 0x03;//Readに使うファンクションコード
        public const byte FUNC_Write = 0x10;//Writeに使うファンクションコード

        /// <summary>
        /// 0x46 and 0x47 lie in the Modbus user-defined function code range, so their meaning comes
        /// from the device rather than the Modbus standard.
        /// </summary>
        public const byte FUNC_Action = 0x46;//Actionに使うファンクションコード
        public const byte FUNC_GetData = 0x47;//GetDataに使うファンクションコード

        /// <summary>
        /// The values up to 0x11 are codes, while 0x40 and 0x80 sit above DATASTS_Mask and act as
        /// separate flag bits.
        /// </summary>
        public const byte DATASTS_None = 0x00;//データステータス値（なし）
        public const byte DATASTS_PlusOver = 0x01;//データステータス値（+OVER）
        public const byte DATASTS_MinusOver = 0x02;//データステータス値（-OVER）
        public const byte DATASTS_OFFData = 0x03;//データステータス値（OFFデータ）
        public const byte DATASTS_NoData = 0x06;//データステータス値（無データ）
        public const byte DATASTS_InvalidData = 0x07;//データステータス値（無効データ）
        public const byte DATASTS_PlusBurnout = 0x08;//データステータス値（+Burnout）
        public const byte DATASTS_MinusBurnout = 0x09;//データステータス値（-Burnout ）
        public const byte DATASTS_ADError = 0x0A;//データステータス値（A/Dエラー）
        public const byte DATASTS_GetTimeError = 0x10;//データステータス値（時刻取込エラー）
        public const byte DATASTS_SyncTimeError = 0x11;//データステータス値（時刻同期エラー）
        public const byte DATASTS_ChangeDataError = 0x40;//データステータス値（変換データエラー）
        public const byte DATASTS_RJCError = 0x80;//データステータス値（RJCエラー）
        /// <summary>
        /// Keeps the low six bits, so the flag bits are removed before a code is compared; for
        /// example 0x81 &amp; 0x3F gives 0x01, the +OVER code.
        /// </summary>
        public const byte DATASTS_Mask = 0x3F;//データステータス値ビットマスク値

        /// <summary>
        /// The four error values are distinct single bits and can be combined in one status word;
        /// VZ20X accepts a batch only when the status equals UNITSTS_None.
        /// </summary>
        public const UInt16 UNITSTS_None = 0x0000;//ユニットステータス値（なし）
        public const UInt16 UNITSTS_ParamError = 0x2000;//ユニットステータス値（パラメータエラー）
        public const UInt16 UNITSTS_SystemError = 0x0100;//ユニットステータス値（システムエラー）
        public const UInt16 UNITSTS_FRAMError = 0x0200;//ユニットステータス値（FRAMエラー）
        public const UInt16 UNITSTS_InputError = 0x0400;//ユニットステータス値（入力エラー）
    }
}
