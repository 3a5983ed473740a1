/* A stand-in for the FTDI D2XX driver (FTD2XX.dll) with simulated controllers behind it.
   It lists MIRINIA_CONTROLLERS devices (default 1; serials SIM00001, SIM00002, ...), each with its
   own memory and open state, and answers the Modbus ASCII frames written to one from its register,
   coil and section tables; a chunked section reads back up to its last nonzero byte. A write
   takes the time its request and reply take on the line at the baud rate set.
   Build: gcc -shared -fPIC -o libFTD2XX.so ftd2xx.c (Linux, Mono loads it for "FTD2XX.dll"),
   gcc -shared -o FTD2XX.dll ftd2xx.c -Wl,--kill-at (Windows). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#include <windows.h>
#define API __declspec(dllexport) uint32_t __stdcall
#define sleepUs(us) Sleep((DWORD)((us) / 1000))
#else
#include <unistd.h>
#define API uint32_t
#define sleepUs(us) usleep((useconds_t)(us))
#endif

#define SERIAL "SIM%05d"
enum { NREG = 10000, NCOIL = 10000, NSECT = 15, CAP = 0x10080 };

static struct dev
{
    uint16_t reg[NREG];
    uint8_t coil[NCOIL], sect[NSECT][CAP], line[1024], out[1040];
    int cfgLen, nLine, nOut, pos, isOpen, config;
    uint32_t baud;
} *dev;
static int ndev, ready;

static void init(void)
{
    static const struct { int a; const char *env; int def; } id[] =
    {
        { 9077, "MIRINIA_NODE", 1 }, { 9609, "MIRINIA_BLOCKLIST_CRC", 0 }, { 9502, "MIRINIA_BLOCKWARE", 2 },
        { 9506, "MIRINIA_PROTOCOL", 1 }, { 9504, "MIRINIA_PRODUCT", 1 }, { 9507, "MIRINIA_MEMORY_MAP", 3 },
        { 9500, "MIRINIA_FIRMWARE_MAJOR", 5 }, { 9501, "MIRINIA_FIRMWARE_MINOR", 0 }, { 9710, "MIRINIA_SDCARD", 0 }
    };
    const char *n = getenv("MIRINIA_CONTROLLERS");
    if (ready)
        return;
    ndev = n ? (int)strtol(n, 0, 0) : 1;
    dev = calloc((size_t)ndev, sizeof *dev);
    for (int j = 0; j < ndev; j++)
    {
        for (int i = 0; i < 9; i++)
        {
            const char *s = getenv(id[i].env);
            dev[j].reg[id[i].a] = (uint16_t)(s ? strtol(s, 0, 0) : id[i].def);
        }
        dev[j].reg[9077] <<= 8;
        dev[j].cfgLen = 50;
    }
    ready = 1;
}

/* the open controller behind a handle (its index + 1), 0 for none */
static struct dev *device(uint32_t h)
{
    return h >= 1 && h <= (uint32_t)ndev && dev[h - 1].isOpen ? &dev[h - 1] : 0;
}

/* section slot of a send (0x30-0x39, 0x49-0x4D) or receive (0x3A-0x48) code, -1 for neither */
static int slot(int fc, int send)
{
    if (send)
        return fc >= 0x30 && fc <= 0x39 ? fc - 0x30 : fc >= 0x49 && fc <= 0x4D ? fc - 0x3F : -1;
    return fc >= 0x3A && fc <= 0x48 ? fc - 0x3A : -1;
}

/* The parameter sections are the memory behind the registers and coils Examine IO polls and
   writes. Register 1256+i (1512+i) is the low word of the analog retentive (retentive-volatile)
   value i, four bytes low first; a write sets the whole value, sign-extended. Register 1640+j
   (1704+j) holds bytes 2j (low) and 2j+1 of the discrete retentive (retentive-volatile) bits, and
   coil 2024+i (3048+i) is bit i of them. The sections have the sizes of the item definitions
   (120 and 60 analog values, 512 bits each); 0 for any other register or coil. Entry i's CRC is
   memory map 3's config info word 5+i (AnalogRetentiveCRC, AnalogRetentiveVolatileCRC,
   DiscreteRetentiveCRC, DiscreteRetentiveVolatileCRC). */
static const struct { int sect, reg, step, coil, size; } param[4] = {
    { 5, 1256, 4, 0, 480 }, { 8, 1512, 4, 0, 240 }, { 6, 1640, 2, 2024, 64 }, { 9, 1704, 2, 3048, 64 }
};

static uint8_t *word(struct dev *d, int a)
{
    for (int i = 0; i < 4; i++)
        if (a >= param[i].reg && a < param[i].reg + param[i].size / param[i].step)
            return d->sect[param[i].sect] + param[i].step * (a - param[i].reg);
    return 0;
}

static uint8_t *bitByte(struct dev *d, int c)
{
    for (int i = 0; i < 4; i++)
        if (param[i].coil && c >= param[i].coil && c < param[i].coil + 8 * param[i].size)
            return d->sect[param[i].sect] + (c - param[i].coil) / 8;
    return 0;
}

/* A live write keeps the written section's CRC in the config info current, as the download checks
   it: CRC-16 (reflected, 0xA001, from 0xFFFF) over the section's size, low byte first. */
static void keepCrc(struct dev *d, const uint8_t *p)
{
    for (int i = 0; i < 4; i++)
    {
        const uint8_t *b = d->sect[param[i].sect];
        if (p >= b && p < b + param[i].size)
        {
            uint16_t c = 0xFFFF;
            for (int j = 0; j < param[i].size; j++)
            {
                c ^= b[j];
                for (int k = 0; k < 8; k++)
                    c = c & 1 ? (uint16_t)(c >> 1 ^ 0xA001) : (uint16_t)(c >> 1);
            }
            d->sect[0][10 + 2 * i] = (uint8_t)c;
            d->sect[0][11 + 2 * i] = (uint8_t)(c >> 8);
        }
    }
}

static int reply(struct dev *d, uint8_t *r, int n)
{
    static const char hex[] = "0123456789ABCDEF";
    uint8_t lrc = 0;
    d->out[0] = ':';
    for (int i = 0; i <= n; i++)
    {
        uint8_t b = i < n ? r[i] : (uint8_t)-lrc;
        lrc += b;
        d->out[1 + 2 * i] = hex[b >> 4];
        d->out[2 + 2 * i] = hex[b & 15];
    }
    d->out[2 * n + 3] = '\r';
    d->out[2 * n + 4] = '\n';
    d->pos = 0;
    return d->nOut = 2 * n + 5;
}

/* b: [address][function][data...] without the LRC; returns the length of the reply */
static int answer(struct dev *d, uint8_t *b, int n)
{
    uint8_t r[512] = { 1, b[1] }, *p;
    int k = 2, fc = b[1], a = b[2] << 8 | b[3], c = b[4] << 8 | b[5], s = slot(fc, 1), e = 2;
    if ((fc == 3 && (c < 1 || c > 125 || a + c > NREG)) || (fc == 1 && (c < 1 || c > 2000 || a + c > NCOIL))
        || ((fc == 6 || fc == 0x4E) && a >= NREG) || ((fc == 5 || fc == 0x4F) && a >= NCOIL))
        goto fail;
    if (fc == 3)
    {
        r[k++] = (uint8_t)(2 * c);
        for (int i = a; i < a + c; i++, k += 2)
        {
            int v = (p = word(d, i)) ? p[0] | p[1] << 8 : d->reg[i];
            r[k] = (uint8_t)(v >> 8);
            r[k + 1] = (uint8_t)v;
        }
    }
    else if (fc == 1)
    {
        r[k++] = (uint8_t)((c + 7) / 8);
        for (int i = 0; i < c; i++)
            r[k + i / 8] |= ((p = bitByte(d, a + i)) ? *p >> (a + i) % 8 & 1 : d->coil[a + i]) << (i % 8);
        k += (c + 7) / 8;
    }
    else if (fc == 6 || fc == 0x4E || fc == 5 || fc == 0x4F)
    {
        if ((fc == 6 || fc == 0x4E) && (p = word(d, a)))
        {
            p[0] = (uint8_t)c;
            p[1] = (uint8_t)(c >> 8);
            if (a < 1576)
                p[2] = p[3] = c & 0x8000 ? 0xFF : 0;
            keepCrc(d, p);
        }
        else if (fc == 6 || fc == 0x4E)
            d->reg[a] = (uint16_t)c;
        else if ((p = bitByte(d, a)))
        {
            *p = (uint8_t)(b[4] == 0xFF ? *p | 1 << a % 8 : *p & ~(1 << a % 8));
            keepCrc(d, p);
        }
        else
            d->coil[a] = b[4] == 0xFF;
        memcpy(r, b, k = 6);
    }
    else if (fc == 0x2F || fc == 0x2E)
        d->config = fc == 0x2F;
    else if (s == 0 && d->config)
    {
        memcpy(d->sect[0], b + 2, d->cfgLen = n - 2);
        /* the block-list CRC: word 2 of memory map 3's config info, low byte first */
        d->reg[9609] = (uint16_t)(d->sect[0][4] | d->sect[0][5] << 8);
    }
    else if (s > 0 && d->config && n == 132)
        memcpy(d->sect[s] + (b[2] | b[3] << 8), b + 4, 128);
    else if (slot(fc, 0) == 0)
        memcpy(r + 2, d->sect[0], d->cfgLen), k += d->cfgLen;
    else if ((s = slot(fc, 0)) > 0)
    {
        int o = b[2] | b[3] << 8, end = CAP;
        while (end > o && !d->sect[s][end - 1])
            end--;
        k += end - o > 128 ? 128 : end - o;
        memcpy(r + 2, d->sect[s] + o, k - 2);
    }
    else
    {
        e = 1;
    fail:
        r[1] |= 0x80;
        r[2] = (uint8_t)e;
        k = 3;
    }
    return reply(d, r, k);
}

/* answers the frame in the line; returns the length of the reply, 0 for none */
static int frame(struct dev *d)
{
    uint8_t b[512] = { 0 }, sum = 0;
    int n = 0;
    for (int i = 1; i + 1 < d->nLine && d->line[i] != '\r'; i += 2)
    {
        char h[3] = { (char)d->line[i], (char)d->line[i + 1], 0 };
        sum += b[n++] = (uint8_t)strtol(h, 0, 16);
    }
    return d->line[0] == ':' && n >= 3 && !sum && b[0] == 1 ? answer(d, b, n - 1) : 0;
}

static uint32_t openDevice(struct dev *d)
{
    if (d->isOpen)
        return 3;
    d->isOpen = 1;
    d->nLine = d->nOut = d->pos = 0;
    d->baud = 9600;
    return 0;
}

API FT_Open(int16_t port, uint32_t *h) { init(); *h = (uint32_t)port + 1; return port < 0 || port >= ndev ? 2 : openDevice(&dev[port]); }
API FT_Close(uint32_t h) { struct dev *d = device(h); if (!d) return 1; d->isOpen = 0; return 0; }
API FT_SetBaudRate(uint32_t h, uint32_t baud) { struct dev *d = device(h); if (!d) return 1; if (!baud) return 7; d->baud = baud; return 0; }
API FT_SetDataCharacteristics(uint32_t h, uint8_t bits, uint8_t stop, uint8_t parity) { return 0; }
API FT_SetFlowControl(uint32_t h, uint16_t flow, uint8_t xon, uint8_t xoff) { return 0; }
API FT_Purge(uint32_t h, uint32_t mask) { struct dev *d = device(h); if (!d) return 1; d->nOut = d->pos = 0; return 0; }
API FT_SetTimeouts(uint32_t h, uint32_t rd, uint32_t wr) { return 0; }
API FT_SetEventNotification(uint32_t h, uint32_t mask, void *arg) { return 0; }
API FT_ResetDevice(uint32_t h) { return 0; }
API FT_GetQueueStatus(uint32_t h, uint32_t *rx) { struct dev *d = device(h); if (!d) return 1; *rx = (uint32_t)(d->nOut - d->pos); return 0; }

API FT_OpenEx(const char *arg, uint32_t flags, uint32_t *h)
{
    char s[16];
    init();
    for (int i = 0; i < ndev; i++)
    {
        sprintf(s, SERIAL, i + 1);
        if (!strcmp(arg, s))
        {
            *h = (uint32_t)i + 1;
            return openDevice(&dev[i]);
        }
    }
    *h = 0;
    return 2;
}

API FT_GetStatus(uint32_t h, uint32_t *rx, uint32_t *tx, uint32_t *ev)
{
    struct dev *d = device(h);
    if (!d)
        return 1;
    *rx = (uint32_t)(d->nOut - d->pos);
    *tx = *ev = 0;
    return 0;
}

API FT_CreateDeviceInfoList(uint32_t *n)
{
    init();
    *n = (uint32_t)ndev;
    return 0;
}

API FT_GetDeviceInfoDetail(uint32_t i, uint32_t *flags, uint32_t *type, uint32_t *id, uint32_t *loc,
                           char *serial, char *desc, uint32_t *h)
{
    if (i >= (uint32_t)ndev)
        return 2;
    *flags = (uint32_t)dev[i].isOpen;
    *type = 5;
    *id = 0x0403B111;
    *loc = 0;
    sprintf(serial, SERIAL, (int)i + 1);
    strcpy(desc, "Simulated controller");
    *h = 0;
    return 0;
}

API FT_Write(uint32_t h, uint8_t *buf, uint32_t n, uint32_t *written)
{
    struct dev *d = device(h);
    long long chars = n;
    if (!d)
        return 1;
    for (uint32_t i = 0; i < n; i++)
    {
        if (buf[i] == ':')
            d->nLine = 0;
        if (d->nLine < (int)sizeof d->line)
            d->line[d->nLine++] = buf[i];
        if (buf[i] == '\n')
            chars += frame(d);
    }
    /* the line's pace: the request and its reply at ten bits a character */
    sleepUs(chars * 10 * 1000000 / d->baud);
    *written = n;
    return 0;
}

API FT_Read(uint32_t h, uint8_t *buf, uint32_t n, uint32_t *got)
{
    struct dev *d = device(h);
    if (!d)
        return 1;
    *got = n < (uint32_t)(d->nOut - d->pos) ? n : (uint32_t)(d->nOut - d->pos);
    memcpy(buf, d->out + d->pos, *got);
    d->pos += *got;
    return 0;
}
