using VALMELOR.Foundation.Logging;
using System;
using System.Runtime.InteropServices;

namespace VALMELOR.Logical.Text
{
    /// <summary>
    /// P/Invoke wrapper for the native document text extractor.
    /// </summary>
    class MousikTextExtractor
    {
        /// <summary>
        /// Negative values and QTS_IO_ERROR are failures; 0 to 3 are success codes naming the text
        /// encoding.
        /// </summary>
        public enum QM_TE_STATUS
        {
            QTS_IO_ERROR = 5,
            QTS_NO_CONTENT = -4,
            QTS_NO_FP = -3,
            QTS_MEMORY_INSUFFICIENT = -2,
            QTS_ERROR = -1,
            //从QTS_OK到QTS_GBK均为成功返回的数值
            QTS_OK = 0,
            QTS_UTF8 = 1,
            QTS_UTF16 = 2,
            QTS_GBK = 3
        };

        //文本提取回调函数
        public delegate void pfnTextExtractCallback(IntPtr data, int len);

        [DllImport("mousikadoctotext.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern QM_TE_STATUS TextExtract(byte[] fileStream, int fileSize, pfnTextExtractCallback cbk);
    }

    public class TextExtractor
    {
        /// <summary>
        /// Returns the text from the last callback that delivered data, or an empty string if none
        /// did; the status code is ignored.
        /// </summary>
        public static string Extract(byte[] filebuf)
        {
            string rstr = "";
            MousikTextExtractor.TextExtract(filebuf, filebuf.Length, delegate (IntPtr data, int len)
            {
                if (data != IntPtr.Zero && len > 0)
                {
                    try
                    {
                        // Reads up to the first zero byte with the ANSI code page, so len is not
                        // used and text after a zero byte is lost.
                        string? str = Marshal.PtrToStringAnsi(data);
                        if(str != null)
                            rstr = str;
                    }
                    catch(Exception e)
                    {
                        Log.e(e);
                    }
                }
            });
            return rstr;
        }
    }
}
