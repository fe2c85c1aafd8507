/*
 * Reads bytes from an IComm into a caller's buffer in three ways: up to an end-mark byte, up to an
 * exact byte count, or as an SCPI definite-length block. ReceiveSCPIBlock is built from the
 * exact-count Receive, which it calls once for each part: the '#' header, the length digits, the
 * payload and the trailing bytes. Each loop calls commObj.Receive repeatedly and treats a false
 * result or a zero-byte read as failure, so an idle link ends the call instead of looping forever.
 * No state is kept between calls.
 */
using System;
using System.Linq;

namespace MelviRix.Driver
{
    /// <summary>
    /// 通訊接收時使用的工具類別
    /// </summary>
    class CommHelper
    {
        /// <summary>
        /// 使用特定的通訊方式接收資料,直到端點符號結尾
        /// </summary>
        /// <param name="commObj">通訊物件</param>
        /// <param name="buf">取得資料的記憶體</param>
        /// <param name="length">傳回的資料長度</param>
        /// <param name="recvBlockSizeLimit">每次呼叫接收函數一次最大可接收的資料量</param>
        /// <param name="endMarks">端點字元集合</param>
        /// <param name="headTrimChars">開頭刪除字元集合</param>
        /// <returns>取得資料是否成功</returns>
        public static bool Receive(IComm commObj, byte[] buf, ref int length, int recvBlockSizeLimit, byte[] endMarks, byte[] headTrimChars = null)
        {
            // length counts every byte scanned so far, including leading trim bytes, until the
            // final shift subtracts them.
            length = 0;
            bool ret = true;
            bool isEndMarkFound = false;
            int trimedHeadLength = 0;
            bool isFirstValidCharFound = false;
            // With no trim set, every byte counts as content from the start, so an end mark is
            // honoured even as the first byte.
            if (headTrimChars == null || headTrimChars.Length == 0)
            {
                isFirstValidCharFound = true;
            }

            int start = 0;
            // The loop ends when an end mark is seen, a receive fails or returns nothing, or the
            // buffer fills.
            while (ret && !isEndMarkFound)
            {
                int receivedLength = 0;
                // Each read is capped by both the block limit and the space left after start; e.g.
                // a 64-byte buf with start 60 and limit 16 asks for 4 bytes.
                int recviveSize = Math.Min(recvBlockSizeLimit, buf.Length - start);
                // A successful call that yields zero bytes also counts as failure, which ends the
                // loop with false.
                ret = commObj.Receive(buf, start, recviveSize, ref receivedLength) && receivedLength > 0;
                if (ret)
                {
                    int i = 0;
                    // The flag is set inside the body and i is incremented before the condition
                    // stops the loop, so i ends one past the end mark and the mark itself is
                    // counted in length.
                    for (; i < receivedLength && !isEndMarkFound; i++)
                    {
                        // Trim bytes are skipped only before the first byte outside headTrimChars;
                        // after that they are ordinary content.
                        if (!isFirstValidCharFound)
                        {
                            if (!headTrimChars.Contains(buf[start + i]))
                            {
                                isFirstValidCharFound = true;
                            }
                            else
                            {
                                trimedHeadLength++;
                            }
                        }

                        // A byte found in both sets is treated as trim while still in the leading
                        // run, so it cannot end the message there.
                        if (isFirstValidCharFound && endMarks.Contains(buf[start + i]))
                        {
                            isEndMarkFound = true;
                        }
                    }

                    // Example: block "  AB\n" with trim ' ' and end '\n' gives i = 5, length 5,
                    // trimedHeadLength 2.
                    length += i;

                    // 將多的資料清除掉
                    if (isEndMarkFound)
                    {
                        // Bytes after the end mark in the same block are zeroed and dropped; they
                        // are not kept for a later call.
                        for (; i < receivedLength; i++)
                        {
                            buf[start + i] = 0;
                        }
                    }
                    else
                    {
                        // start only advances when no end mark was found, so the next read appends
                        // right after this block.
                        start += receivedLength;
                    }
                }

                // A full buffer with no end mark fails the call; length still reports what was
                // read.
                if (!isEndMarkFound && length >= buf.Length)
                {
                    ret = false;
                }
            }

            // Shifts the content left over the trimmed head; continuing the example, length
            // becomes 3 and buf starts with "AB\n". Bytes past the new length keep their old
            // values.
            if (ret && trimedHeadLength != 0)
            {
                length -= trimedHeadLength;
                for (int i = 0; i < length; i++)
                {
                    buf[i] = buf[trimedHeadLength + i];
                }
            }

            return ret;
        }

        /// <summary>
        /// 使用特定的通訊方式接收資料,直到讀滿size個位元組並把結果放置到buf裡
        /// </summary>
        /// <param name="commObj">通訊物件</param>
        /// <param name="buf">取得資料的記憶體</param>
        /// <param name="offset">buf的偏移量</param>
        /// <param name="size">欲取得的資料量</param>
        /// <returns>接收是否成功</returns>
        public static bool Receive(IComm commObj, byte[] buf, int offset, int size)
        {
            // Each pass asks only for what is still missing, at offset + total; a size of 0
            // returns true without calling Receive, and on failure buf holds whatever part was
            // already read.
            bool ret = true;
            int total = 0;
            while (total < size & ret)
            {
                int read = 0;
                ret = commObj.Receive(buf, offset + total, size - total, ref read) && read > 0;
                if (ret)
                {
                    total += read;
                }
            }

            return ret;
        }

        /// <summary>
        /// 使用特定的通訊方式接收SCPI格式Block資料
        /// </summary>
        /// <param name="commObj">通訊物件</param>
        /// <param name="buf">取得資料的記憶體</param>
        /// <param name="trimTailSize">刪除結尾的位元組數量</param>
        /// <param name="batchDataSize">需要收取的Block大小</param>
        /// <returns>接收是否成功</returns>
        public static bool ReceiveSCPIBlock(IComm commObj, out byte[] buf, int trimTailSize, int batchDataSize)
        {
            // Expects "#", one digit N, N decimal digits giving the payload length, the payload,
            // then trimTailSize bytes that are read and discarded; e.g. "#3120" followed by 120
            // payload bytes.
            buf = null;
            byte[] tmpBuf = new byte[32];
            bool ret = Receive(commObj, tmpBuf, 0, 2) && tmpBuf[0] == '#';
            if (ret)
            {
                // Any header byte other than '1'..'9' gives a lengthLen outside 1..9, and the call
                // returns false.
                int lengthLen = tmpBuf[1] - '0';
                ret = lengthLen > 0 && lengthLen <= 9 && Receive(commObj, tmpBuf, 0, lengthLen);
                if (ret)
                {
                    // Parses the digits as decimal: "120" gives 1, 12, 120. At most nine digits
                    // always fit in an int.
                    int count = 0;
                    for (int i = 0; i < lengthLen; i++)
                    {
                        int digit = tmpBuf[i] - '0';
                        if (digit < 0 || digit > 9)
                        {
                            ret = false;
                            break;
                        }

                        count = count * 10 + digit;
                    }

                    if (ret)
                    {
                        // buf is allocated before the payload read, so after a failed read it can
                        // be non-null and only partly filled.
                        buf = new byte[count];
                        ret = Receive(commObj, buf, 0, count);
                        if (ret)
                        {
                            // The tail is read into scratch space and discarded; the 32-byte
                            // header buffer is reused unless the tail is larger. With trimTailSize
                            // 0 the read succeeds at once.
                            byte[] tailBuf = trimTailSize > tmpBuf.Length ? new byte[trimTailSize] : tmpBuf;
                            ret = Receive(commObj, tailBuf, 0, trimTailSize);
                        }
                    }
                }
            }

            return ret;
        }
    }
}
