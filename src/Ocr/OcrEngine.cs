/*
 * Wraps a native OCR library and a separate GPU check behind a static API. SetModelDir supplies
 * the model directory and should run first, because InitModels copies the value current at that
 * moment. Under a lock, InitModels builds the init record from native defaults plus fixed
 * overrides, then returns the engine handle, or IntPtr.Zero when GPU use was wanted but no GPU is
 * available. GetTextFromMemory takes that handle, runs OCR on an in-memory image, and returns the
 * recognised text as UTF-8, or null on any failure. The structs and enums mirror native records,
 * so their field order and values must be kept.
 */
using VALMELOR.Foundation.Logging;
using System;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;

namespace VALMELOR.Logical.Ocr
{
    public static class OcrEngine
    {
        public const string BOPU_DLL = "Tools\\mousika\\QmUniOCR.dll";
        public const string IS_GPU_AVAILABLE_DLL = "Tools\\mousika\\isgpuavail.dll";

        [DllImport(BOPU_DLL, CallingConvention = CallingConvention.Cdecl)]
        private extern static void BPOcrPrepare(System.IntPtr InitInfo);

        [DllImport(BOPU_DLL, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr BPOcrInit(System.IntPtr InitInfo);

        [DllImport(BOPU_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private extern static IntPtr BPOcrDoOcr(IntPtr handle, string szImgPath);

        [DllImport(BOPU_DLL, CallingConvention = CallingConvention.Cdecl)]
        private extern static int BPOcrGetLen(IntPtr handle);

        [DllImport(BOPU_DLL, CallingConvention = CallingConvention.Cdecl)]
        private extern static int BPOcrGetResult(IntPtr handle, IntPtr szBuf, int nLen, float nScore);

        [DllImport(BOPU_DLL, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr BPOcrDoOcrMem(IntPtr handle, byte[] pImgBuf, int nLen);

        [DllImport(BOPU_DLL, CallingConvention = CallingConvention.Cdecl)]
        private extern static void BPOcrFree(IntPtr handle);

        [DllImport(BOPU_DLL, CallingConvention = CallingConvention.Cdecl)]
        private extern static void BPOcrDeinit(IntPtr handle);

        [DllImport(IS_GPU_AVAILABLE_DLL, CallingConvention = CallingConvention.Cdecl)]
        private extern static bool IsGPUAvailable();

        /// <summary>
        /// Marshalled in declaration order, so field order and types must match the native
        /// parameter record.
        /// </summary>
        public struct QMOCR_PARAM
        {
            public int num_thread; //用线程数
            public int max_side_len;	//扩展小图
            public float det_db_thresh;        // Threshold of detecting procimity pixals
            public float det_db_box_thresh;    // Threshold of detecting word
            public float det_db_unclip_ratio; // Threshold of detecting 
            public int use_polygon_score;      // Flag of using polygon score
            public float cls_thresh;           // Threshold of segmation score
            public int strength_degree;	           //识别强度
        }

        public enum QMOCR_PIPELINE
        {
            QOP_NONE = 0,
            QOP_OCR = 1,
            QOP_IMG_LANG = 2,
            QOP_OCR_ALL = 0xff,
        }

        public enum QM_OCR_MODEL_TYPE
        {
            QOMT_RAPID = 0,					//快速模型,准确度弱于精细模型
            QOMT_FINE = 1					//精细模型 耗时更长
        }
        public enum QM_OCR_LANG_MASK
        {
            QOL_ALL = 0xff,
            QOL_CH_ENG = (1 << 0),			//中英简体
            QOL_HW_CH_ENG = (1 << 1),		//中英简体 手写
            QOL_KOREAN = (1 << 2),		//韩文
            QOL_MONGOLIA = (1 << 3),		//蒙古文
            QOL_UYGUR = (1 << 4),			//维吾尔文
            QOL_TIBET = (1 << 5),			//藏文
            QOL_OTHER = (1 << 0),		//中文简体 英语 标点
        }

        /// <summary>
        /// Values after QOLO_CH_ENG count up from 0; for example, QOLO_TIBET is 5.
        /// </summary>
        public enum QM_OCR_LANG_TYPE
        {
            QOLO_NONE = -1,
            QOLO_ALL = 0xff,
            QOLO_CH_ENG = 0, //中英简体
            QOLO_HW_CH_ENG, //中英简体 手写
            QOLO_KOREAN, //韩文
            QOLO_MONGOLIA, //蒙古文
            QOLO_UYGUR, //维吾尔文
            QOLO_TIBET, //藏文
            QOLO_OTHER, //中文简体 英语 标点
        }

        /// <summary>
        /// Passed to the library as a pointer to this record in declaration order, so fields can't
        /// be reordered or retyped unless the native side changes too.
        /// </summary>
        public struct QM_OCR_INIT_INFO
        {
            public string szDetModelDir; //detect model 完整路 径

            public QM_OCR_LANG_MASK Lang; //支持的语种集合
            public bool bEncrypted; //加密模型
            public int nThreads; //用线程数
            public QM_OCR_MODEL_TYPE OcrMode; //模型
            public QMOCR_PIPELINE PipLine;//pipeline组成
            public QMOCR_PARAM OcrParam;	   //推理参数 即val.txt
            public QM_OCR_LANG_TYPE DefaultLang;  //构建默认模型 为None时为不构建
            public bool bForceCPU;	          //启动CPU强制计算
            public bool bForceGPU;	              //强制GPU计算
            public int nGUPID;	                  //GPU资源分配号
            public int nBatchSize;	              //每批次处理数量
        };

        /// <summary>
        /// Null until SetModelDir runs, in which case the init record carries a null model
        /// directory.
        /// </summary>
        private static string _modelDir = null;

        public static void SetModelDir(string modelDir)
        {
            _modelDir = modelDir;
        }
        /// <summary>
        /// Serialises calls to InitModels, so only one native initialisation runs at a time.
        /// </summary>
        private static object _initLock = new object();
        public static IntPtr InitModels(bool isForceCPU)
        {
            lock (_initLock)
            {
                // Without forced CPU, a missing GPU makes this return IntPtr.Zero, which
                // GetTextFromMemory treats as no engine and answers with null.
                if (!isForceCPU && !IsGPUAvailable())
                    return IntPtr.Zero;
                var initInfo = new QM_OCR_INIT_INFO();
                var intPtrInit = Marshal.AllocHGlobal(Marshal.SizeOf(initInfo));
                // A zeroed record is written so BPOcrPrepare can fill in the library defaults;
                // they are then read back, so the overrides below apply on top of them.
                Marshal.StructureToPtr(initInfo, intPtrInit, false);
                OcrEngine.BPOcrPrepare(intPtrInit);
                initInfo = Marshal.PtrToStructure<QM_OCR_INIT_INFO>(intPtrInit);
                initInfo.OcrParam.max_side_len = 4000;
                initInfo.OcrParam.det_db_unclip_ratio = 1.2f;
                initInfo.OcrParam.det_db_box_thresh = 0.3f;
                initInfo.Lang = QM_OCR_LANG_MASK.QOL_ALL;
                initInfo.nThreads = 1;
                initInfo.OcrMode = QM_OCR_MODEL_TYPE.QOMT_RAPID;
                initInfo.PipLine = QMOCR_PIPELINE.QOP_OCR_ALL;
                initInfo.bForceCPU = isForceCPU;
                initInfo.szDetModelDir = _modelDir;
                // Passing true frees what the earlier contents referenced before the updated
                // record, including the model directory string, is written over it.
                Marshal.StructureToPtr(initInfo, intPtrInit, true);
                var ret = OcrEngine.BPOcrInit(intPtrInit);
                // The init buffer and its string are released right after BPOcrInit returns, so
                // the native side must not keep the pointer.
                Marshal.DestroyStructure<QM_OCR_INIT_INFO>(intPtrInit);
                Marshal.FreeHGlobal(intPtrInit);
                return ret;
            }
        }

        public static string GetTextFromMemory(byte[] imageStream, IntPtr ocrHandle)
        {
            if (ocrHandle == IntPtr.Zero)
                return null;


            string ret = null;
            try
            {
                // A null image array throws here; the catch logs it and the method returns null.
                IntPtr result = OcrEngine.BPOcrDoOcrMem(ocrHandle, imageStream, imageStream.Length);
                if (result == IntPtr.Zero)
                {
                    return null;
                }
                // Passed with the length to BPOcrGetResult; text is kept only when that call
                // returns a positive value.
                float nScore = 0.5f;
                int nLen = OcrEngine.BPOcrGetLen(result);
                if (nLen > 0)
                {
                    // The buffer is exactly the reported length, and PtrToStringUTF8 reads up to
                    // the first zero byte.
                    IntPtr buffer = Marshal.AllocHGlobal(nLen);
                    if (OcrEngine.BPOcrGetResult(result, buffer, nLen, nScore) > 0)
                    {
                        ret = Marshal.PtrToStringUTF8(buffer);
                    }
                    Marshal.FreeHGlobal(buffer);
                }
                // Releases the native result after the text has been copied out.
                OcrEngine.BPOcrFree(result);
            }
            catch (Exception ex)
            {
                Log.e(ex);
            }
            return ret;
        }

    }
}
