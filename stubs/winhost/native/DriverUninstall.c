/* Stand-in for the vendor's Lib/Win/DriverUninstall.dll: UnInstallDriver removes printers from the
   Windows-host stand-in ($WINHOST_DIR/printers) with their jobs; GetDriverVersion reads the driver
   version recorded for a printer. */
#include "state.h"

static int same(const char *a, const char *b) { return strcasecmp(a, b) == 0; }

/* Drops printers named so, or using a driver named so (the app passes either). */
static int drop_printer(char **f, int n, void *name) { return same(f[0], name) || same(f[1], name); }

struct removed { char names[64][512]; int count; };

static int drop_removed(char **f, int n, void *arg)
{
    struct removed *r = arg;
    for (int i = 0; i < r->count; i++)
        if (same(f[0], r->names[i])) return 1;
    return 0;
}

/* 0 when at least one printer was removed, 1 when none matched, -1 when there is no state. */
int UnInstallDriver(const char *printername)
{
    char path[4096], *line = NULL, *f[WH_FIELDS];
    size_t cap = 0;
    struct removed r = { .count = 0 };
    FILE *in = wh_open("printers", "r", path, sizeof path);
    if (!printername || !in) { if (in) fclose(in); return -1; }
    while (wh_next(in, &line, &cap, f) > 0 && r.count < 64)
        if (drop_printer(f, 0, (void *)printername))
            snprintf(r.names[r.count++], sizeof r.names[0], "%s", f[0]);
    free(line);
    fclose(in);
    if (!r.count) return 1;
    wh_rewrite("printers", drop_printer, (void *)printername);
    wh_rewrite("jobs", drop_removed, &r);
    wh_rewrite("paused", drop_removed, &r);
    wh_rewrite("default", drop_removed, &r);
    return 0;
}

/* Copies the version (empty when none was recorded) into version; 0 found, 1 not found. */
int GetDriverVersion(const char *strPrinterName, char *version, int len)
{
    char path[4096], *line = NULL, *f[WH_FIELDS];
    size_t cap = 0;
    int rc = 1;
    FILE *in = wh_open("printers", "r", path, sizeof path);
    if (!in || !strPrinterName || !version || len <= 0) { if (in) fclose(in); return rc; }
    while (rc && wh_next(in, &line, &cap, f) > 0)
        if (same(f[0], strPrinterName)) {
            snprintf(version, len, "%s", f[3]);
            rc = 0;
        }
    free(line);
    fclose(in);
    return rc;
}
