using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

using ElvoDex.Exceptions;

namespace ElvoDex.Classes
{
    /// <summary>
    /// Base class for moving UTF-8 text between managed strings and unmanaged HGlobal memory. Each
    /// helper below states who owns and frees the block it returns or receives.
    /// </summary>
    public class ZalmetixMarshalHelper
    {
        private readonly ZalmetixTrace tracer = new ZalmetixTrace("ZalmetixMarshalHelper", "Zalmetix Marshalling Helper", TraceLevel.Info);
        protected const int maxLen = 50000;

        /**
         * Frees the matching memory.Note: This method is relevant for the C-Interface of the payment engine only.
         */

        protected void freeUTF8ptr(IntPtr p)
        {
            // Only pass a pointer that came from allocUTF8ptr or stringToUTF8ptr, because
            // FreeHGlobal releases HGlobal memory only.
            tracer.TraceVerbose("Free " + p);
            Marshal.FreeHGlobal(p);
        }

        /**
         * Allocate enough memory for the UTF8 conversion.
         */

        protected IntPtr allocUTF8ptr()
        {
            tracer.TraceVerbose("Alloc maxLen (=" + maxLen + ")");
            // The block is always maxLen (50000) bytes, whatever the text length. The caller owns
            // it and must release it once, through freeUTF8ptr or utf8_ptrToString.
            return Marshal.AllocHGlobal(maxLen);
        }

        /**
         * converts utf8 byte array into a c# string
         */

        protected string utf8_ptrToString(IntPtr p, int arraySize)
        {
            tracer.TraceVerbose("p: " + p + " size: " + arraySize);
            var ret = "";
            byte[] b;
            try
            {
                // Every copied byte becomes part of the string, including any zero. Pass the count
                // of bytes before the terminator, for example the result of getNullIndex.
                b = new byte[arraySize];
                Marshal.Copy(p, b, 0, arraySize);
                ret = Encoding.UTF8.GetString(b);
            }
            catch (Exception e)
            {
                tracer.TraceWarning(e.Message);
                if (e.InnerException != null)
                {
                    tracer.TraceWarning(e.InnerException.Message);
                }
                throw e;
            }
            finally
            {
                // p is freed on success and on failure alike, so the caller must not free it again
                // after this call.
                Marshal.FreeHGlobal(p);
            }
            return ret;
        }

        /**
           * Converts a string into a null terminated utf8 byte array in unmanaged memory.
           */

        protected IntPtr stringToUTF8ptr(string s, out int arrayLen)
        {
            // Only the empty string is rejected. Zero bytes of text would still need a block here,
            // so RTP_MSG_ERR_LEN is raised instead.
            if (s == "")
            {
                tracer.TraceInfo("empty string!!");
                throw new RTPLibException(RTPStatusC.Instance(RTPStatusC.RTPStatus.RTP_MSG_ERR_LEN));
            }

            tracer.TraceVerbose(s);
            // allocate a byte array from the string
            var bytes = Encoding.UTF8.GetBytes(s);
            // The extra byte holds the terminating zero. For example, "abc" gives 3 UTF-8 bytes
            // and a 4-byte nb.
            var nb = new byte[bytes.Length + 1];
            bytes.CopyTo(nb, 0);
            nb[bytes.Length] = 0;

            // alloc some memory
            IntPtr str = Marshal.AllocHGlobal(nb.Length + 4);

            // copy the string to the allocated memory including the terminating 0
            Marshal.Copy(nb, 0, str, nb.Length);
            // arrayLen includes the terminator. For example, "é" is 2 UTF-8 bytes, so arrayLen is
            // 3. The caller owns the returned block and must free it with FreeHGlobal.
            arrayLen = nb.Length;
            tracer.TraceVerbose("array len: " + arrayLen);
            // the unmanaged code might be async so we copy to unmanaged memory
            return str;
        }

        /**
            * Returns the index of the index of the string terminating null in the given pointer.
            */

        protected static int getNullIndex(IntPtr array)
        {
            // The scan reads at most maxLen bytes. A result of maxLen means no zero was found
            // within that limit.
            for (var i = 0; i < maxLen; i++)
            {
                if (Marshal.ReadByte(array, i) == 0)
                    return i;
            }
            return maxLen;
        }

        /**
         * Returns the index of the index of the string terminating null in the given array.
         */

        protected static int getNullIndex(byte[] array)
        {
            // Returns array.Length when there is no zero byte, so the result is always usable as a
            // count of text bytes.
            for (var i = 0; i < array.Length; i++)
            {
                if (array[i] == 0)
                    return i;
            }
            return array.Length;
        }

        protected void setTracingMH(TraceLevel traceLevel, bool fast = false)
        {
            // This affects only this helper's tracer, not other trace sources.
            tracer.setTraceLevel(traceLevel);
            tracer.traceFast = fast;
        }
    }
}
