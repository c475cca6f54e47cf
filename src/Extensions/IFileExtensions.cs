/*
 * Derives and caches companion data for a file: extracted text and unpacked contents. GetText and
 * Unpack first check the cached property without a lock, then check again under lock(file) before
 * doing the work, so concurrent callers do not build the same result twice. Text from documents,
 * or from OCR of images, is written as a UTF-16 stream through the CompoundData writer. That
 * stream is exposed as a NativeBlobFile linked both ways with its source. The Is methods classify
 * a file by its extension.
 */
using VALMELOR.Logical.Native;
using VALMELOR.Logical.Ocr;
using VALMELOR.Logical.Text;
using VALMELOR.Logical.Utils;

namespace VALMELOR.Logical.Extensions
{
    public static class IFileExtensions
    {
        public static IFile? GetText(this IFile file, CompoundData cd, IntPtr ocrHandle = default)
        {
            if (file.Text != null)
                return file.Text;

            lock (file)
            {
                if (file.Text != null) return file.Text;
                if (file.IsCommonDoc())
                {
                    var fs = file.ItemLength;
                    // Documents are read whole into memory, so only sizes from 1 byte up to just
                    // under 30 MB are extracted; any other size returns null.
                    if (fs is > 0 and < 30 * 1024 * 1024) // 30MB
                    {
                        var txt = TextExtractor.Extract(file.ReadAllBytes());
                        if (!string.IsNullOrEmpty(txt))
                            return _BlobFileFromText(txt, cd, file);
                    }
                }
                else if (file.IsImage())
                {
                    // Images have no size limit. Empty or failed text is not cached, so a later
                    // call tries again.
                    var txt = OcrEngine.GetTextFromMemory(file.ReadAllBytes(), ocrHandle);
                    if (!string.IsNullOrEmpty(txt))
                        return _BlobFileFromText(txt, cd, file);
                }
            }

            return null;
        }

        /// <summary>
        /// Text is stored as UTF-16 little-endian, so ItemLength is twice the character count: 10
        /// characters give 20 bytes.
        /// </summary>
        private static NativeBlobFile _BlobFileFromText(string text, CompoundData cd, IFile src)
        {
            var bw = System.Text.Encoding.Unicode.GetBytes(text);
            // cd must have both Writer and Reader set; the ! operators only suppress the null
            // warnings.
            var bId = cd.Writer!.WriteStream(bw);
            var h = SafeLogical.SaBlobFileCreate();
            SafeLogical.SaEntrySetItemLength(h, (ulong)bw.Length);
            // The blob is named after its source with ".text" appended, e.g. "report.pdf" becomes
            // "report.pdf.text".
            SafeLogical.SaEntrySetName(h, src.Name + ".text");
            SafeLogical.SaBlobFileSetStreamId(h, bId);
            SafeLogical.SaBlobFileSetReader(h, cd.Reader!.Handle);
            var bf = NativeBlobFile.New(h);
            // Setting src.Text is what the first check in GetText finds on the next call.
            bf.Source = src;
            src.Text = bf;
            return bf;
        }

        public static bool IsCommonDoc(this IFile file)
        {
            // Only a whole listed extension matches. A PossibleExtName, when present, takes
            // priority over ExtName.
            const string exts = "doc/docx/ppt/pptx/xls/xlsx/pdf/wpf/et/dps/dpt/pps/pot";
            if (!string.IsNullOrEmpty(file.PossibleExtName))
                return exts.Split('/').Contains(file.PossibleExtName.ToLower());
            if (string.IsNullOrEmpty(file.ExtName))
                return false;
            return exts.Split('/').Contains(file.ExtName.ToLower());
        }

        /// <summary>
        /// Only a NativeFile can be unpacked; any other file, or a null root, returns null and
        /// caches nothing. With mount, the root is also added as a child of the file's parent; a
        /// file without a parent is cached but not attached.
        /// </summary>
        public static IDirectory? Unpack(this IFile file, CompoundData cd, bool mount = false)
        {
            if (file.UnpackRoot != null)
                return file.UnpackRoot;

            lock (file)
            {
                if (file.UnpackRoot != null) return file.UnpackRoot;
                if (file is NativeFile fe)
                {
                    // The progress object lives only for the native call and is disposed right
                    // after it.
                    using (ProgressWithCancel prog = new ProgressWithCancel())
                    {
                        var rt = Decompress.Decompressor.GetDecompressRoot(fe, cd, prog);
                        if (rt != null)
                        {
                            file.UnpackRoot = rt;
                            if (mount)
                                file.Parent?.AddChild(rt);
                            return rt;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same rule as IsCommonDoc: PossibleExtName wins when set, and only whole listed
        /// extensions match, so "ZIP" matches after lower-casing but "gz" does not.
        /// </summary>
        public static bool IsCompressed(this IFile file)
        {
            const string cmpExts = "7z/bz/zip/tar/tgz/wim/xz/zip/cab/iso/rar";
            if (!string.IsNullOrEmpty(file.PossibleExtName))
                return cmpExts.Split('/').Contains(file.PossibleExtName.ToLower());
            if (string.IsNullOrEmpty(file.ExtName))
                return false;
            return cmpExts.Split('/').Contains(file.ExtName.ToLower());
        }

        /// <summary>
        /// Same rule as the other tests; a file that passes this test is sent to OCR by GetText.
        /// </summary>
        public static bool IsImage(this IFile file)
        {
            const string imageExts = "jpg/jpeg/bmp/png/gif/tiff/tif/webp";
            if (!string.IsNullOrEmpty(file.PossibleExtName))
                return imageExts.Split('/').Contains(file.PossibleExtName.ToLower());
            if (string.IsNullOrEmpty(file.ExtName))
                return false;
            return imageExts.Split('/').Contains(file.ExtName.ToLower());
        }
    }
}
