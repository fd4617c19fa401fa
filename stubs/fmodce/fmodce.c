/* Stand-in for the FMOD CE library (fmodce) that plays no sound: it keeps the songs, streams,
   channels and volumes its callers give it, and a song's clock runs while it "plays". */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MODE_MEMORY 0x8000
#define XM_MAGIC "Extended Module: "

enum { ERR_NONE, ERR_INVALID_HANDLE, ERR_INVALID_PARAM, ERR_FILE_NOTFOUND, ERR_FILE_FORMAT, ERR_NO_CHANNEL };

/* A loaded song or an open stream: its bytes, and what it is doing. Its handle is its id, never
   given twice, so a handle that was freed stays unknown. */
typedef struct sound {
    struct sound *next;
    long id;
    int is_song;
    unsigned char *data;
    long length;
    int playing;
    long long started_ms, played_ms;
    int channel, loopcount;
} sound;

static sound *sounds;
static sound **channels;
static int *volumes;
static int channel_count, master_volume = 255;
static long last_id;
static signed char error;

static signed char fail(int code) { error = code; return 0; }

static long long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (long long)t.tv_sec * 1000 + t.tv_nsec / 1000000;
}

static sound *find(void *handle, int is_song)
{
    sound *s;
    for (s = sounds; s; s = s->next)
        if ((void *)s->id == handle && s->is_song == is_song)
            break;
    error = s ? ERR_NONE : ERR_INVALID_HANDLE;
    return s;
}

/* Reads a file (from offset, length bytes or all for 0), or copies bytes from memory. */
static void *load(const char *name_or_data, int offset, int length, unsigned int mode, int is_song)
{
    sound *s = calloc(1, sizeof *s);
    s->is_song = is_song;
    s->channel = -1;
    if (mode & MODE_MEMORY) {
        s->length = length > 0 ? length : 0;
        s->data = malloc(s->length + 1);
        memcpy(s->data, name_or_data + offset, s->length);
    } else {
        FILE *f = fopen(name_or_data, "rb");
        if (!f) {
            free(s);
            fail(ERR_FILE_NOTFOUND);
            return NULL;
        }
        fseek(f, 0, SEEK_END);
        s->length = length > 0 ? length : ftell(f) - offset;
        s->length = s->length > 0 ? s->length : 0;
        s->data = malloc(s->length + 1);
        fseek(f, offset, SEEK_SET);
        s->length = fread(s->data, 1, s->length, f);
        fclose(f);
    }
    if (is_song && (s->length < (long)strlen(XM_MAGIC) || memcmp(s->data, XM_MAGIC, strlen(XM_MAGIC)))) {
        free(s->data);
        free(s);
        fail(ERR_FILE_FORMAT);
        return NULL;
    }
    s->id = ++last_id;
    s->next = sounds;
    sounds = s;
    error = ERR_NONE;
    return (void *)s->id;
}

static signed char unload(void *handle, int is_song)
{
    sound **p, *s = find(handle, is_song);
    if (!s)
        return 0;
    if (s->channel >= 0)
        channels[s->channel] = NULL;
    for (p = &sounds; *p != s; p = &(*p)->next)
        ;
    *p = s->next;
    free(s->data);
    free(s);
    return 1;
}

signed char FSOUND_Init(int mixrate, int maxsoftwarechannels, unsigned int flags)
{
    if (mixrate <= 0 || maxsoftwarechannels < 0)
        return fail(ERR_INVALID_PARAM);
    channel_count = maxsoftwarechannels;
    channels = realloc(channels, (channel_count + 1) * sizeof *channels);
    memset(channels, 0, (channel_count + 1) * sizeof *channels);
    volumes = realloc(volumes, (channel_count + 1) * sizeof *volumes);
    for (int i = 0; i < channel_count; i++)
        volumes[i] = 255;
    error = ERR_NONE;
    return 1;
}

void FSOUND_Close(void)
{
    while (sounds)
        unload((void *)sounds->id, sounds->is_song);
    channel_count = 0;
}

signed char FSOUND_GetError(void) { return error; }

void *FMUSIC_LoadSongEx(const char *name_or_data, int offset, int length, unsigned int mode,
                        const int *samplelist, int samplelistnum)
{
    return load(name_or_data, offset, length, mode, 1);
}

signed char FMUSIC_FreeSong(void *music) { return unload(music, 1); }

signed char FMUSIC_PlaySong(void *music)
{
    sound *s = find(music, 1);
    if (!s)
        return 0;
    s->playing = 1;
    s->started_ms = now_ms();
    return 1;
}

signed char FMUSIC_StopSong(void *music)
{
    sound *s = find(music, 1);
    if (!s)
        return 0;
    if (s->playing)
        s->played_ms = now_ms() - s->started_ms;
    s->playing = 0;
    return 1;
}

/* Milliseconds played since FMUSIC_PlaySong. */
int FMUSIC_GetTime(void *music)
{
    sound *s = find(music, 1);
    if (!s)
        return 0;
    return (int)(s->playing ? now_ms() - s->started_ms : s->played_ms);
}

void *FSOUND_Stream_Open(const char *name_or_data, unsigned int mode, int offset, int length)
{
    return load(name_or_data, offset, length, mode, 0);
}

signed char FSOUND_Stream_Close(void *stream) { return unload(stream, 0); }

/* Puts the stream on the channel, or on the first free one for -1; returns it, or -1. */
int FSOUND_Stream_Play(int channel, void *stream)
{
    sound *s = find(stream, 0);
    if (!s)
        return -1;
    if (channel == -1)
        for (channel = 0; channel < channel_count && channels[channel]; channel++)
            ;
    if (channel < 0 || channel >= channel_count) {
        fail(ERR_NO_CHANNEL);
        return -1;
    }
    if (s->channel >= 0)
        channels[s->channel] = NULL;
    channels[channel] = s;
    s->channel = channel;
    s->playing = 1;
    return channel;
}

signed char FSOUND_Stream_Stop(void *stream)
{
    sound *s = find(stream, 0);
    if (!s)
        return 0;
    if (s->channel >= 0)
        channels[s->channel] = NULL;
    s->channel = -1;
    s->playing = 0;
    return 1;
}

signed char FSOUND_Stream_SetLoopCount(void *stream, int count)
{
    sound *s = find(stream, 0);
    if (!s)
        return 0;
    s->loopcount = count;
    return 1;
}

signed char FSOUND_SetVolume(int channel, int volume)
{
    if (channel < 0 || channel >= channel_count || volume < 0 || volume > 255)
        return fail(ERR_INVALID_PARAM);
    volumes[channel] = volume;
    error = ERR_NONE;
    return 1;
}

signed char FSOUND_SetSFXMasterVolume(int volume)
{
    if (volume < 0 || volume > 255)
        return fail(ERR_INVALID_PARAM);
    master_volume = volume;
    error = ERR_NONE;
    return 1;
}
