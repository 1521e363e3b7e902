/* Stand-in for the vendor's BTCommLibrary.dll (Bluetooth SPP pairing to a virtual COM port):
   works on the Bluetooth devices of the Windows-host stand-in ($WINHOST_DIR/bluetooth), whose
   lines carry name, MAC, password, COM port and state visible / paired / connected. */
#include <ctype.h>
#include "state.h"

struct bt_edit { char mac[32]; const char *pin; const char *from; const char *to; int refused; };

/* "0x001122AABBCC", "00:11:22:aa:bb:cc" and "001122AABBCC" all give "001122AABBCC". */
static void mac_of(const char *in, char *out, size_t size)
{
    size_t n = 0;
    if (in && in[0] == '0' && (in[1] == 'x' || in[1] == 'X')) in += 2;
    for (; in && *in && n + 1 < size; in++)
        if (isxdigit((unsigned char)*in)) out[n++] = toupper((unsigned char)*in);
    out[n] = 0;
}

static int set_state(char **f, int n, void *arg)
{
    struct bt_edit *e = arg;
    char mac[32];
    mac_of(f[1], mac, sizeof mac);
    if (strcmp(mac, e->mac) || (e->from && strcmp(f[4], e->from))) return 0;
    if (e->pin && f[2][0] && strcmp(e->pin, f[2])) { e->refused = 1; return 0; }
    f[4] = (char *)e->to;
    return 2;
}

static int change(const char *address, const char *pin, const char *from, const char *to)
{
    struct bt_edit e = { .pin = pin, .from = from, .to = to };
    mac_of(address, e.mac, sizeof e.mac);
    return wh_rewrite("bluetooth", set_state, &e) > 0 && !e.refused;
}

/* Pairs and opens the device's COM port: TRUE when it is known and the pin matches its password
   (a device without password needs no pin). The C# side declares bool, marshalled as 4-byte BOOL. */
int BTCommConnectCOM(const char *pstrAddress, const char *pszPin)
{
    return change(pstrAddress, pszPin ? pszPin : "", NULL, "connected");
}

void BTCommDisconnectCOM(const char *pstrAddress) { change(pstrAddress, NULL, "connected", "paired"); }

void BTCommRemove(const char *pstrAddress) { change(pstrAddress, NULL, NULL, "visible"); }
