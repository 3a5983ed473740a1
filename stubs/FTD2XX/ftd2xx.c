/* A stand-in for the FTDI D2XX driver (FTD2XX.dll) with one simulated controller behind it.
   It lists one device and answers the Modbus ASCII frames written to it from register, coil
   and section tables; a chunked section reads back up to its last nonzero byte.
   Build: gcc -shared -fPIC -o libFTD2XX.so ftd2xx.c (Linux, Mono loads it for "FTD2XX.dll"),
   gcc -shared -o FTD2XX.dll ftd2xx.c -Wl,--kill-at (Windows). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define API __declspec(dllexport) uint32_t __stdcall
#else
#define API uint32_t
#endif

#define SERIAL "SIM00001"
enum { NREG = 10000, NCOIL = 10000, NSECT = 15, CAP = 0x10080 };

static uint16_t reg[NREG];
static uint8_t coil[NCOIL], sect[NSECT][CAP], line[1024], out[1040];
static int cfgLen = 50, nLine, nOut, pos, isOpen, config, ready;

static void init(void)
{
    static const struct { int a; const char *env; int def; } id[] =
    {
        { 9077, "MIRINIA_NODE", 1 }, { 9609, "MIRINIA_BLOCKLIST_CRC", 0 }, { 9502, "MIRINIA_BLOCKWARE", 2 },
        { 9506, "MIRINIA_PROTOCOL", 1 }, { 9504, "MIRINIA_PRODUCT", 1 }, { 9507, "MIRINIA_MEMORY_MAP", 3 },
        { 9500, "MIRINIA_FIRMWARE_MAJOR", 5 }, { 9501, "MIRINIA_FIRMWARE_MINOR", 0 }, { 9710, "MIRINIA_SDCARD", 0 }
    };
    if (ready)
        return;
    for (int i = 0; i < 9; i++)
    {
        const char *s = getenv(id[i].env);
        reg[id[i].a] = (uint16_t)(s ? strtol(s, 0, 0) : id[i].def);
    }
    reg[9077] <<= 8;
    ready = 1;
}

/* section slot of a send (0x30-0x39, 0x49-0x4D) or receive (0x3A-0x48) code, -1 for neither */
static int slot(int fc, int send)
{
    if (send)
        return fc >= 0x30 && fc <= 0x39 ? fc - 0x30 : fc >= 0x49 && fc <= 0x4D ? fc - 0x3F : -1;
    return fc >= 0x3A && fc <= 0x48 ? fc - 0x3A : -1;
}

static void reply(uint8_t *r, int n)
{
    static const char hex[] = "0123456789ABCDEF";
    uint8_t lrc = 0;
    out[0] = ':';
    for (int i = 0; i <= n; i++)
    {
        uint8_t b = i < n ? r[i] : (uint8_t)-lrc;
        lrc += b;
        out[1 + 2 * i] = hex[b >> 4];
        out[2 + 2 * i] = hex[b & 15];
    }
    out[2 * n + 3] = '\r';
    out[2 * n + 4] = '\n';
    nOut = 2 * n + 5;
    pos = 0;
}

/* b: [address][function][data...] without the LRC */
static void answer(uint8_t *b, int n)
{
    uint8_t r[512] = { 1, b[1] };
    int k = 2, fc = b[1], a = b[2] << 8 | b[3], c = b[4] << 8 | b[5], s = slot(fc, 1), e = 2;
    if ((fc == 3 && (c < 1 || c > 125 || a + c > NREG)) || (fc == 1 && (c < 1 || c > 2000 || a + c > NCOIL))
        || ((fc == 6 || fc == 0x4E) && a >= NREG) || ((fc == 5 || fc == 0x4F) && a >= NCOIL))
        goto fail;
    if (fc == 3)
    {
        r[k++] = (uint8_t)(2 * c);
        for (int i = a; i < a + c; i++, k += 2)
        {
            r[k] = reg[i] >> 8;
            r[k + 1] = (uint8_t)reg[i];
        }
    }
    else if (fc == 1)
    {
        r[k++] = (uint8_t)((c + 7) / 8);
        for (int i = 0; i < c; i++)
            r[k + i / 8] |= coil[a + i] << (i % 8);
        k += (c + 7) / 8;
    }
    else if (fc == 6 || fc == 0x4E || fc == 5 || fc == 0x4F)
    {
        if (fc == 6 || fc == 0x4E)
            reg[a] = (uint16_t)c;
        else
            coil[a] = b[4] == 0xFF;
        memcpy(r, b, k = 6);
    }
    else if (fc == 0x2F || fc == 0x2E)
        config = fc == 0x2F;
    else if (s == 0 && config)
    {
        memcpy(sect[0], b + 2, cfgLen = n - 2);
        /* the block-list CRC: word 2 of memory map 3's config info, low byte first */
        reg[9609] = (uint16_t)(sect[0][4] | sect[0][5] << 8);
    }
    else if (s > 0 && config && n == 132)
        memcpy(sect[s] + (b[2] | b[3] << 8), b + 4, 128);
    else if (slot(fc, 0) == 0)
        memcpy(r + 2, sect[0], cfgLen), k += cfgLen;
    else if ((s = slot(fc, 0)) > 0)
    {
        int o = b[2] | b[3] << 8, end = CAP;
        while (end > o && !sect[s][end - 1])
            end--;
        k += end - o > 128 ? 128 : end - o;
        memcpy(r + 2, sect[s] + o, k - 2);
    }
    else
    {
        e = 1;
    fail:
        r[1] |= 0x80;
        r[2] = (uint8_t)e;
        k = 3;
    }
    reply(r, k);
}

static void frame(void)
{
    uint8_t b[512] = { 0 }, sum = 0;
    int n = 0;
    for (int i = 1; i + 1 < nLine && line[i] != '\r'; i += 2)
    {
        char h[3] = { (char)line[i], (char)line[i + 1], 0 };
        sum += b[n++] = (uint8_t)strtol(h, 0, 16);
    }
    if (line[0] == ':' && n >= 3 && !sum && b[0] == 1)
        answer(b, n - 1);
}

static uint32_t openDevice(void)
{
    init();
    if (isOpen)
        return 3;
    isOpen = 1;
    nLine = nOut = pos = 0;
    return 0;
}

API FT_Open(int16_t port, uint32_t *h) { *h = 1; return port ? 2 : openDevice(); }
API FT_OpenEx(const char *arg, uint32_t flags, uint32_t *h) { *h = 1; return strcmp(arg, SERIAL) ? 2 : openDevice(); }
API FT_Close(uint32_t h) { if (h != 1 || !isOpen) return 1; isOpen = 0; return 0; }
API FT_SetBaudRate(uint32_t h, uint32_t baud) { return 0; }
API FT_SetDataCharacteristics(uint32_t h, uint8_t bits, uint8_t stop, uint8_t parity) { return 0; }
API FT_SetFlowControl(uint32_t h, uint16_t flow, uint8_t xon, uint8_t xoff) { return 0; }
API FT_Purge(uint32_t h, uint32_t mask) { nOut = pos = 0; return 0; }
API FT_SetTimeouts(uint32_t h, uint32_t rd, uint32_t wr) { return 0; }
API FT_SetEventNotification(uint32_t h, uint32_t mask, void *arg) { return 0; }
API FT_ResetDevice(uint32_t h) { return 0; }
API FT_GetQueueStatus(uint32_t h, uint32_t *rx) { *rx = (uint32_t)(nOut - pos); return 0; }

API FT_GetStatus(uint32_t h, uint32_t *rx, uint32_t *tx, uint32_t *ev)
{
    *rx = (uint32_t)(nOut - pos);
    *tx = *ev = 0;
    return 0;
}

API FT_CreateDeviceInfoList(uint32_t *n)
{
    init();
    *n = 1;
    return 0;
}

API FT_GetDeviceInfoDetail(uint32_t i, uint32_t *flags, uint32_t *type, uint32_t *id, uint32_t *loc,
                           char *serial, char *desc, uint32_t *h)
{
    if (i != 0)
        return 2;
    *flags = (uint32_t)isOpen;
    *type = 5;
    *id = 0x0403B111;
    *loc = 0;
    strcpy(serial, SERIAL);
    strcpy(desc, "Simulated controller");
    *h = 0;
    return 0;
}

API FT_Write(uint32_t h, uint8_t *buf, uint32_t n, uint32_t *written)
{
    if (h != 1 || !isOpen)
        return 1;
    for (uint32_t i = 0; i < n; i++)
    {
        if (buf[i] == ':')
            nLine = 0;
        if (nLine < (int)sizeof line)
            line[nLine++] = buf[i];
        if (buf[i] == '\n')
            frame();
    }
    *written = n;
    return 0;
}

API FT_Read(uint32_t h, uint8_t *buf, uint32_t n, uint32_t *got)
{
    if (h != 1 || !isOpen)
        return 1;
    *got = n < (uint32_t)(nOut - pos) ? n : (uint32_t)(nOut - pos);
    memcpy(buf, out + pos, *got);
    pos += *got;
    return 0;
}
