// Stand-in for the licence library MelviRix.SerialNo, which cannot be had (its key rules are not in
// the repository). It holds no licence and refuses every key: CreateAuth gives no licence, the key
// check fails, nothing is imported or changed, and there is no current or trial licence.
using System;

namespace MelviRix.SerialNo
{
    public enum AuthFunctionCode
    {
        FileConvert,
    }

    /// <summary>
    /// A licence of one device (key "SoftwareID-FunctionCode-DeviceID-KeyNo"); none is ever made.
    /// </summary>
    public class Auth
    {
        private Auth()
        {
        }

        public string SoftWareIDCode { get; private set; }
        public string DeviceIDCode { get; private set; }
        public string DeviceSerialNo { get; private set; }
        public string SerialNo { get; private set; }
        public int FunctionCode { get; private set; }
        public bool IsTrial { get; private set; }
        public bool Expired { get; private set; }

        public bool CheckAuth(AuthFunctionCode code)
        {
            return false;
        }
    }

    /// <summary>
    /// The licence store: always empty.
    /// </summary>
    public static class AuthManager
    {
        public static int GetAuthNum()
        {
            return 0;
        }

        public static Auth GetAuthByIndex(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public static Auth GetCurrentAuth()
        {
            return null;
        }

        public static Auth GetTrialAuth(int functionCode)
        {
            return null;
        }

        public static bool HasAuth(string deviceSerialNo)
        {
            return false;
        }

        public static Auth CreateAuth(string deviceSerialNo, string serialNo)
        {
            return null;
        }

        public static bool ImportAuth(Auth auth)
        {
            return false;
        }

        public static bool ChangeAuth(string deviceSerialNo, string serialNo)
        {
            return false;
        }
    }

    public class SerialNoChecker
    {
        public bool CheckSerialNo(string serialNo)
        {
            return false;
        }
    }
}
