/*
 * Stand-in for the program's native archive library, wfs.dll, which can't be had.
 * It exports the functions that src/wfs.cs calls and keeps its own simple archive format:
 * "WFS1", a check of the key, the entry count, then for each entry the name and the path
 * (each a length and its bytes), the original size, the stored size and the stored data.
 * The data is zlib-compressed and scrambled with a stream drawn from the key.
 * All numbers are 32-bit, in the machine's byte order.
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zlib.h>

#define MAGIC 0x31534657u /* "WFS1" */
#define CHUNK 65536u

typedef struct
{
    char *name;
    char *path;
    char *source; /* the file on disk; "" when the data is in the loaded archive */
    uint32_t size;
    uint32_t packSize;
    uint32_t pos;
} Entry;

static Entry *entries;
static int count;
static char *archive;
static char *archiveKey;
static volatile int progress;
static volatile int curFileNum;
static char curFileName[4096];
static char info[8192];
static unsigned char *got;

static char *copy(const char *s)
{
    return strcpy(malloc(strlen(s) + 1), s);
}

static void freeEntries(Entry *list, int n)
{
    for (int i = 0; i < n; i++)
    {
        free(list[i].name);
        free(list[i].path);
        free(list[i].source);
    }
    free(list);
}

static Entry *find(const char *path)
{
    for (int i = 0; i < count; i++)
    {
        if (strcmp(entries[i].path, path) == 0)
            return &entries[i];
    }
    return NULL;
}

static void setCurFileName(const char *name)
{
    snprintf(curFileName, sizeof curFileName, "%s", name);
}

static uint32_t keyCheck(const char *key)
{
    return (uint32_t)crc32(0, (const Bytef *)key, (uInt)strlen(key));
}

/* XORs the data with the key's stream, so the same call also unscrambles. */
static void scramble(unsigned char *data, uint32_t n, const char *key)
{
    uint32_t state = (uint32_t)adler32(1, (const Bytef *)key, (uInt)strlen(key));
    for (uint32_t i = 0; i < n; i++)
    {
        state = state * 1103515245u + 12345u;
        data[i] ^= (unsigned char)(state >> 16);
    }
}

static bool putU32(FILE *f, uint32_t v)
{
    return fwrite(&v, 4, 1, f) == 1;
}

static bool getU32(FILE *f, uint32_t *v)
{
    return fread(v, 4, 1, f) == 1;
}

static bool putStr(FILE *f, const char *s)
{
    uint32_t n = (uint32_t)strlen(s);
    return putU32(f, n) && fwrite(s, 1, n, f) == n;
}

/* Reads a string whose length must fit in what is left of the file. */
static char *getStr(FILE *f, long fileSize)
{
    uint32_t n;
    if (!getU32(f, &n) || n > (uint32_t)(fileSize - ftell(f)))
        return NULL;
    char *s = malloc(n + 1);
    if (fread(s, 1, n, f) != n)
    {
        free(s);
        return NULL;
    }
    s[n] = '\0';
    return s;
}

/* Returns the entry's original bytes in a new buffer, or NULL. */
static unsigned char *readEntry(const Entry *e, uint32_t *size)
{
    const char *file = e->source[0] != '\0' ? e->source : archive;
    FILE *f = file ? fopen(file, "rb") : NULL;
    if (!f)
        return NULL;
    if (e->source[0] != '\0')
    {
        fseek(f, 0, SEEK_END);
        long n = ftell(f);
        fseek(f, 0, SEEK_SET);
        unsigned char *data = malloc(n > 0 ? n : 1);
        if (n < 0 || fread(data, 1, n, f) != (size_t)n)
        {
            free(data);
            data = NULL;
        }
        fclose(f);
        *size = (uint32_t)n;
        return data;
    }
    unsigned char *packed = malloc(e->packSize ? e->packSize : 1);
    bool ok = fseek(f, e->pos, SEEK_SET) == 0 && fread(packed, 1, e->packSize, f) == e->packSize;
    fclose(f);
    unsigned char *data = malloc(e->size ? e->size : 1);
    z_stream s = { 0 };
    int rc = Z_DATA_ERROR;
    if (ok && inflateInit(&s) == Z_OK)
    {
        scramble(packed, e->packSize, archiveKey);
        s.next_in = packed;
        s.avail_in = e->packSize;
        s.next_out = data;
        do
        {
            uint32_t left = e->size - (uint32_t)s.total_out;
            s.avail_out = left < CHUNK ? left : CHUNK;
            rc = inflate(&s, Z_NO_FLUSH);
            progress = e->size ? (int)(s.total_out * 100 / e->size) : 100;
        } while (rc == Z_OK);
        inflateEnd(&s);
    }
    free(packed);
    if (rc != Z_STREAM_END || s.total_out != e->size)
    {
        free(data);
        return NULL;
    }
    *size = e->size;
    return data;
}

/* Compresses, scrambles and writes one entry; gives its sizes and its data's offset in saved. */
static bool writeEntry(FILE *f, const Entry *e, const char *key, Entry *saved)
{
    uint32_t *size = &saved->size, *packSize = &saved->packSize;
    unsigned char *data = readEntry(e, size);
    if (!data)
        return false;
    z_stream s = { 0 };
    if (deflateInit(&s, Z_DEFAULT_COMPRESSION) != Z_OK)
    {
        free(data);
        return false;
    }
    uLong bound = deflateBound(&s, *size);
    unsigned char *packed = malloc(bound);
    s.next_in = data;
    s.next_out = packed;
    s.avail_out = (uInt)bound;
    int rc;
    do
    {
        uint32_t left = *size - (uint32_t)s.total_in;
        s.avail_in = left < CHUNK ? left : CHUNK;
        rc = deflate(&s, left <= CHUNK ? Z_FINISH : Z_NO_FLUSH);
        progress = *size ? (int)(s.total_in * 100 / *size) : 100;
    } while (rc == Z_OK);
    deflateEnd(&s);
    *packSize = (uint32_t)s.total_out;
    scramble(packed, *packSize, key);
    bool ok = rc == Z_STREAM_END && putStr(f, e->name) && putStr(f, e->path) && putU32(f, *size)
        && putU32(f, *packSize);
    saved->pos = (uint32_t)ftell(f);
    ok = ok && fwrite(packed, 1, *packSize, f) == *packSize;
    free(packed);
    free(data);
    return ok;
}

/* Registers an entry for the next Save; an entry with the same path is replaced. */
void Put(const char *name, const char *path, const char *pathForPack)
{
    Entry *e = find(path);
    if (!e)
    {
        entries = realloc(entries, (count + 1) * sizeof(Entry));
        e = &entries[count++];
        memset(e, 0, sizeof(Entry));
        e->path = copy(path);
    }
    free(e->name);
    free(e->source);
    e->name = copy(name);
    e->source = copy(pathForPack ? pathForPack : "");
}

bool Save(const char *name, const char *key)
{
    key = key ? key : "";
    char *tmp = malloc(strlen(name) + 5);
    sprintf(tmp, "%s.tmp", name);
    FILE *f = fopen(tmp, "wb");
    Entry *saved = calloc(count + 1, sizeof(Entry));
    bool ok = f && putU32(f, MAGIC) && putU32(f, keyCheck(key)) && putU32(f, (uint32_t)count);
    curFileNum = 0;
    for (int i = 0; ok && i < count; i++)
    {
        setCurFileName(entries[i].source[0] != '\0' ? entries[i].source : entries[i].path);
        progress = 0;
        ok = writeEntry(f, &entries[i], key, &saved[i]);
        if (ok)
            curFileNum = i + 1;
    }
    if (f)
        ok = fclose(f) == 0 && ok;
    if (ok)
    {
        /* On Windows rename replaces no file. */
        remove(name);
        ok = rename(tmp, name) == 0;
    }
    if (!ok)
        remove(tmp);
    else
    {
        for (int i = 0; i < count; i++)
        {
            free(entries[i].source);
            entries[i].source = copy("");
            entries[i].size = saved[i].size;
            entries[i].packSize = saved[i].packSize;
            entries[i].pos = saved[i].pos;
        }
        free(archive);
        free(archiveKey);
        archive = copy(name);
        archiveKey = copy(key);
    }
    free(saved);
    free(tmp);
    return ok;
}

bool Load(const char *name, const char *key)
{
    key = key ? key : "";
    FILE *f = fopen(name, "rb");
    if (!f)
        return false;
    fseek(f, 0, SEEK_END);
    long fileSize = ftell(f);
    fseek(f, 0, SEEK_SET);
    uint32_t magic, check, n = 0, i = 0;
    Entry *list = NULL;
    bool ok = getU32(f, &magic) && magic == MAGIC && getU32(f, &check) && check == keyCheck(key)
        && getU32(f, &n) && n <= (uint32_t)fileSize / 16;
    if (ok)
        list = calloc(n + 1, sizeof(Entry));
    for (; ok && i < n; i++)
    {
        Entry *e = &list[i];
        e->source = copy("");
        ok = (e->name = getStr(f, fileSize)) != NULL && (e->path = getStr(f, fileSize)) != NULL
            && getU32(f, &e->size) && getU32(f, &e->packSize);
        e->pos = (uint32_t)ftell(f);
        ok = ok && e->packSize <= (uint32_t)(fileSize - e->pos) && fseek(f, e->packSize, SEEK_CUR) == 0;
    }
    ok = ok && ftell(f) == fileSize;
    fclose(f);
    if (!ok)
    {
        freeEntries(list, (int)i);
        return false;
    }
    freeEntries(entries, count);
    entries = list;
    count = (int)n;
    free(archive);
    free(archiveKey);
    archive = copy(name);
    archiveKey = copy(key);
    return true;
}

/* Returns the entry's original bytes in a buffer kept until the next call. */
unsigned char *Get(const char *path, int *size)
{
    free(got);
    got = NULL;
    *size = 0;
    Entry *e = find(path);
    if (!e)
        return NULL;
    setCurFileName(path);
    progress = 0;
    uint32_t n;
    got = readEntry(e, &n);
    if (got)
        *size = (int)n;
    progress = 100;
    return got;
}

int GetProgress(void)
{
    return progress;
}

int GetCurFileNum(void)
{
    return curFileNum;
}

const char *GetCurFileName(void)
{
    return curFileName;
}

int GetFilesCount(void)
{
    return count;
}

/* Gives "name?path?size?packSize?position", the form that wfs.GetFileIn parses. */
const char *GetFileInfo(int num)
{
    info[0] = '\0';
    if (num >= 0 && num < count)
    {
        Entry *e = &entries[num];
        snprintf(info, sizeof info, "%s?%s?%u?%u?%u", e->name, e->path, e->size, e->packSize, e->pos);
    }
    return info;
}
