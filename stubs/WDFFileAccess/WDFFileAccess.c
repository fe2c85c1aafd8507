/*
 * Stand-in for the native WDF access library WDFFileAccess.dll, which cannot be had here. Built
 * as libWDFFileAccess.so, which Mono loads for "WDFFileAccess.dll". It has the functions that
 * DL950WDFFileReader imports and reads the WDF layout written down in README ("Data files (.wdf)"):
 * "%WDF", the device name at 32, then blocks (4-character name, Int32 length, data); each "Trac"
 * block is one trace. Every value comes from the file. Only block 0 of a trace exists.
 * WdfGetHResolution and WdfGetRawHResolution both give the trace's sample interval.
 * Results: 0 success, 1 bad handle, 2 bad parameter, 100 cannot open, 101 no memory,
 * 102 read error, 201 not a WDF file, 300 trace, block or sample out of range.
 */
#define _FILE_OFFSET_BITS 64
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define WDF_OK 0
#define WDF_ERR_InvalidHandle 1
#define WDF_ERR_InvalidParameter 2
#define WDF_ERR_Open 100
#define WDF_ERR_Alloc 101
#define WDF_ERR_FileAccess 102
#define WDF_ERR_UnknownFormat 201
#define WDF_ERR_ParamBoundary 300

#define HEADER_SIZE 64
#define TRACE_HEADER_SIZE 172

typedef struct
{
    char name[17], vUnit[17], hUnit[17], date[33], time[33];
    double hResolution, hOffset, vResolution, vOffset, vMaxData, vMinData;
    int32_t dataType;
    int64_t blockSize;
    int64_t dataPos;    /* file position of the first sample */
} TRACE;

typedef struct
{
    FILE *f;
    uint32_t traceNum;
    TRACE *traces;
} WDF;

/* Parameter block of WdfGetScaleWave64 (WDFAccessParam64). */
typedef struct
{
    uint32_t version, trace, block;
    int64_t start, count, ppRate;
    int32_t waveType, dataType;
    int64_t cntOut;
    void *dst;
    int32_t box, compMode, rsv1, rsv2, rsv3, rsv4;
} WDFAccessParam64;

static void text(char *dst, const unsigned char *src, int len)
{
    memcpy(dst, src, len);
    dst[len] = 0;
}

static int sampleSize(int32_t dataType)
{
    return dataType >= 32 ? 4 : 2;
}

int WdfCloseFile(WDF **handle)
{
    if (handle == NULL || *handle == NULL)
        return WDF_ERR_InvalidHandle;
    fclose((*handle)->f);
    free((*handle)->traces);
    free(*handle);
    *handle = NULL;
    return WDF_OK;
}

int WdfOpenFileEx(WDF **handle, const char *path, int mode)
{
    unsigned char head[HEADER_SIZE], blockHead[8], t[TRACE_HEADER_SIZE];
    WDF *w;
    int32_t length;

    if (handle == NULL || path == NULL)
        return WDF_ERR_InvalidParameter;
    w = calloc(1, sizeof(WDF));
    if (w == NULL)
        return WDF_ERR_Alloc;
    w->f = fopen(path, "rb");
    if (w->f == NULL)
    {
        free(w);
        return WDF_ERR_Open;
    }
    if (fread(head, 1, HEADER_SIZE, w->f) != HEADER_SIZE || memcmp(head, "%WDF", 4) != 0)
    {
        WdfCloseFile(&w);
        return WDF_ERR_UnknownFormat;
    }
    while (fread(blockHead, 1, 8, w->f) == 8)
    {
        memcpy(&length, blockHead + 4, 4);
        if (memcmp(blockHead, "Trac", 4) == 0 && length >= TRACE_HEADER_SIZE)
        {
            TRACE *tr, *more = realloc(w->traces, (w->traceNum + 1) * sizeof(TRACE));
            if (more == NULL)
            {
                WdfCloseFile(&w);
                return WDF_ERR_Alloc;
            }
            w->traces = more;
            tr = &w->traces[w->traceNum++];
            if (fread(t, 1, TRACE_HEADER_SIZE, w->f) != TRACE_HEADER_SIZE)
            {
                WdfCloseFile(&w);
                return WDF_ERR_FileAccess;
            }
            text(tr->name, t, 16);
            text(tr->vUnit, t + 16, 16);
            text(tr->hUnit, t + 32, 16);
            text(tr->date, t + 48, 32);
            text(tr->time, t + 80, 32);
            memcpy(&tr->hResolution, t + 112, 8);
            memcpy(&tr->hOffset, t + 120, 8);
            memcpy(&tr->vResolution, t + 128, 8);
            memcpy(&tr->vOffset, t + 136, 8);
            memcpy(&tr->vMaxData, t + 144, 8);
            memcpy(&tr->vMinData, t + 152, 8);
            memcpy(&tr->dataType, t + 160, 4);
            memcpy(&tr->blockSize, t + 164, 8);
            tr->dataPos = ftello(w->f);
            length -= TRACE_HEADER_SIZE;
        }
        if (fseeko(w->f, length, SEEK_CUR) != 0)
            break;
    }
    *handle = w;
    return WDF_OK;
}

static TRACE *trace(WDF *w, uint32_t trace, uint32_t block, int *result)
{
    if (w == NULL)
        *result = WDF_ERR_InvalidHandle;
    else if (trace >= w->traceNum || block != 0)
        *result = WDF_ERR_ParamBoundary;
    else
    {
        *result = WDF_OK;
        return &w->traces[trace];
    }
    return NULL;
}

int WdfGetTraceNumber(WDF *w, uint32_t *traceNumber)
{
    if (w == NULL)
        return WDF_ERR_InvalidHandle;
    *traceNumber = w->traceNum;
    return WDF_OK;
}

#define GET_TEXT(function, field) \
    int function(WDF *w, uint32_t t, uint32_t block, char *value) \
    { \
        int result; \
        TRACE *tr = trace(w, t, block, &result); \
        if (tr != NULL) \
            strcpy(value, tr->field); \
        return result; \
    }

#define GET_VALUE(function, type, field) \
    int function(WDF *w, uint32_t t, uint32_t block, type *value) \
    { \
        int result; \
        TRACE *tr = trace(w, t, block, &result); \
        if (tr != NULL) \
            *value = tr->field; \
        return result; \
    }

int WdfGetTraceName(WDF *w, uint32_t t, char *name)
{
    int result;
    TRACE *tr = trace(w, t, 0, &result);
    if (tr != NULL)
        strcpy(name, tr->name);
    return result;
}

GET_TEXT(WdfGetDate, date)
GET_TEXT(WdfGetTime, time)
GET_TEXT(WdfGetVUnit, vUnit)
GET_TEXT(WdfGetHUnit, hUnit)
GET_VALUE(WdfGetHResolution, double, hResolution)
GET_VALUE(WdfGetRawHResolution, double, hResolution)
GET_VALUE(WdfGetHOffset, double, hOffset)
GET_VALUE(WdfGetVResolution, double, vResolution)
GET_VALUE(WdfGetVOffset, double, vOffset)
GET_VALUE(WdfGetVMaxData, double, vMaxData)
GET_VALUE(WdfGetVMinData, double, vMinData)
GET_VALUE(WdfGetBlockSize64, int64_t, blockSize)
GET_VALUE(WdfGetVDataType, int32_t, dataType)

/* Copies up to count samples from sample start into param->dst; cntOut is how many. */
int WdfGetScaleWave64(WDF *w, WDFAccessParam64 *param)
{
    int result, size;
    int64_t n;
    TRACE *tr;

    if (param == NULL)
        return WDF_ERR_InvalidParameter;
    tr = trace(w, param->trace, param->block, &result);
    if (tr == NULL)
        return result;
    if (param->start < 0 || param->count < 0 || param->start > tr->blockSize)
        return WDF_ERR_ParamBoundary;
    size = sampleSize(tr->dataType);
    n = tr->blockSize - param->start;
    if (n > param->count)
        n = param->count;
    if (fseeko(w->f, tr->dataPos + param->start * size, SEEK_SET) != 0)
        return WDF_ERR_FileAccess;
    param->cntOut = (int64_t)fread(param->dst, size, n, w->f);
    return param->cntOut == n ? WDF_OK : WDF_ERR_FileAccess;
}
