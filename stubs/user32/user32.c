/* Stand-in for Windows' user32.dll: message boxes on the console, one window title, printed input events, a text clipboard. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t wchar16;

static wchar16 *clip;
static char title[4096];

static size_t wlen(const wchar16 *s) { size_t n = 0; if (s) while (s[n]) n++; return n; }

/* UTF-16 to UTF-8 into out (size n). */
static char *utf8(const wchar16 *s, char *out, size_t n)
{
    size_t o = 0;
    for (size_t i = 0; s && s[i] && o + 5 < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | c >> 6); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out[o++] = (char)(0xE0 | c >> 12); out[o++] = (char)(0x80 | (c >> 6 & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else { out[o++] = (char)(0xF0 | c >> 18); out[o++] = (char)(0x80 | (c >> 12 & 0x3F)); out[o++] = (char)(0x80 | (c >> 6 & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[o] = 0;
    return out;
}

/* Reads one line of standard input byte by byte, so nothing after it is taken; returns 0 at end of input. */
static int read_line(char *buf, size_t n)
{
    size_t o = 0;
    char c;
    ssize_t r;
    while ((r = read(0, &c, 1)) == 1 && c != '\n')
        if (o + 1 < n) buf[o++] = c;
    buf[o] = 0;
    return r == 1 || o > 0;
}

/* MB_YESNO (4) asks for a line: y/Y/是 answers IDYES (6), anything else or no line IDNO (7); other boxes return IDOK (1). */
int MessageBox(void *hwnd, const wchar16 *text, const wchar16 *caption, int64_t type)
{
    static char t[65536], c[4096], line[1024];
    int yesno = (type & 0xF) == 4;
    printf("[MessageBox] %s: %s%s\n", utf8(caption, c, sizeof c), utf8(text, t, sizeof t), yesno ? " (y/n)" : "");
    fflush(stdout);
    if (!yesno) return 1;
    int yes = read_line(line, sizeof line) && (line[0] == 'y' || line[0] == 'Y' || strncmp(line, "\xE6\x98\xAF", 3) == 0);
    printf("[MessageBox] %s\n", yes ? "Yes" : "No");
    fflush(stdout);
    return yes ? 6 : 7;
}

void *GetActiveWindow(void) { return (void *)0x10000; }

int SetWindowText(void *hwnd, const wchar16 *s)
{
    utf8(s, title, sizeof title);
    printf("[Window] %s\n", title);
    fflush(stdout);
    return 1;
}

void keybd_event(uint8_t vk, uint8_t scan, int flags, int extra)
{
    printf("[keybd_event] vk=%d scan=%d %s\n", vk, scan, flags & 2 ? "up" : "down");
    fflush(stdout);
}

void mouse_event(int flags, int dx, int dy, int data, int extra)
{
    printf("[mouse_event] flags=0x%X dx=%d dy=%d data=%d\n", flags, dx, dy, data);
    fflush(stdout);
}

int OpenClipboard(void *owner) { return 1; }
int CloseClipboard(void) { return 1; }
int EmptyClipboard(void) { free(clip); clip = NULL; return 1; }

/* Only CF_UNICODETEXT (13) is kept. */
int IsClipboardFormatAvailable(int format) { return format == 13 && clip; }
void *GetClipboardData(int format) { return format == 13 ? clip : NULL; }

/* Copies the text; the caller's block is left to it. */
void *SetClipboardData(int format, void *mem)
{
    if (format != 13 || !mem) return NULL;
    size_t n = (wlen(mem) + 1) * sizeof(wchar16);
    free(clip);
    clip = malloc(n);
    memcpy(clip, mem, n);
    return mem;
}
