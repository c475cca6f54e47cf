/*
 * Passes a whole file buffer to a native text extractor, which returns text through a callback,
 * then decodes those bytes with the encoding implied by the returned status.
 */
using VALMELOR.Foundation.Logging;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace VALMELOR.Logical.Text
{
    class MousikTextExtractor
    {
        /// <summary>
        /// These values are part of the native contract and must not change.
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
        /// Returns the text from the last callback that delivered data, decoded as the status
        /// names, or an empty string if none did.
        /// </summary>
        public static string Extract(byte[] filebuf)
        {
            string rstr = "";
            byte[]? bytes = null;
            // A null filebuf throws at filebuf.Length before the native call, outside any catch.
            var status = MousikTextExtractor.TextExtract(filebuf, filebuf.Length, delegate (IntPtr data, int len)
            {
                if (data != IntPtr.Zero && len > 0)
                {
                    try
                    {
                        // All len bytes are kept, zero bytes included.
                        bytes = new byte[len];
                        Marshal.Copy(data, bytes, 0, len);
                    }
                    catch(Exception e)
                    {
                        Log.e(e);
                    }
                }
            });
            // Without data the status is never consulted, so a failure and an empty document both
            // give an empty string.
            if (bytes != null)
            {
                // Required before code page 936 can be fetched on .NET Core. GBK maps to 936 and
                // UTF16 to Encoding.Unicode; every other status, errors included, maps to UTF-8.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                var encoding = status switch
                {
                    MousikTextExtractor.QM_TE_STATUS.QTS_UTF16 => Encoding.Unicode,
                    MousikTextExtractor.QM_TE_STATUS.QTS_GBK => Encoding.GetEncoding(936),
                    _ => Encoding.UTF8,
                };
                rstr = encoding.GetString(bytes);
            }
            return rstr;
        }
    }
}
