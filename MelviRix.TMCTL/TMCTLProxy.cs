/*
 * Binds the native tmctl.dll entry points and exposes them as instance methods over an integer
 * session id. Initialize pins the caller's id so the native side can write the new handle into it;
 * the other calls take that id. Receive trims the text buffer to the reported length,
 * ReceiveBlockData reads a length header and then pulls the block in fixed-size chunks, and
 * SearchDevices marshals a preallocated array of fixed-width address records. Results are native
 * codes, with 0 meaning success, or bools compared against that code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace MelviRix.TMCTL
{
    class TMCTLProxy
    {
        public const int TMCTL_WIRE_VXI11 = 8;
        public const int TMCTL_SUCCESS_CODE = 0;
        /// <summary>
        /// Used by the wrapper for its own failures; native codes other than 0 are passed through
        /// as they are.
        /// </summary>
        public const int TMCTL_FAILED_CODE = 1;

        [DllImport("tmctl.dll")]
        private static extern unsafe int TmcInitialize(int wire, String comm, int* id);
        [DllImport("tmctl.dll")]
        private static extern int TmcFinish(int id);
        [DllImport("tmctl.dll")]
        private static extern int TmcSend(int id, String msg);
        [DllImport("tmctl.dll")]       
        private static extern int TmcReceive(int id, StringBuilder sbuff, int blen, ref int rlen);
        [DllImport("tmctl.dll")]
        private static extern int TmcReceiveBlockHeader(int id, ref int length);
        [DllImport("tmctl.dll")]
        private static extern int TmcReceiveBlockData(int id, [Out] byte[] buff, int blen, ref int rlen, ref int end);
        [DllImport("tmctl.dll")]
        private static extern int TmcSetTimeout(int id, int tmo);
        [DllImport("tmctl.dll")]
        private static extern int TmcDeviceClear(int id);
        [DllImport("tmctl.dll")]
        private static extern int TmcGetLastError(int id);

        //Search
        [DllImport("tmctl.dll")]
        private unsafe static extern int TmcSearchDevices(int wire, [In,Out]DEVICELIST[] list, int max, ref int num, String option);

        /// <summary>
        /// Each entry is an inline 64-character ANSI field, so the native side writes into a fixed
        /// buffer per slot.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct DEVICELIST
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
            public string adr;  // IP Address
        }



        //Initialize/Finish
		public unsafe int Initialize(int wire, String comm, ref int id)
		{
			// Pinning keeps the managed id at a fixed address while the native call writes the
			// handle through the pointer.
			fixed (int* pid = &id)
			{
				return TmcInitialize(wire, comm, pid);
			}
		}

        public int Finish(int id)
		{
			return TmcFinish(id);
		}

        //Send
		public int Send(int id, String msg)
		{
			return TmcSend(id, msg);
		}

        //Receive
		public int Receive(int id, [Out]System.Text.StringBuilder buff, int blen, ref int rlen)
		{
			int ret =TmcReceive(id, buff, blen, ref rlen);
            if (ret == TMCTL_SUCCESS_CODE)
            {
                // The builder can hold more characters than the device sent; anything past rlen is
                // removed. Example: length 12 and rlen 10 removes 2 characters.
                int extraLen = buff.Length;
                extraLen -= rlen;
                if (extraLen > 0)
                {
                    buff.Remove(rlen, extraLen);
                }
            }
            return ret;
		}
 
        //Receive Block Data
        public bool ReceiveBlockData(int id, out byte[] buff, int trimTailSize=0, int batchDataSize = 2 * 1024, bool allowEmptyBlock = false)
        {
            // Success needs dataLength plus trimTailSize bytes in total; only the first dataLength
            // go into buff and the tail bytes are read and discarded. A failed chunk stops the
            // loop and returns false with buff partly filled.
            bool success_status = false;
            buff = null;
            int dataLength = 0;
            if (TmcReceiveBlockHeader(id, ref dataLength) == TMCTL_SUCCESS_CODE)
            {
                // A zero length counts as success only when allowEmptyBlock is set, and buff stays
                // null.
                if (dataLength > 0)
                {
                    buff = new byte[dataLength];

                    int hasGetDataLength = 0;
                    int bufferLength = batchDataSize;
                    byte[] buffer = new byte[bufferLength];

                    while (hasGetDataLength < dataLength + trimTailSize)
                    {
                        int end = 0;
                        int readLen = 0;
                        // Example: dataLength 5000, trimTailSize 1 and a 2048 batch request 2048,
                        // 2048 and then 905 bytes; the last copy takes only 904, so the extra byte
                        // is dropped.
                        int reqLen = Math.Min(bufferLength, dataLength + trimTailSize - hasGetDataLength);
                        if (TmcReceiveBlockData(id, buffer, reqLen, ref readLen, ref end) != TMCTL_SUCCESS_CODE )
                            break;

                        if (hasGetDataLength < dataLength)
                            Array.Copy(buffer, 0, buff, hasGetDataLength, Math.Min(readLen, dataLength - hasGetDataLength));
                        hasGetDataLength += readLen;
                    }

                    success_status = hasGetDataLength >= dataLength + trimTailSize;
                }
                else if (allowEmptyBlock)
                {
                    success_status = true;
                }
            }
            return success_status;
        }
        
        //Set Timeout
		public bool SetTimeout(int id, int timeout)
		{
			return TmcSetTimeout(id, timeout) == TMCTL_SUCCESS_CODE;
		}

        //Device Clear
		public bool DeviceClear(int id)
		{
			return TmcDeviceClear(id) == TMCTL_SUCCESS_CODE;
		}

        //Get Last Error
		public int GetLastError(int id)
		{
			return TmcGetLastError(id);
		}

        //Search Devices
        public int SearchDevices(int wire, int maxNum, out List<string> foundAddressList)
        {
            foundAddressList = new List<string>();
            // Every slot starts with an empty address so the marshaller has a string for each
            // entry; only the first resultCount entries are read back after a successful call.
            DEVICELIST[] listBuffer = new DEVICELIST[maxNum]; 
            for(int i=0; i<maxNum; i++)
            {
                listBuffer[i] = new DEVICELIST { adr = "" };
            }

            int resultCount = 0;
            String option = "";

            int ret = TmcSearchDevices( wire, listBuffer, maxNum, ref resultCount, option ) ;
            if (ret == TMCTL_SUCCESS_CODE)
            {
                for (int i = 0; i < resultCount; i++)
                {
                    foundAddressList.Add(listBuffer[i].adr);
                }
            }

            return ret;
        }
    }
}
