/*
 * Talks to a VZ20X over Modbus/TCP through an IComm. Each public call builds a packed request with
 * a fresh header from MakeHeader and serializes it with ModbusProtocol.ToBytes. Request then sends
 * it and waits for the reply with the same id and function code, and the caller checks the reply's
 * length and decodes its fields. Calls must run one at a time, because they share _transactionId
 * and Request accepts only the id that was handed out last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelviRix.Driver.VZ
{
    /// <summary>
    /// VZ20XとのModbus/TCP通信。要求ごとに応答を待ち、異常応答（ファンクションコード | 0x80）、
    /// 短い応答、通信エラーはfalseを返す。
    /// </summary>
    class VZ20XModbusTCP
    {
        private byte _unitId;
        private IComm _comm;
        /// <summary>
        /// MakeHeader pre-increments this value, so the first request carries 1.
        /// </summary>
        private UInt16 _transactionId = 0;

        public VZ20XModbusTCP(byte unitId, IComm comm)
        {
            _unitId = unitId;
            _comm = comm;
        }

        /// <summary>
        /// ユーザ名、パスワードの順に書き込んでログインする。
        /// </summary>
        public bool Login(string user, string password)
        {
            // The && stops after a failed user-name write, so the password is then not sent.
            return WriteRegisters(Const.REGADDR_UserName, ToAscii(user, Const.MSIZE_UserName))
                && WriteRegisters(Const.REGADDR_Password, ToAscii(password, Const.MSIZE_Password));
        }

        public bool Logout()
        {
            return SendAction(ActionType.Logout);
        }

        /// <summary>
        /// デバイスの時刻を設定する。時刻は年、月、日、時、分、秒×1000＋ミリ秒。
        /// </summary>
        public bool SetTime(DateTime time)
        {
            // Year goes in bytes 0-1, month, day, hour and minute in bytes 2-5, and seconds with
            // milliseconds in bytes 6-7. For example, 12:34:56.789 stores 56789.
            byte[] data = new byte[Const.NUMREG_Time * 2];
            PutUInt16(data, 0, (UInt16)time.Year);
            data[2] = (byte)time.Month;
            data[3] = (byte)time.Day;
            data[4] = (byte)time.Hour;
            data[5] = (byte)time.Minute;
            PutUInt16(data, 6, (UInt16)(time.Second * 1000 + time.Millisecond));
            return WriteRegisters(Const.REGADDR_SetTime, data);
        }

        public bool GetTime(out DateTime time)
        {
            time = DateTime.MinValue;
            byte[] data;
            bool result = ReadRegisters(Const.REGADDR_GetTime, Const.NUMREG_Time, out data);
            if (result)
            {
                try
                {
                    // The millisecond word restores the seconds: 56789 adds 56.789 s. Out-of-range
                    // fields make the constructor throw, and the catch then returns false with
                    // time left at MinValue.
                    time = new DateTime(GetUInt16(data, 0), data[2], data[3], data[4], data[5], 0).AddMilliseconds(GetUInt16(data, 6));
                }
                catch (ArgumentException)
                {
                    result = false;
                }
            }
            return result;
        }

        public bool SendAction(ActionType action)
        {
            return SendBuf((UInt16)action, new byte[0]);
        }

        /// <summary>
        /// アクションコードとそのデータを送る。
        /// </summary>
        public bool SendBuf(UInt16 action, byte[] buf)
        {
            ReqActionPacket packet = new ReqActionPacket()
            {
                header = MakeHeader(4 + buf.Length),
                funcCode = Const.FUNC_Action,
                actionType = (ActionType)action,
            };
            EndianConvertor.Convert(ref packet);
            byte[] reply;
            // Only a three-byte reply counts as success.
            return Request(ModbusProtocol.ToBytes(packet).Concat(buf).ToArray(), out reply) && reply.Length == 3;
        }

        public bool ReadSerialNo(out string serialNo)
        {
            byte[] data;
            bool result = ReadRegisters(Const.REGADDR_SerialNo, Const.NUMREG_SerialNo, out data);
            // Trailing NUL and space padding is trimmed. On failure serialNo is empty.
            serialNo = result ? Encoding.ASCII.GetString(data).TrimEnd('\0', ' ') : "";
            return result;
        }

        /// <summary>
        /// 記録周期を読込む（100ms単位）。
        /// </summary>
        public bool ReadInterval(out TimeSpan interval)
        {
            byte[] data;
            bool result = ReadRegisters(Const.REGADDR_Interval, Const.NUMREG_Interval, out data);
            // A register value of 10 gives 1000 ms. A failed read gives one second.
            interval = result ? TimeSpan.FromMilliseconds(GetUInt16(data, 0) * 100) : new TimeSpan(0, 0, 1);
            return result;
        }

        public bool ReadChInfos(out List<ChInfoBlock> blocks)
        {
            blocks = new List<ChInfoBlock>();
            byte[] data;
            // All channels are read as one range, which ReadRegisters splits into requests if
            // needed. Each block is then cut out at chIndex * MSIZE_ChInfoBlock.
            bool result = ReadRegisters(Const.REGADDR_ChInfo, Const.NUMREG_ChInfo * Const.NUM_VZChannel, out data);
            // Testing result in the loop condition leaves the list empty after a failed read.
            for (int chIndex = 0; result && chIndex < Const.NUM_VZChannel; chIndex++)
            {
                ChInfoBlock block = ModbusProtocol.FromBytes<ChInfoBlock>(data, chIndex * Const.MSIZE_ChInfoBlock);
                EndianConvertor.Convert(ref block);
                blocks.Add(block);
            }
            return result;
        }

        /// <summary>
        /// データを取得する。応答はユニットステータス（2）、データ欠落フラグ（1）、ブロック数（1）、DataBlock×ブロック数。
        /// </summary>
        public bool SendGetData(GetDataType dataType, out DataBlock[] blocks, out UInt16 unitStatus, out bool dataLoss)
        {
            blocks = new DataBlock[0];
            unitStatus = Const.UNITSTS_None;
            dataLoss = false;

            ReqGetDataPacket packet = new ReqGetDataPacket()
            {
                header = MakeHeader(4),
                funcCode = Const.FUNC_GetData,
                dataType = dataType,
            };
            EndianConvertor.Convert(ref packet);
            byte[] reply;
            // Length >= 5 is tested first so that reply[4] exists. The total must then match
            // exactly: 2 blocks of 62 bytes need 5 + 124 = 129 bytes.
            bool result = Request(ModbusProtocol.ToBytes(packet), out reply)
                && reply.Length >= 5 && reply.Length == 5 + reply[4] * Const.MSIZE_DataBlock;
            if (result)
            {
                // The offsets are one past the summary's because pdu[0] holds the function code.
                unitStatus = GetUInt16(reply, 1);
                dataLoss = reply[3] != 0;
                blocks = new DataBlock[reply[4]];
                for (int i = 0; i < blocks.Length; i++)
                {
                    blocks[i] = ModbusProtocol.FromBytes<DataBlock>(reply, 5 + i * Const.MSIZE_DataBlock);
                    EndianConvertor.Convert(ref blocks[i]);
                }
            }
            return result;
        }

        #region Privates

        /// <summary>
        /// レジスタを読込む。一度に読むのはNUM_MaxReadRegisterまで。
        /// </summary>
        bool ReadRegisters(UInt16 startRegister, int regNum, out byte[] data)
        {
            data = new byte[regNum * 2];
            bool result = true;
            for (int done = 0; result && done < regNum; done += Const.NUM_MaxReadRegister)
            {
                // Each request reads at most the limit, starting done registers further on. A
                // range 30 registers longer than the limit goes as one full request and then one
                // of 30.
                int num = Math.Min(Const.NUM_MaxReadRegister, regNum - done);
                ReqPacket packet = new ReqPacket()
                {
                    header = MakeHeader(6),
                    funcCode = Const.FUNC_Read,
                    startRegister = (UInt16)(startRegister + done),
                    regNum = (UInt16)num,
                };
                EndianConvertor.Convert(ref packet);
                byte[] reply;
                // A read reply holds the function code, the byte count and the data. It must
                // therefore be 2 + num * 2 bytes long, with that count in reply[1]. The loop stops
                // at the first failure.
                result = Request(ModbusProtocol.ToBytes(packet), out reply) && reply.Length == 2 + num * 2 && reply[1] == num * 2;
                if (result)
                {
                    Array.Copy(reply, 2, data, done * 2, num * 2);
                }
            }
            return result;
        }

        bool WriteRegisters(UInt16 startRegister, byte[] data)
        {
            // byteNum counts unit id, function code, start register, register count and the
            // byte-count byte (7 in all), plus the data.
            ReqPacket packet = new ReqPacket()
            {
                header = MakeHeader(7 + data.Length),
                funcCode = Const.FUNC_Write,
                startRegister = startRegister,
                regNum = (UInt16)(data.Length / 2),
            };
            EndianConvertor.Convert(ref packet);
            byte[] request = ModbusProtocol.ToBytes(packet).Concat(new byte[] { (byte)data.Length }).Concat(data).ToArray();
            byte[] reply;
            // Only a five-byte reply is accepted.
            return Request(request, out reply) && reply.Length == 5;
        }

        /// <summary>
        /// 要求を送り、同じトランザクションIDと同じファンクションコードの応答のPDUを受け取る。
        /// </summary>
        bool Request(byte[] request, out byte[] pdu)
        {
            pdu = new byte[0];
            byte[] head = new byte[Const.MSIZE_MBAPHeader];
            // Only the fixed-size MBAP header is read first, because its byteNum gives the length
            // of the rest.
            bool result = _comm.Send(request, 0, request.Length) && CommHelper.Receive(_comm, head, 0, head.Length);
            if (result)
            {
                MBAPHeader header = ModbusProtocol.FromBytes<MBAPHeader>(head, 0);
                EndianConvertor.Convert(ref header);
                // A reply with another transaction id, or with nothing after the unit id, is
                // refused.
                result = header.TransactionId == _transactionId && header.byteNum > 1;
                if (result)
                {
                    // byteNum includes the unit id, which was read with the header, so one byte
                    // less remains.
                    pdu = new byte[header.byteNum - 1];
                    // The request's function code sits right after its header. A reply whose code
                    // differs, such as an exception reply, fails here.
                    result = CommHelper.Receive(_comm, pdu, 0, pdu.Length) && pdu[0] == request[Const.MSIZE_MBAPHeader];
                }
            }
            return result;
        }

        /// <summary>
        /// Call this once per request, just before Request, because Request checks the reply
        /// against the latest id.
        /// </summary>
        MBAPHeader MakeHeader(int byteNum)
        {
            return new MBAPHeader()
            {
                TransactionId = ++_transactionId,
                ProtocolId = 0,
                byteNum = (UInt16)byteNum,
                unitId = _unitId,
            };
        }

        static byte[] ToAscii(string text, int size)
        {
            byte[] data = new byte[size];
            // At most size characters are copied and the rest stays zero. A 5-character name in an
            // 18-byte field gets 13 trailing zero bytes.
            Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, size), data, 0);
            return data;
        }

        /// <summary>
        /// BitConverter reads in host order, and the value then goes through
        /// EndianConvertor.Convert, the same conversion the packet structs get.
        /// </summary>
        static UInt16 GetUInt16(byte[] data, int offset)
        {
            return EndianConvertor.Convert(BitConverter.ToUInt16(data, offset));
        }

        static void PutUInt16(byte[] data, int offset, UInt16 value)
        {
            BitConverter.GetBytes(EndianConvertor.Convert(value)).CopyTo(data, offset);
        }

        #endregion
    }
}
