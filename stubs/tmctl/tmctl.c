/*
 * Stand-in for the instrument library tmctl.dll, which cannot be had here. Built as libtmctl.so,
 * which Mono loads for "tmctl.dll". It has the functions TMCTLProxy imports and answers as a plain
 * instrument at any address: "*IDN?" gives an identity, "*OPC?" gives 1, a query ending in
 * "DATA?" gives a definite block of BLOCK_SIZE bytes (i % 256) followed by "\n", any other query
 * gives 0, and a command gives nothing. Every function returns 0 on success. An empty address
 * fails to open; a receive with nothing pending fails with error TMC_TIMEOUT.
 */
#include <string.h>

#define MAX_IDS 16
#define BLOCK_SIZE 5000
#define TMC_TIMEOUT 1
#define TMC_NOT_OPEN 2
#define TMC_NO_ADDRESS 3

typedef struct
{
    char adr[64];
} DEVICELIST;

static struct
{
    int open;
    int error;
    char reply[256];
    int replyLen;
    int blockPos;
    int blockLen;
} ids[MAX_IDS];

static int lastError;

static int fail(int id, int error)
{
    if (id >= 0 && id < MAX_IDS)
        ids[id].error = error;
    lastError = error;
    return 1;
}

static int valid(int id)
{
    return id >= 0 && id < MAX_IDS && ids[id].open;
}

int TmcInitialize(int wire, const char *adr, int *id)
{
    int i;
    (void)wire;
    if (adr == NULL || adr[0] == '\0')
        return fail(-1, TMC_NO_ADDRESS);
    for (i = 1; i < MAX_IDS; i++)
    {
        if (!ids[i].open)
        {
            memset(&ids[i], 0, sizeof(ids[i]));
            ids[i].open = 1;
            *id = i;
            return 0;
        }
    }
    return fail(-1, TMC_NOT_OPEN);
}

int TmcFinish(int id)
{
    if (!valid(id))
        return fail(id, TMC_NOT_OPEN);
    ids[id].open = 0;
    return 0;
}

int TmcSend(int id, const char *msg)
{
    size_t len;
    if (!valid(id))
        return fail(id, TMC_NOT_OPEN);
    ids[id].replyLen = 0;
    ids[id].blockLen = 0;
    ids[id].blockPos = 0;
    len = strlen(msg);
    if (len == 0 || msg[len - 1] != '?')
        return 0;
    if (strcmp(msg, "*IDN?") == 0)
        strcpy(ids[id].reply, "STAND-IN,TM0001,0,1.00\n");
    else if (strcmp(msg, "*OPC?") == 0)
        strcpy(ids[id].reply, "1\n");
    else if (len >= 5 && strcmp(msg + len - 5, "DATA?") == 0)
    {
        /* the data, then the "\n" that ends the message */
        ids[id].blockLen = BLOCK_SIZE + 1;
        return 0;
    }
    else
        strcpy(ids[id].reply, "0\n");
    ids[id].replyLen = (int)strlen(ids[id].reply);
    return 0;
}

int TmcReceive(int id, char *buff, int blen, int *rlen)
{
    int n;
    if (!valid(id))
        return fail(id, TMC_NOT_OPEN);
    if (ids[id].replyLen == 0)
        return fail(id, TMC_TIMEOUT);
    n = ids[id].replyLen < blen ? ids[id].replyLen : blen;
    memcpy(buff, ids[id].reply, n);
    buff[n] = '\0';
    *rlen = n;
    ids[id].replyLen = 0;
    return 0;
}

int TmcReceiveBlockHeader(int id, int *length)
{
    if (!valid(id))
        return fail(id, TMC_NOT_OPEN);
    if (ids[id].blockLen == 0)
        return fail(id, TMC_TIMEOUT);
    *length = BLOCK_SIZE;
    return 0;
}

int TmcReceiveBlockData(int id, unsigned char *buff, int blen, int *rlen, int *end)
{
    int n = 0;
    if (!valid(id))
        return fail(id, TMC_NOT_OPEN);
    if (ids[id].blockPos >= ids[id].blockLen)
        return fail(id, TMC_TIMEOUT);
    while (n < blen && ids[id].blockPos < ids[id].blockLen)
    {
        int pos = ids[id].blockPos++;
        buff[n++] = pos < BLOCK_SIZE ? (unsigned char)(pos % 256) : '\n';
    }
    *rlen = n;
    *end = ids[id].blockPos >= ids[id].blockLen;
    return 0;
}

int TmcSetTimeout(int id, int tmo)
{
    (void)tmo;
    return valid(id) ? 0 : fail(id, TMC_NOT_OPEN);
}

int TmcDeviceClear(int id)
{
    if (!valid(id))
        return fail(id, TMC_NOT_OPEN);
    ids[id].replyLen = 0;
    ids[id].blockLen = 0;
    return 0;
}

int TmcGetLastError(int id)
{
    return id >= 0 && id < MAX_IDS && ids[id].open ? ids[id].error : lastError;
}

int TmcSearchDevices(int wire, DEVICELIST *list, int max, int *num, const char *option)
{
    (void)wire;
    (void)option;
    *num = 0;
    if (max > 0)
    {
        strcpy(list[0].adr, "127.0.0.1");
        *num = 1;
    }
    return 0;
}
