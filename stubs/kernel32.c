/*
 * Stand-in for the two kernel32.dll calls DupeCat makes, since these machines run no Windows.
 * Built as a shared library and loaded with LD_PRELOAD, because Mono maps kernel32.dll to its
 * own runtime symbols and finds these only there.
 *   IsProcessorFeaturePresent: answers from the flags (x86) or Features (Arm) line of
 *     /proc/cpuinfo for the feature codes DupeCat asks; any other code answers false.
 *   CreateHardLinkW: makes a real hard link with link(2); on failure returns false and leaves
 *     the matching Windows error code in errno, which Mono reports as the last Win32 error.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static int cpu_has(const char *key, const char *word)
{
    FILE *f = fopen("/proc/cpuinfo", "r");
    char line[8192];
    int found = 0;
    if (!f) return 0;
    while (fgets(line, sizeof line, f)) {
        char *colon = strchr(line, ':');
        if (strncmp(line, key, strlen(key)) != 0 || !colon) continue;
        for (char *tok = strtok(colon + 1, " \t\n"); tok; tok = strtok(NULL, " \t\n"))
            if (strcmp(tok, word) == 0) { found = 1; break; }
        break;
    }
    fclose(f);
    return found;
}

int IsProcessorFeaturePresent(uint32_t feature)
{
    switch (feature) {
    case 10: return cpu_has("flags", "sse2");
    case 13: return cpu_has("flags", "pni");
    case 30: return cpu_has("Features", "aes");
    case 36: return cpu_has("flags", "ssse3");
    case 37: return cpu_has("flags", "sse4_1");
    case 38: return cpu_has("flags", "sse4_2");
    case 39: return cpu_has("flags", "avx");
    case 40: return cpu_has("flags", "avx2");
    case 41: return cpu_has("flags", "avx512f");
    default: return 0;
    }
}

/* UTF-16 to a newly allocated UTF-8 string. */
static char *utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *o = out;
    if (!out) return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 0x3F); *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return out;
}

static int win32_error(int e)
{
    switch (e) {
    case ENOENT: return 2;    /* ERROR_FILE_NOT_FOUND */
    case ENOTDIR: return 3;   /* ERROR_PATH_NOT_FOUND */
    case EACCES: case EPERM: return 5; /* ERROR_ACCESS_DENIED */
    case EXDEV: return 17;    /* ERROR_NOT_SAME_DEVICE */
    case EEXIST: return 183;  /* ERROR_ALREADY_EXISTS */
    case EMLINK: return 1142; /* ERROR_TOO_MANY_LINKS */
    default: return 1;        /* ERROR_INVALID_FUNCTION */
    }
}

int CreateHardLinkW(const uint16_t *new_path, const uint16_t *existing_path, void *security_attributes)
{
    char *to = utf8(new_path), *from = utf8(existing_path);
    int ok = to && from && link(from, to) == 0;
    int err = ok ? 0 : win32_error(errno);
    free(to);
    free(from);
    (void)security_attributes;
    if (!ok) errno = err;
    return ok;
}
