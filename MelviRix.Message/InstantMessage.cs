/*
 * Captures one coded event as a value record. Alloc takes the next number from the shared counter,
 * formats the text from the code's resource string and the args, and stamps the local time. It
 * keeps the code and args, so GetDisplayMessage can rebuild the text later. The category is not
 * stored; it is derived from the code.
 */
using System;
using System.Text;
using System.Threading;

namespace MelviRix.Message
{
    public struct InstantMessage
    {
        /// <summary>
        /// Shared by both Alloc overloads; the increment is atomic, so concurrent callers each
        /// receive their own number.
        /// </summary>
        private static long messageNo = 0;

        public long MessageNo { get; set; }
        public string Message { get; set; }
        public InstantMessageCode Code { get; set; }
        /// <summary>
        /// Integer division by 100 gives the category, so code 305 maps to category value 3 and
        /// codes 300 to 399 share it.
        /// </summary>
        public InstantMessageType Type { get { return (InstantMessageType)((int)this.Code / 100); } }
        public DateTime Time { get; set; }
        public long ObjectID { get; set; }
        public object[] Args { get; set; }


        public string GetDisplayMessage()
        {
            // Rebuilds the text from Code and Args at each call instead of returning the Message
            // formatted at Alloc time.
            return string.Format(ResourceHelper.Helper.GetString(this.Code), this.Args);
        }


        public static InstantMessage Alloc(InstantMessageCode code, params object[] args)
        {
            InstantMessage info = new InstantMessage();
            // Increment returns the new counter value, so subtracting one numbers messages from
            // zero: the first Alloc gets 0, the next 1.
            info.MessageNo = Interlocked.Increment(ref messageNo) - 1;
            info.Message = string.Format(ResourceHelper.Helper.GetString(code), args);
            info.Code = code;
            info.Time = DateTime.Now;
            // -1 is the ObjectID used when the caller supplies none; the other overload stores the
            // given id.
            info.ObjectID = -1;
            info.Args = args;
            return info;
        }

        public static InstantMessage Alloc(long objectID, InstantMessageCode code, params object[] args)
        {
            InstantMessage info = new InstantMessage();
            info.MessageNo = Interlocked.Increment(ref messageNo) - 1;
            info.Message = string.Format(ResourceHelper.Helper.GetString(code), args);
            info.Code = code;
            info.Time = DateTime.Now;
            info.ObjectID = objectID;
            info.Args = args;
            return info;
        }
    }
}
