/*
 * Stand-in for the "Tools\mousika\QmUniOCR.dll" native library, written for this project
 * (the original cannot be had). Implements only the functions src/Ocr/OcrEngine.cs calls:
 * BPOcrPrepare fills default settings, BPOcrInit starts Tesseract (English) through its
 * C API, BPOcrDoOcrMem reads an image from memory with leptonica and recognises it, and
 * BPOcrGetLen / BPOcrGetResult / BPOcrFree hand back and release the UTF-8 text.
 */
#include <leptonica/allheaders.h>
#include <tesseract/capi.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* Layout as .NET marshals OcrEngine.QMOCR_PARAM / QM_OCR_INIT_INFO: sequential, natural
   alignment, string as char*, bool as 4-byte int, enums as int, QMOCR_PARAM inline. */
typedef struct {
    int num_thread;
    int max_side_len;
    float det_db_thresh;
    float det_db_box_thresh;
    float det_db_unclip_ratio;
    int use_polygon_score;
    float cls_thresh;
    int strength_degree;
} QMOCR_PARAM;

typedef struct {
    char *szDetModelDir;   /* tessdata folder here; NULL or "" for Tesseract's default */
    int Lang;
    int bEncrypted;
    int nThreads;
    int OcrMode;
    int PipLine;
    QMOCR_PARAM OcrParam;
    int DefaultLang;
    int bForceCPU;
    int bForceGPU;
    int nGUPID;
    int nBatchSize;
} QM_OCR_INIT_INFO;

_Static_assert(sizeof(QMOCR_PARAM) == 32, "QMOCR_PARAM layout");
_Static_assert(offsetof(QM_OCR_INIT_INFO, Lang) == sizeof(void *), "init layout");
_Static_assert(offsetof(QM_OCR_INIT_INFO, OcrParam) == sizeof(void *) + 20, "init layout");
_Static_assert(offsetof(QM_OCR_INIT_INFO, nBatchSize) == sizeof(void *) + 68, "init layout");

typedef struct { TessBaseAPI *api; pthread_mutex_t lock; } ocr_engine;  /* BPOcrInit handle */
typedef struct { size_t len; char text[]; } ocr_result;                 /* BPOcrDoOcrMem result */

void BPOcrPrepare(QM_OCR_INIT_INFO *info)
{
    if (!info) return;
    /* szDetModelDir is left alone: the caller frees what it marshalled there. */
    info->Lang = 0xff;            /* QOL_ALL */
    info->bEncrypted = 0;
    info->nThreads = 1;
    info->OcrMode = 0;            /* QOMT_RAPID */
    info->PipLine = 1;            /* QOP_OCR */
    info->OcrParam = (QMOCR_PARAM){1, 960, 0.3f, 0.5f, 1.6f, 0, 0.9f, 1};
    info->DefaultLang = 0;        /* QOLO_CH_ENG */
    info->bForceCPU = 1;
    info->bForceGPU = 0;
    info->nGUPID = 0;
    info->nBatchSize = 1;
}

void *BPOcrInit(const QM_OCR_INIT_INFO *info)
{
    const char *dir = info && info->szDetModelDir && *info->szDetModelDir ? info->szDetModelDir : NULL;
    ocr_engine *e = calloc(1, sizeof *e);
    if (!e) return NULL;
    if (!(e->api = TessBaseAPICreate()) || TessBaseAPIInit3(e->api, dir, "eng") != 0) {
        if (e->api) TessBaseAPIDelete(e->api);
        free(e);
        return NULL;
    }
    TessBaseAPISetVariable(e->api, "debug_file", "/dev/null");  /* no resolution chatter */
    pthread_mutex_init(&e->lock, NULL);
    return e;
}

void *BPOcrDoOcrMem(void *handle, const uint8_t *img, int len)
{
    ocr_engine *e = handle;
    ocr_result *r = NULL;
    PIX *pix;
    char *text;
    if (!e || !img || len <= 0 || !(pix = pixReadMem(img, (size_t)len))) return NULL;
    pthread_mutex_lock(&e->lock);
    TessBaseAPISetImage2(e->api, pix);
    text = TessBaseAPIGetUTF8Text(e->api);
    TessBaseAPIClear(e->api);
    pthread_mutex_unlock(&e->lock);
    pixDestroy(&pix);
    if (text) {
        size_t n = strlen(text);
        if (n < INT32_MAX && (r = malloc(sizeof *r + n + 1))) {
            r->len = n;
            memcpy(r->text, text, n + 1);
        }
        TessDeleteText(text);
    }
    return r;
}

int BPOcrGetLen(const void *result)
{
    return result ? (int)((const ocr_result *)result)->len + 1 : 0;
}

/* Copies the text (at most len bytes with the zero, cut on a UTF-8 boundary); returns the
   number of text bytes copied, so 0 for empty text. score is not used. */
int BPOcrGetResult(const void *result, char *buf, int len, float score)
{
    const ocr_result *r = result;
    size_t n;
    (void)score;
    if (!r || !buf || len <= 0) return 0;
    n = r->len < (size_t)len - 1 ? r->len : (size_t)len - 1;
    while (n > 0 && n < r->len && ((unsigned char)r->text[n] & 0xC0) == 0x80) n--;
    memcpy(buf, r->text, n);
    buf[n] = 0;
    return (int)n;
}

void BPOcrFree(void *result)
{
    free(result);
}
