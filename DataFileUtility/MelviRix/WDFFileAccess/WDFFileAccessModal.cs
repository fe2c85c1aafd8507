/*
 * Declares the values and the parameter block used to read WDF data: open modes, result codes,
 * fixed text buffer lengths, sample data types, default access parameter values, and the
 * WDFAccessParam64 struct. The struct uses sequential layout, so its fields are marshalled to
 * unmanaged code in declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace MelviRix.WDFFileAccess
{
    public enum WDFOpenModeKind
    {
        wdfOpenModeNormal = 0,
        wdfOpenModeDualCapture = 1
    }

    /// <summary>
    /// Apart from WDF_OK and the two generic errors, codes are grouped by hundreds: 1 and 2 for
    /// handle and parameter checks, the 100s for opening, allocation and access, the 200s for
    /// version and format, 300 for parameter bounds, and the 900s for data values.
    /// </summary>
    public enum WDFResultKind
    {
        WDF_OK = 0,

        WDF_ERR = 1000,
        WDF_ERR_Error = -1,
        WDF_ERR_InvalidHandle = 1,
        WDF_ERR_InvalidParameter = 2,

        WDF_ERR_Open = 100,
        WDF_ERR_Alloc = 101,
        WDF_ERR_FileAccess = 102,
        WDF_ERR_NotDualCap = 105,

        WDF_ERR_UnknownVersion = 200,
        WDF_ERR_UnknownFormat = 201,

        WDF_ERR_ParamBoundary = 300,

        WDF_ERR_DataValue = 901,
        WDF_ERR_CantReadDataType = 902
    }

    public enum WDFStringLength
    {
        MAX_WDF_TRACE_NAME = 17,
        MAX_WDF_BIT_NAME = 17,
        MAX_WDF_V_UNIT = 17,
        MAX_WDF_H_UNIT = 17,
        MAX_WDF_DATE = 33,
        MAX_WDF_TIME = 33
    }

    public enum WDFVDataType
    {
        // 各データ型のビットデータ数を表しています。
        wdfDataTypeUINT16 = 16,     //符号なし16ビット 
        wdfDataTypeSINT16 = 17,     //符号16ビット
        wdfDataTypeLOGIC16 = 20,    //ロジック16ビット
        wdfDataTypeUINT32 = 32,     //符号なし32ビット 
        wdfDataTypeSINT32 = 33,     //符号32ビット 
        wdfDataTypeFLOAT = 34,      //実数32ビット 
        wdfDataTypeLOGIC32 = 36,    // ロジック 32ビット
    }

    public enum WDFAccessParam64DefaultValue
    {
        WDF_DEFAULT_ACSPRM64_VERSION = 1,
        WDF_DEFAULT_ACSPRM64_PPRATE = 131072,
        WDF_DEFAULT_ACSPRM64_WAVETYPE = 0,   // AC ON 固定値
        WDF_DEFAULT_ACSPRM64_DATATYPE = 0,
        WDF_DEFAULT_ACSPRM64_COMPMODE = 0    //圧縮データ 固定値
    }

    /// <summary>
    /// Field order and widths define the unmanaged layout, so reordering, retyping or removing a
    /// field shifts or resizes what the native side reads. This includes the reserved fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WDFAccessParam64
    {
        public UInt32 version;  // 構造体の version を指します。
        public UInt32 trace;    //トレースファイルの指定番号です。
        public UInt32 block;    //ブロック番号です。
        public Int64 start;
        public Int64 count;
        public Int64 ppRate;
        // これ以降のパラメータは、圧縮処理に影響を与えます。
        // 既存の処理には、いれなくても問題ありません。
        public Int32 waveType;
        public Int32 dataType;  //圧縮処理に使用するデータの型を定義する。
        public Int64 cntOut;    //読み込んだブロック数が返ります。
        public IntPtr dst;      //データの格納先へのポインタです。ここは出力形式ごとのデータ配列型にキャストしたり、メモリのアドレスを直接指定したりしてご使用ください。
        public Int32 box;
        public Int32 compMode;  //圧縮モードを設定する。
        public Int32 rsv1;
        public Int32 rsv2;
        public Int32 rsv3;
        public Int32 rsv4;
    }
}
