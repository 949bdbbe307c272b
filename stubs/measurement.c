/* Stand-in for the outside native measurement-file library that MeasurementFile.NativeAudioApi
   (MeasurementFile.cs) calls through its DllImports. Only the entry points the library calls are
   here, with the DllImport signatures (strings are UTF-16) and the structure layouts of
   FileHeader, FileOptions and ChannelHeader.

   It keeps one file open for reading and one for writing at a time. The put calls collect the
   file header, its options, the channel header and the doubles; ClosePutFile writes them to the
   named file in a plain text format of this stand-in's own (one data set with one channel), and
   OpenGetFile reads such a file back so that the get calls return what was put. Every call
   answers 0 or an error code that GetErrDescription turns into text.

   The unlock handshake of InitDll is refused: this stand-in knows no key, so
   NativeAudioApi.InitializeLibrary keeps failing. The other calls do not depend on it. */
#define _GNU_SOURCE
#include <locale.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    int32_t SampleCount;
    int32_t BlockSize;
    double SampleRate;
    double Offset;
    int32_t DataType;
    int32_t ElementBytes;
    int32_t DomainCode;
    int32_t SecondaryDomainCode;
    double StartValue;
    double StopValue;
    int16_t UsesFrequencyAxis;
    int16_t Flags;
    int32_t ExtraCount;
    int32_t Reserved[32];
} FileHeader;

typedef struct
{
    int32_t Version;
    int32_t Revision;
    int32_t OptionFlags;
    int32_t Format;
    double Scale;
    int16_t Code1, Code2, Code3, Precision, HasSecondaryDomain, SecondaryCount, Code4, Marker;
    int32_t Reserved[32];
} FileOptions;

typedef struct
{
    double Sensitivity;
    int32_t Index;
    uint32_t Flags1;
    uint32_t Flags2;
    int32_t Type;
    double Gain;
    int32_t Unit;
    int32_t Polarity;
    double Delay;
    double Value[17];
    int32_t Count1, Count2;
    double Coefficient[4];
    uint32_t Mask1, Mask2;
    int16_t Code1, Code2, Code3, Code4;
    double Low;
    double High;
    int32_t Order;
    int64_t Timestamp;
    double MinLevel;
    double MaxLevel;
    float Offset[6];
    double Limit;
    int32_t Reserved[62];
} ChannelHeader;

/* The sizes and offsets Marshal.SizeOf / Marshal.OffsetOf give for the managed structures. */
_Static_assert(sizeof(FileHeader) == 192 && offsetof(FileHeader, UsesFrequencyAxis) == 56, "FileHeader layout");
_Static_assert(sizeof(FileOptions) == 168 && offsetof(FileOptions, HasSecondaryDomain) == 32, "FileOptions layout");
_Static_assert(sizeof(ChannelHeader) == 568 && offsetof(ChannelHeader, Delay) == 40 && offsetof(ChannelHeader, Timestamp) == 264 && offsetof(ChannelHeader, Limit) == 312, "ChannelHeader layout");

enum
{
    ERR_NONE = 0,
    ERR_NOT_UNLOCKED = 1,
    ERR_UNKNOWN_FILE_TYPE = 2,
    ERR_CANNOT_OPEN = 3,
    ERR_NOT_READABLE = 4,
    ERR_WRONG_FILE_TYPE = 5,
    ERR_NO_GET_FILE = 6,
    ERR_NO_PUT_FILE = 7,
    ERR_BAD_FILE_INDEX = 8,
    ERR_BAD_CHANNEL_INDEX = 9,
    ERR_BAD_CHANNEL_COUNT = 10,
    ERR_BAD_SAMPLE_COUNT = 11,
    ERR_NO_DATA = 12,
    ERR_CANNOT_WRITE = 13,
    ERR_BUFFER_TOO_SMALL = 14,
    ERR_NO_MEMORY = 15,
    ERR_NULL_ARGUMENT = 16,
    ERR_UNKNOWN_ERROR_CODE = 17
};

static const char *const error_texts[] = {
    "No error.",
    "The library is not unlocked: the initialization key was refused.",
    "Unknown file type.",
    "The file could not be opened for reading.",
    "The file is not a readable measurement file.",
    "The file holds another file type than the one requested.",
    "No file is open for reading.",
    "No file is open for writing.",
    "Invalid data set index.",
    "Invalid channel index.",
    "Invalid number of channels: one channel per data set is supported.",
    "Invalid number of samples: the file properties must give a positive sample count.",
    "No channel data have been set.",
    "The file could not be written.",
    "The description buffer is too small.",
    "Out of memory.",
    "A required argument is missing.",
    "Unknown error code."
};

/* The native file-type codes NativeAudioApi.ToNativeFileType hands over. */
static const int32_t known_file_types[] = { 1, 2, 3, 5, 9, 10, 11, 12, 13, 15, 16, 17, 18, 19, 23, 24, 33, 36, 37 };

static const char FORMAT_MAGIC[] = "measurement-data 1";

/* One data set with one channel, as collected by the put calls or read by OpenGetFile. */
typedef struct
{
    int open;
    char *path;
    int32_t file_type;
    int32_t channel_count;
    int has_properties;
    FileHeader header;
    FileOptions options;
    ChannelHeader channel;
    int32_t sample_count;
    double *data;
} DataSet;

static DataSet get_file;
static DataSet put_file;

static void clear_set(DataSet *set)
{
    free(set->path);
    free(set->data);
    memset(set, 0, sizeof(*set));
}

static int known_file_type(int32_t type)
{
    for (size_t i = 0; i < sizeof(known_file_types) / sizeof(known_file_types[0]); i++)
        if (known_file_types[i] == type)
            return 1;
    return 0;
}

/* UTF-16 (with surrogate pairs) to a newly allocated UTF-8 string; NULL when out of memory. */
static char *utf16_to_utf8(const uint16_t *text)
{
    size_t n = 0;
    while (text[n] != 0)
        n++;
    char *out = malloc(4 * n + 1);
    if (out == NULL)
        return NULL;
    char *p = out;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80)
            *p++ = (char)c;
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

/* The named fields of the three structures, so that the file holds one "name value" line each.
   The reserved fields are not stored. */
typedef enum { F_I16, F_I32, F_U32, F_I64, F_F32, F_F64 } FieldKind;
typedef struct { const char *name; size_t offset; FieldKind kind; } Field;

#define FH(n, k) { #n, offsetof(FileHeader, n), k }
static const Field header_fields[] = {
    FH(SampleCount, F_I32), FH(BlockSize, F_I32), FH(SampleRate, F_F64), FH(Offset, F_F64),
    FH(DataType, F_I32), FH(ElementBytes, F_I32), FH(DomainCode, F_I32), FH(SecondaryDomainCode, F_I32),
    FH(StartValue, F_F64), FH(StopValue, F_F64), FH(UsesFrequencyAxis, F_I16), FH(Flags, F_I16),
    FH(ExtraCount, F_I32)
};

#define FO(n, k) { #n, offsetof(FileOptions, n), k }
static const Field option_fields[] = {
    FO(Version, F_I32), FO(Revision, F_I32), FO(OptionFlags, F_I32), FO(Format, F_I32), FO(Scale, F_F64),
    FO(Code1, F_I16), FO(Code2, F_I16), FO(Code3, F_I16), FO(Precision, F_I16),
    FO(HasSecondaryDomain, F_I16), FO(SecondaryCount, F_I16), FO(Code4, F_I16), FO(Marker, F_I16)
};

#define CH(n, k) { #n, offsetof(ChannelHeader, n), k }
#define CHA(n, i, k) { #n #i, offsetof(ChannelHeader, n) + (i) * sizeof(((ChannelHeader *)0)->n[0]), k }
static const Field channel_fields[] = {
    CH(Sensitivity, F_F64), CH(Index, F_I32), CH(Flags1, F_U32), CH(Flags2, F_U32), CH(Type, F_I32),
    CH(Gain, F_F64), CH(Unit, F_I32), CH(Polarity, F_I32), CH(Delay, F_F64),
    CHA(Value, 0, F_F64), CHA(Value, 1, F_F64), CHA(Value, 2, F_F64), CHA(Value, 3, F_F64),
    CHA(Value, 4, F_F64), CHA(Value, 5, F_F64), CHA(Value, 6, F_F64), CHA(Value, 7, F_F64),
    CHA(Value, 8, F_F64), CHA(Value, 9, F_F64), CHA(Value, 10, F_F64), CHA(Value, 11, F_F64),
    CHA(Value, 12, F_F64), CHA(Value, 13, F_F64), CHA(Value, 14, F_F64), CHA(Value, 15, F_F64),
    CHA(Value, 16, F_F64), CH(Count1, F_I32), CH(Count2, F_I32),
    CHA(Coefficient, 0, F_F64), CHA(Coefficient, 1, F_F64), CHA(Coefficient, 2, F_F64), CHA(Coefficient, 3, F_F64),
    CH(Mask1, F_U32), CH(Mask2, F_U32), CH(Code1, F_I16), CH(Code2, F_I16), CH(Code3, F_I16), CH(Code4, F_I16),
    CH(Low, F_F64), CH(High, F_F64), CH(Order, F_I32), CH(Timestamp, F_I64), CH(MinLevel, F_F64),
    CH(MaxLevel, F_F64), CHA(Offset, 0, F_F32), CHA(Offset, 1, F_F32), CHA(Offset, 2, F_F32),
    CHA(Offset, 3, F_F32), CHA(Offset, 4, F_F32), CHA(Offset, 5, F_F32), CH(Limit, F_F64)
};

#define COUNT(a) (sizeof(a) / sizeof((a)[0]))

static void write_fields(FILE *f, const char *section, const void *base, const Field *fields, size_t count)
{
    fprintf(f, "[%s]\n", section);
    for (size_t i = 0; i < count; i++)
    {
        const char *p = (const char *)base + fields[i].offset;
        fprintf(f, "%s ", fields[i].name);
        switch (fields[i].kind)
        {
        case F_I16: { int16_t v; memcpy(&v, p, sizeof v); fprintf(f, "%d\n", v); break; }
        case F_I32: { int32_t v; memcpy(&v, p, sizeof v); fprintf(f, "%d\n", v); break; }
        case F_U32: { uint32_t v; memcpy(&v, p, sizeof v); fprintf(f, "%u\n", v); break; }
        case F_I64: { int64_t v; memcpy(&v, p, sizeof v); fprintf(f, "%lld\n", (long long)v); break; }
        case F_F32: { float v; memcpy(&v, p, sizeof v); fprintf(f, "%.9g\n", v); break; }
        case F_F64: { double v; memcpy(&v, p, sizeof v); fprintf(f, "%.17g\n", v); break; }
        }
    }
}

/* Reads "[section]" and then one "name value" line per field, in the order written. */
static int read_fields(FILE *f, const char *section, void *base, const Field *fields, size_t count)
{
    char line[256], expected[64];
    snprintf(expected, sizeof expected, "[%s]\n", section);
    if (fgets(line, sizeof line, f) == NULL || strcmp(line, expected) != 0)
        return 0;
    for (size_t i = 0; i < count; i++)
    {
        size_t n = strlen(fields[i].name);
        if (fgets(line, sizeof line, f) == NULL || strncmp(line, fields[i].name, n) != 0 || line[n] != ' ')
            return 0;
        const char *text = line + n + 1;
        char *end;
        char *p = (char *)base + fields[i].offset;
        if (fields[i].kind == F_F32 || fields[i].kind == F_F64)
        {
            double v = strtod(text, &end);
            if (end == text || (*end != '\n' && *end != 0))
                return 0;
            if (fields[i].kind == F_F32) { float x = (float)v; memcpy(p, &x, sizeof x); }
            else memcpy(p, &v, sizeof v);
        }
        else
        {
            long long v = strtoll(text, &end, 10);
            if (end == text || (*end != '\n' && *end != 0))
                return 0;
            switch (fields[i].kind)
            {
            case F_I16: { int16_t x = (int16_t)v; memcpy(p, &x, sizeof x); break; }
            case F_I32: { int32_t x = (int32_t)v; memcpy(p, &x, sizeof x); break; }
            case F_U32: { uint32_t x = (uint32_t)v; memcpy(p, &x, sizeof x); break; }
            default: { int64_t x = (int64_t)v; memcpy(p, &x, sizeof x); break; }
            }
        }
    }
    return 1;
}

/* The file is written and read in the C locale, whatever locale the host process set. */
static locale_t use_c_locale(locale_t *previous)
{
    locale_t c = newlocale(LC_ALL_MASK, "C", (locale_t)0);
    *previous = c ? uselocale(c) : (locale_t)0;
    return c;
}

static void restore_locale(locale_t c, locale_t previous)
{
    if (c)
    {
        uselocale(previous);
        freelocale(c);
    }
}

static int32_t write_set(const DataSet *set)
{
    FILE *f = fopen(set->path, "w");
    if (f == NULL)
        return ERR_CANNOT_WRITE;
    fprintf(f, "%s\nfiletype %d\ndatasets 1\nchannels %d\n", FORMAT_MAGIC, set->file_type, set->channel_count);
    write_fields(f, "file", &set->header, header_fields, COUNT(header_fields));
    write_fields(f, "options", &set->options, option_fields, COUNT(option_fields));
    write_fields(f, "channel", &set->channel, channel_fields, COUNT(channel_fields));
    fprintf(f, "[data]\ncount %d\n", set->sample_count);
    for (int32_t i = 0; i < set->sample_count; i++)
        fprintf(f, "%.17g\n", set->data[i]);
    fprintf(f, "[end]\n");
    int failed = ferror(f);
    if (fclose(f) != 0 || failed)
        return ERR_CANNOT_WRITE;
    return ERR_NONE;
}

static int32_t read_set(FILE *f, DataSet *set)
{
    char line[256];
    int count;
    if (fgets(line, sizeof line, f) == NULL || strncmp(line, FORMAT_MAGIC, strlen(FORMAT_MAGIC)) != 0
        || line[strlen(FORMAT_MAGIC)] != '\n')
        return ERR_NOT_READABLE;
    if (fgets(line, sizeof line, f) == NULL || sscanf(line, "filetype %d", &set->file_type) != 1)
        return ERR_NOT_READABLE;
    if (fgets(line, sizeof line, f) == NULL || sscanf(line, "datasets %d", &count) != 1 || count != 1)
        return ERR_NOT_READABLE;
    if (fgets(line, sizeof line, f) == NULL || sscanf(line, "channels %d", &set->channel_count) != 1 || set->channel_count != 1)
        return ERR_NOT_READABLE;
    if (!read_fields(f, "file", &set->header, header_fields, COUNT(header_fields))
        || !read_fields(f, "options", &set->options, option_fields, COUNT(option_fields))
        || !read_fields(f, "channel", &set->channel, channel_fields, COUNT(channel_fields)))
        return ERR_NOT_READABLE;
    if (fgets(line, sizeof line, f) == NULL || strcmp(line, "[data]\n") != 0)
        return ERR_NOT_READABLE;
    if (fgets(line, sizeof line, f) == NULL || sscanf(line, "count %d", &count) != 1 || count <= 0
        || count != set->header.SampleCount)
        return ERR_NOT_READABLE;
    set->data = malloc((size_t)count * sizeof(double));
    if (set->data == NULL)
        return ERR_NO_MEMORY;
    set->sample_count = count;
    for (int i = 0; i < count; i++)
    {
        char *end;
        if (fgets(line, sizeof line, f) == NULL)
            return ERR_NOT_READABLE;
        set->data[i] = strtod(line, &end);
        if (end == line || *end != '\n')
            return ERR_NOT_READABLE;
    }
    if (fgets(line, sizeof line, f) == NULL || strcmp(line, "[end]\n") != 0)
        return ERR_NOT_READABLE;
    set->has_properties = 1;
    return ERR_NONE;
}

static int32_t check_get(int32_t file)
{
    if (!get_file.open)
        return ERR_NO_GET_FILE;
    if (file != 0)
        return ERR_BAD_FILE_INDEX;
    return ERR_NONE;
}

static int32_t check_put(int32_t file)
{
    if (!put_file.open)
        return ERR_NO_PUT_FILE;
    if (file != 0)
        return ERR_BAD_FILE_INDEX;
    return ERR_NONE;
}

/* Init */

/* Value 0 asks for the challenge; this stand-in issues 0. Every answer to it is refused, since
   the key that would unlock the library is not known here. */
int32_t Aud_InitDll(int32_t value)
{
    return value == 0 ? 0 : ERR_NOT_UNLOCKED;
}

/* The interface version these structures follow. */
float Aud_GetInterfaceVersion(void)
{
    return 3.001f;
}

/* The version of this stand-in. */
float Aud_GetDllVersion(void)
{
    return 1.0f;
}

/* Error handling: writes the text of errorCode, with a terminating 0, into the caller's UTF-16
   buffer of *length characters and sets *length to the text's length. An unknown code or a
   too-small buffer gives an error of its own. */
int32_t Aud_GetErrDescription(int32_t errorCode, int32_t *length, uint16_t *description)
{
    if (length == NULL || description == NULL)
        return ERR_NULL_ARGUMENT;
    if (errorCode < 0 || (size_t)errorCode >= COUNT(error_texts))
        return ERR_UNKNOWN_ERROR_CODE;
    const char *text = error_texts[errorCode];
    int32_t n = (int32_t)strlen(text);
    if (n >= *length)
        return ERR_BUFFER_TOO_SMALL;
    for (int32_t i = 0; i < n; i++)
        description[i] = (uint16_t)(unsigned char)text[i];
    description[n] = 0;
    *length = n;
    return ERR_NONE;
}

/* Get file */

/* Reads the whole file into memory. A file still open for reading is closed first. */
int32_t Aud_OpenGetFile(const uint16_t *fileName, int32_t fileType, int32_t mode)
{
    (void)mode;
    clear_set(&get_file);
    if (fileName == NULL)
        return ERR_NULL_ARGUMENT;
    if (!known_file_type(fileType))
        return ERR_UNKNOWN_FILE_TYPE;
    char *path = utf16_to_utf8(fileName);
    if (path == NULL)
        return ERR_NO_MEMORY;
    FILE *f = fopen(path, "r");
    if (f == NULL)
    {
        free(path);
        return ERR_CANNOT_OPEN;
    }
    locale_t previous;
    locale_t c = use_c_locale(&previous);
    DataSet set;
    memset(&set, 0, sizeof set);
    int32_t err = read_set(f, &set);
    restore_locale(c, previous);
    fclose(f);
    if (err == ERR_NONE && set.file_type != fileType)
        err = ERR_WRONG_FILE_TYPE;
    if (err != ERR_NONE)
    {
        free(set.data);
        free(path);
        return err;
    }
    set.path = path;
    set.open = 1;
    get_file = set;
    return ERR_NONE;
}

int32_t Aud_CloseGetFile(void)
{
    if (!get_file.open)
        return ERR_NO_GET_FILE;
    clear_set(&get_file);
    return ERR_NONE;
}

int32_t Aud_GetNumberOfFiles(int32_t *count)
{
    if (!get_file.open)
        return ERR_NO_GET_FILE;
    if (count == NULL)
        return ERR_NULL_ARGUMENT;
    *count = 1;
    return ERR_NONE;
}

int32_t Aud_GetNumberOfChannels(int32_t file, int32_t *count)
{
    int32_t err = check_get(file);
    if (err != ERR_NONE)
        return err;
    if (count == NULL)
        return ERR_NULL_ARGUMENT;
    *count = get_file.channel_count;
    return ERR_NONE;
}

int32_t Aud_GetFileProperties(int32_t file, FileHeader *header, FileOptions *options)
{
    int32_t err = check_get(file);
    if (err != ERR_NONE)
        return err;
    if (header == NULL || options == NULL)
        return ERR_NULL_ARGUMENT;
    *header = get_file.header;
    *options = get_file.options;
    return ERR_NONE;
}

int32_t Aud_GetChannelProperties(int32_t file, int32_t channel, ChannelHeader *header)
{
    int32_t err = check_get(file);
    if (err != ERR_NONE)
        return err;
    if (channel < 0 || channel >= get_file.channel_count)
        return ERR_BAD_CHANNEL_INDEX;
    if (header == NULL)
        return ERR_NULL_ARGUMENT;
    *header = get_file.channel;
    return ERR_NONE;
}

/* Writes the channel's SampleCount doubles from data on. */
int32_t Aud_GetChannelDataDoubles(int32_t file, int32_t channel, double *data)
{
    int32_t err = check_get(file);
    if (err != ERR_NONE)
        return err;
    if (channel < 0 || channel >= get_file.channel_count)
        return ERR_BAD_CHANNEL_INDEX;
    if (data == NULL)
        return ERR_NULL_ARGUMENT;
    memcpy(data, get_file.data, (size_t)get_file.sample_count * sizeof(double));
    return ERR_NONE;
}

/* Put file */

/* Starts collecting a new file; one still being collected is dropped unwritten. */
int32_t Aud_OpenPutFile(const uint16_t *fileName, int32_t fileType, int32_t mode)
{
    (void)mode;
    clear_set(&put_file);
    if (fileName == NULL)
        return ERR_NULL_ARGUMENT;
    if (!known_file_type(fileType))
        return ERR_UNKNOWN_FILE_TYPE;
    put_file.path = utf16_to_utf8(fileName);
    if (put_file.path == NULL)
        return ERR_NO_MEMORY;
    put_file.file_type = fileType;
    put_file.open = 1;
    return ERR_NONE;
}

/* Writes the collected data set to the file named at OpenPutFile and ends the put session. */
int32_t Aud_ClosePutFile(void)
{
    if (!put_file.open)
        return ERR_NO_PUT_FILE;
    int32_t err = ERR_NONE;
    if (put_file.channel_count != 1)
        err = ERR_BAD_CHANNEL_COUNT;
    else if (put_file.data == NULL)
        err = ERR_NO_DATA;
    else
    {
        locale_t previous;
        locale_t c = use_c_locale(&previous);
        err = write_set(&put_file);
        restore_locale(c, previous);
    }
    clear_set(&put_file);
    return err;
}

int32_t Aud_PutNumberOfChannels(int32_t file, int32_t count)
{
    int32_t err = check_put(file);
    if (err != ERR_NONE)
        return err;
    if (count != 1)
        return ERR_BAD_CHANNEL_COUNT;
    put_file.channel_count = count;
    return ERR_NONE;
}

int32_t Aud_PutFileProperties(int32_t file, const FileHeader *header, const FileOptions *options)
{
    int32_t err = check_put(file);
    if (err != ERR_NONE)
        return err;
    if (header == NULL || options == NULL)
        return ERR_NULL_ARGUMENT;
    if (header->SampleCount <= 0)
        return ERR_BAD_SAMPLE_COUNT;
    put_file.header = *header;
    put_file.options = *options;
    put_file.has_properties = 1;
    return ERR_NONE;
}

int32_t Aud_PutChannelProperties(int32_t file, int32_t channel, const ChannelHeader *header)
{
    int32_t err = check_put(file);
    if (err != ERR_NONE)
        return err;
    if (channel < 0 || channel >= put_file.channel_count)
        return ERR_BAD_CHANNEL_INDEX;
    if (header == NULL)
        return ERR_NULL_ARGUMENT;
    put_file.channel = *header;
    return ERR_NONE;
}

/* Copies SampleCount doubles, as set by PutFileProperties, from data on. */
int32_t Aud_PutChannelDataDoubles(int32_t file, int32_t channel, const double *data)
{
    int32_t err = check_put(file);
    if (err != ERR_NONE)
        return err;
    if (channel < 0 || channel >= put_file.channel_count)
        return ERR_BAD_CHANNEL_INDEX;
    if (!put_file.has_properties)
        return ERR_BAD_SAMPLE_COUNT;
    if (data == NULL)
        return ERR_NULL_ARGUMENT;
    size_t bytes = (size_t)put_file.header.SampleCount * sizeof(double);
    double *copy = malloc(bytes);
    if (copy == NULL)
        return ERR_NO_MEMORY;
    memcpy(copy, data, bytes);
    free(put_file.data);
    put_file.data = copy;
    put_file.sample_count = put_file.header.SampleCount;
    return ERR_NONE;
}
