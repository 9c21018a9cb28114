/* Stand-in for Windows' kernel32 INI functions GetPrivateProfileString and
   WritePrivateProfileString, which do not exist off Windows. Built with gcc as
   libkernel32.so beside GardaLia.exe, where Mono finds [DllImport("kernel32")].
   [section] and key=value lines, names matched without regard to case, values trimmed. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* The whole file as a string; a file that is not there reads as empty. */
static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n = 0;
    char *text;
    if (f) {
        fseek(f, 0, SEEK_END);
        n = ftell(f);
        rewind(f);
    }
    text = malloc(n + 1);
    if (f) {
        n = (long)fread(text, 1, n, f);
        fclose(f);
    }
    text[n] = '\0';
    return text;
}

/* Skips the blanks at both ends of s[0..*len) and returns its new start. */
static const char *trim(const char *s, size_t *len)
{
    while (*len && isspace((unsigned char)*s)) {
        s++;
        (*len)--;
    }
    while (*len && isspace((unsigned char)s[*len - 1]))
        (*len)--;
    return s;
}

static int same(const char *s, size_t len, const char *name)
{
    return strlen(name) == len && strncasecmp(s, name, len) == 0;
}

struct spot {
    const char *line, *end;   /* the key's line, when found */
    const char *value;        /* its trimmed value */
    size_t vlen;
    const char *insert;       /* after the section's last line; NULL when no such section */
};

static int find(const char *text, const char *section, const char *key, struct spot *s)
{
    const char *p = text;
    int in = 0;
    s->insert = NULL;
    while (*p) {
        const char *end = strchr(p, '\n');
        size_t len;
        const char *t;
        end = end ? end + 1 : p + strlen(p);
        len = (size_t)(end - p);
        t = trim(p, &len);
        if (len && t[0] == '[') {
            const char *close = memchr(t, ']', len);
            size_t nlen = close ? (size_t)(close - t - 1) : len - 1;
            const char *name = trim(t + 1, &nlen);
            in = same(name, nlen, section);
            if (in)
                s->insert = end;
        } else if (in && len) {
            const char *eq = memchr(t, '=', len);
            s->insert = end;
            if (eq) {
                size_t klen = (size_t)(eq - t);
                const char *k = trim(t, &klen);
                if (same(k, klen, key)) {
                    s->vlen = len - (size_t)(eq + 1 - t);
                    s->value = trim(eq + 1, &s->vlen);
                    s->line = p;
                    s->end = end;
                    return 1;
                }
            }
        }
        p = end;
    }
    return 0;
}

/* Copies the value, or the default when there is none, cut to the buffer; returns its length. */
int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char *text = read_file(path);
    struct spot s;
    const char *v = def ? def : "";
    size_t len;
    if (find(text, section, key, &s))
        v = s.value, len = s.vlen;
    else
        len = strlen(v);
    if (size <= 0)
        len = 0;
    else {
        if (len > (size_t)size - 1)
            len = (size_t)size - 1;
        memcpy(ret, v, len);
        ret[len] = '\0';
    }
    free(text);
    return (int)len;
}

/* Creates the file, the section or the key, or replaces the key's value. */
long WritePrivateProfileString(const char *section, const char *key, const char *value,
                               const char *path)
{
    char *text = read_file(path);
    struct spot s;
    int found = find(text, section, key, &s);
    const char *cut = found ? s.line : s.insert ? s.insert : text + strlen(text);
    const char *rest = found ? s.end : cut;
    FILE *f = fopen(path, "wb");
    if (!f) {
        free(text);
        return 0;
    }
    fwrite(text, 1, (size_t)(cut - text), f);
    if (cut > text && cut[-1] != '\n')
        fputs("\r\n", f);
    if (!found && !s.insert)
        fprintf(f, "[%s]\r\n", section);
    fprintf(f, "%s=%s\r\n", key, value);
    fputs(rest, f);
    fclose(f);
    free(text);
    return 1;
}
