/* Stand-in helper shared by the native stand-ins of this folder (not a Windows library itself):
   reads and rewrites the tab-separated state files of the Windows-host stand-in in $WINHOST_DIR
   (formats in ../README.md). */
#ifndef WINHOST_STATE_H
#define WINHOST_STATE_H
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define WH_FIELDS 10

/* Opens $WINHOST_DIR/<name>; NULL when WINHOST_DIR is unset or the file cannot be opened. */
static inline FILE *wh_open(const char *name, const char *mode, char *path, size_t size)
{
    const char *dir = getenv("WINHOST_DIR");
    if (!dir || !*dir) return NULL;
    snprintf(path, size, "%s/%s", dir, name);
    return fopen(path, mode);
}

/* Splits one line in place at tabs (newline dropped); unused fields point at "". */
static inline int wh_split(char *line, char **f)
{
    int n = 0;
    line[strcspn(line, "\r\n")] = 0;
    for (char *p = line; n < WH_FIELDS; n++) {
        f[n] = p;
        p = strchr(p, '\t');
        if (!p) { n++; break; }
        *p++ = 0;
    }
    for (int i = n; i < WH_FIELDS; i++) f[i] = "";
    return n;
}

/* Reads line after line into f; the caller frees *line at the end. Returns 0 at end of file. */
static inline int wh_next(FILE *in, char **line, size_t *cap, char **f)
{
    while (getline(line, cap, in) > 0)
        if (**line != '\n' && **line) return wh_split(*line, f);
    return 0;
}

/* Rewrites <name>: edit() returns 0 to keep a line, 1 to drop it, 2 to keep it with the fields it
   changed. Returns the number of lines dropped or changed, -1 when the file cannot be read. */
static inline int wh_rewrite(const char *name, int (*edit)(char **f, int n, void *arg), void *arg)
{
    char path[4096], temp[4200], *line = NULL, *f[WH_FIELDS];
    size_t cap = 0;
    int n, count = 0;
    FILE *in = wh_open(name, "r", path, sizeof path), *out;
    if (!in) return -1;
    snprintf(temp, sizeof temp, "%s.tmp%d", path, (int)getpid());
    if (!(out = fopen(temp, "w"))) { fclose(in); return -1; }
    while ((n = wh_next(in, &line, &cap, f)) > 0) {
        int r = edit(f, n, arg);
        if (r) count++;
        if (r == 1) continue;
        for (int i = 0; i < n; i++) fprintf(out, i ? "\t%s" : "%s", f[i]);
        fputc('\n', out);
    }
    free(line);
    fclose(in);
    fclose(out);
    rename(temp, path);
    return count;
}
#endif
