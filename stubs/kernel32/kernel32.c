/* Stands in for the kernel32 profile API (GetPrivateProfileString / WritePrivateProfileString) under Mono,
   which has no kernel32; Utility.dll.config maps "kernel32" to the libkernel32.so built from this file.
   Strings come as UTF-8 char* (Mono's Ansi marshalling), the StringBuilder as a char buffer of `size`.
   Sections and keys match case-insensitively, surrounding blanks are dropped; the first section of a
   name counts. Only the forms INIHelper uses: no NULL section/key/value (enumeration, deletion). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

struct hit { int found; const char *sec_end, *line, *line_end, *val, *val_end; };

static char *load(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    rewind(f);
    char *buf = malloc(len + 1);
    buf[fread(buf, 1, len, f)] = 0;
    fclose(f);
    return buf;
}

static void trim(const char **s, const char **t)
{
    while (*s < *t && isspace((unsigned char)**s)) (*s)++;
    while (*t > *s && isspace((unsigned char)(*t)[-1])) (*t)--;
}

static int same(const char *s, const char *t, const char *name)
{
    trim(&s, &t);
    return strlen(name) == (size_t)(t - s) && !strncasecmp(s, name, t - s);
}

/* finds the section (where a new key goes: after its last non-blank line) and the key line in it */
static void scan(const char *buf, const char *section, const char *key, struct hit *h)
{
    int in = 0;
    memset(h, 0, sizeof *h);
    for (const char *p = buf, *next; *p; p = next)
    {
        const char *e = p + strcspn(p, "\n"), *s = p, *t = e;
        next = *e ? e + 1 : e;
        trim(&s, &t);
        if (s == t) continue;
        if (*s == '[')
        {
            const char *c = memchr(s, ']', t - s);
            if (h->found) break;
            if ((in = h->found = same(s + 1, c ? c : t, section))) h->sec_end = next;
            continue;
        }
        if (!in) continue;
        h->sec_end = next;
        const char *eq = memchr(s, '=', t - s);
        if (h->line || !same(s, eq ? eq : t, key)) continue;
        h->line = p; h->line_end = next;
        h->val = eq ? eq + 1 : t; h->val_end = t;
        trim(&h->val, &h->val_end);
        if (h->val_end - h->val >= 2 && (*h->val == '"' || *h->val == '\'') && h->val_end[-1] == *h->val)
        { h->val++; h->val_end--; }
    }
}

/* copies the key's value (or the default, trailing blanks dropped) into ret, at most size-1 chars;
   returns the number of chars copied */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    char *buf = load(path);
    struct hit h = { 0 };
    const char *s = def ? def : "", *t = s + strlen(s);
    while (t > s && t[-1] == ' ') t--;
    if (buf && section && key) scan(buf, section, key, &h);
    if (h.line) { s = h.val; t = h.val_end; }
    int n = 0;
    if (ret && size > 0)
    {
        n = t - s < size - 1 ? t - s : size - 1;
        memcpy(ret, s, n);
        ret[n] = 0;
    }
    free(buf);
    return n;
}

/* sets key=val in the section: overwrites the key's line, or adds the key at the end of the section,
   or the section at the end of the file (created if missing); nonzero on success */
long long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    if (!section || !key || !val) return 0;
    char *buf = load(path);
    if (!buf) buf = calloc(1, 1);
    struct hit h;
    scan(buf, section, key, &h);
    FILE *f = fopen(path, "wb");
    if (!f) { free(buf); return 0; }
    const char *at = h.line ? h.line : h.found ? h.sec_end : buf + strlen(buf);
    fwrite(buf, 1, at - buf, f);
    if (at > buf && at[-1] != '\n') fputs("\r\n", f);
    if (!h.found) fprintf(f, "[%s]\r\n", section);
    fprintf(f, "%s=%s\r\n", key, val);
    fputs(h.line ? h.line_end : at, f);
    free(buf);
    return fclose(f) == 0;
}
