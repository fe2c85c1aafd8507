/*
 * Wraps one instrument session over the proxy: Open creates the proxy, initializes a connection
 * into commID and, when given a verifier, checks the model field of the *IDN? reply before keeping
 * the link. Every other member goes through the same proxy and commID, so Open, or SearchDevices
 * for discovery, must run before Send, Receive, QueryValue or Close. Queries are one Send followed
 * by one Receive, with a single trailing newline stripped before the text is parsed or returned.
 * Failures come back as bool or the native integer code, not as exceptions.
 */
using System;
using System.Collections.Generic;

namespace MelviRix.TMCTL
{   
    public class TMCTLComm
    {
        /// <summary>
        /// Stays -1 until a successful Initialize writes the session handle into it through the ref
        /// parameter.
        /// </summary>
        public int commID = -1;
        /// <summary>
        /// Set only when Initialize fails inside Open; later failures do not update it.
        /// </summary>
        public int lastErrCode = 0;
        /// <summary>
        /// Holds the second comma-separated field of the *IDN? reply, and only after the verifier
        /// accepted it.
        /// </summary>
        public string model = "";
        
        /// <summary>
        /// Parser used by the generic QueryValue; returning false leaves the caller's value
        /// untouched.
        /// </summary>
        public delegate bool ParseFun<DataType>(string s, out DataType value);
        /// <summary>
        /// Receives only the model field, for example "B" from the reply "A,B,C,D".
        /// </summary>
        public delegate bool VerifyModelFunc(string modelStr);

        private TMCTLProxy tmctl;

        /// <summary>
        /// Returns true only if initialization succeeded and, when a verifier is given, the reply
        /// had at least three fields and the verifier accepted the second one; any failure after a
        /// successful Initialize closes the session.
        /// </summary>
        public bool Open(string host, int commType = TMCTLProxy.TMCTL_WIRE_VXI11, VerifyModelFunc verifyFunc = null)
        {
            int err = TMCTLProxy.TMCTL_SUCCESS_CODE;
            tmctl = new TMCTLProxy();
            if (tmctl != null)
            {   // 通信初始化
                err = tmctl.Initialize(commType, host, ref commID);
                if (err == TMCTLProxy.TMCTL_SUCCESS_CODE)
                {   // 通信初始化成功，试试通信情况
                    // 设置通信超时时间
                    tmctl.SetTimeout(commID, 30);
                    // 检验器件是否是指定型号
                    if (verifyFunc != null)
                    {
                        // 查询型号相关字符串
                        err = Send("*IDN?")? TMCTLProxy.TMCTL_SUCCESS_CODE: TMCTLProxy.TMCTL_FAILED_CODE;
                        // 读取数据
                        int len = 50;
                        // The reply is limited to 50 characters, so longer identity strings arrive
                        // cut short.
                        string idn = "";
                        int receivedLen = 0;
                        err = Receive(ref idn, len, ref receivedLen);
                        // 解析数据
                        if (err == TMCTLProxy.TMCTL_SUCCESS_CODE)
                        {
                            string[] parts = idn.Split(',');
                            // Three or more fields are required even though only parts[1] is read.
                            if (parts.Length > 2)
                            {
                                err = verifyFunc != null && verifyFunc(parts[1]) ? TMCTLProxy.TMCTL_SUCCESS_CODE : TMCTLProxy.TMCTL_FAILED_CODE;
                                if (err == TMCTLProxy.TMCTL_SUCCESS_CODE)
                                {
                                    model = parts[1];
                                }
                            }
                            else
                            {
                                err = TMCTLProxy.TMCTL_FAILED_CODE;
                            }
                        }
                    }
                }
                else
                {   // 通信初始化失败，查询错误码
                    lastErrCode = GetLastError();
                }
                // 校验失败后关闭
                if (err != TMCTLProxy.TMCTL_SUCCESS_CODE)
                {
                    this.Close();
                }
            }
            return err == TMCTLProxy.TMCTL_SUCCESS_CODE;
        }
        public void Close()
        {
            tmctl.Finish(commID);
        }
        /// <summary>
        /// Returns true when send and receive both succeed, even if parsing fails; in that case
        /// value keeps whatever it held before the call. Example: reply "1.5\n" becomes "1.5"
        /// before parsing.
        /// </summary>
        public bool QueryValue<DataType>(string command, ParseFun<DataType> parseFunc, ref DataType value)
        {
            bool ret = Send(command);
            string response = "";
            if (ret)
                ret = Receive(out response);
            if (ret)
            {
                if(response.Length > 0 && response[response.Length-1] == '\n')
                    response = response.Substring(0, response.Length - 1);
                DataType res;
                if (parseFunc(response, out res))
                {
                    value = res;
                }
            }
            return ret;
        }
        /// <summary>
        /// Unlike the generic overload, value is always assigned: the trimmed reply on success, an
        /// empty string on failure.
        /// </summary>
        public bool QueryValue(string command, out string value)
        {
            bool ret = Send(command);
            string response = "";
            if (ret)
                ret = Receive(out response);
            if (ret)
            {
                if (response.Length > 0 && response[response.Length - 1] == '\n')
                    response = response.Substring(0, response.Length - 1);
                value = response;
            }
            else
            {
                value = "";
            }
            return ret;
        }
        /// <summary>
        /// Strips one trailing newline and then one pair of surrounding quotes, so "\"abc\"\n"
        /// becomes abc; text with only a leading quote is returned unchanged.
        /// </summary>
        public static string ExtractString(string param)
        {
            if (param.Length > 0 && param[param.Length - 1] == '\n')
                param = param.Substring(0, param.Length - 1);
            string ret = param;
            // Quotes are removed when the text has two characters or more, so "\"\"" gives
            // an empty string.
            if (param.Length >= 2 && param[0] == '"' && param[param.Length - 1] == '"')
                ret = param.Substring(1, param.Length - 2);
            return ret;
        }
        /// <summary>
        /// Wraps the text in double quotes without escaping quotes inside it, the reverse of
        /// ExtractString for plain text.
        /// </summary>
        public static string MakeParamString(string str)
        {
            return "\"" + str + "\"";
        }
        public bool Send(string msg)
        {
            return tmctl.Send(commID, msg) == TMCTLProxy.TMCTL_SUCCESS_CODE;
        }
        /// <summary>
        /// Returns the raw native code rather than a bool; blen caps the read, while the builder
        /// capacity is just a starting size, and the proxy trims the builder to rlen on success.
        /// </summary>
        public int Receive(ref string buf, int blen, ref int rlen)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(20000);
            int res = tmctl.Receive(commID, stringBuilder, blen, ref rlen);
            buf = stringBuilder.ToString();
            return res;
        }
        /// <summary>
        /// Reads at most 2000 characters per call, so longer replies need further reads.
        /// </summary>
        public bool Receive(out string buf)
        {
            int bufMaxLen = 2000;
            int receiveLen = 0;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(20000);
            int err = tmctl.Receive(commID, stringBuilder, bufMaxLen, ref receiveLen);
            // receiveLen 有错误码，所以通过返回值传递成功失败
            if (err == TMCTLProxy.TMCTL_SUCCESS_CODE)
            {
                buf = stringBuilder.ToString();
            }
            else
            {
                buf = "";
            }
            return err == TMCTLProxy.TMCTL_SUCCESS_CODE;
        }
        /// <summary>
        /// Passes straight to the proxy; buf is null unless a non-empty block was read.
        /// </summary>
        public bool ReceiveBlockData(out byte[] buf, int trimTailSize = 0, int batchDataSize = 2 * 1024, bool allowEmptyBlock = false)
        {
            return tmctl.ReceiveBlockData(commID, out buf, trimTailSize, batchDataSize, allowEmptyBlock);
        }
        public int GetLastError()
        {
            return tmctl.GetLastError(commID);
        }
        public void SetTimeout(int timeout)
        {
            tmctl.SetTimeout(commID, timeout);
        }

        /// <summary>
        /// Replaces any existing proxy with a new one, so it can run without Open.
        /// </summary>
        public int SearchDevices(int commType, int maxNum, out List<string> foundAddressList)
        {
            tmctl = new TMCTLProxy();
            return tmctl.SearchDevices(commType, maxNum, out foundAddressList);
        }
    }
}
