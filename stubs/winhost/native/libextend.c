/* Stand-in for the vendor's Lib/Win/libextend.dll (USB printer list): GetUsbDescList writes the
   USB devices plugged into the Windows-host stand-in ($WINHOST_DIR/usb) as "Name,SN,USBnnn|"
   records, UTF-8, NUL-terminated. */
#include "state.h"

/* 0 on success, -1 for a bad buffer, -2 when not every record fitted (those that fit are kept). */
int GetUsbDescList(char *buf, int buflen)
{
    char path[4096], *line = NULL, *f[WH_FIELDS];
    size_t cap = 0, used = 0;
    int rc = 0;
    if (!buf || buflen <= 0) return -1;
    buf[0] = 0;
    FILE *in = wh_open("usb", "r", path, sizeof path);
    if (!in) return 0;
    while (wh_next(in, &line, &cap, f) > 0) {
        int len = snprintf(buf + used, buflen - used, "%s,%s,%s|", f[0], f[1], f[2]);
        if (len < 0 || used + len >= (size_t)buflen) { buf[used] = 0; rc = -2; break; }
        used += len;
    }
    free(line);
    fclose(in);
    return rc;
}
