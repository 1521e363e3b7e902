/* Stand-in for the vendor's hprtio.dll (printer I/O over USB): the "USB" port reaches the first
   USB device plugged into the Windows-host stand-in ($WINHOST_DIR/usb), over TCP to the address of
   the stand-in printer that plays it; bytes pass through, reads wait briefly like a USB read. */
#include <errno.h>
#include <netdb.h>
#include <poll.h>
#include <sys/socket.h>
#include <sys/time.h>
#include "state.h"

#define DALNERIX_SUCCESS 0
#define DALNERIX_E_NOT_SUPPORT (-4)
#define DALNERIX_E_IO_INVALID_SETTING (-301)
#define DALNERIX_E_IO_INVALID_HANDLE (-308)
#define DALNERIX_E_IO_PORT_NOT_OPEN (-309)
#define DALNERIX_E_IO_PORT_ALREADY_OPEN (-310)
#define DALNERIX_E_IO_OPEN_FAILED (-311)
#define DALNERIX_E_IO_WRITE_FAILED (-321)
#define DALNERIX_E_IO_WRITE_TIMEOUT (-322)
#define DALNERIX_E_IO_READ_FAILED (-331)
#define DALNERIX_E_IO_READ_TIMEOUT (-332)
#define DALNERIX_E_IO_USB_DEVICE_NOT_FOUND (-372)
#define IO_CONTROL_USB_ISUSBLPT 5
#define IO_CONTROL_USB_USBLPTGETREADSUPPORT 7
#define READ_TIMEOUT_MS 100

struct port { int fd; };

int dalnerix_io_port_creator(struct port **handle, const unsigned char *setting)
{
    /* The setting comes as the 3 bytes "USB" without a terminator. */
    if (!handle || !setting || memcmp(setting, "USB", 3)) return DALNERIX_E_IO_INVALID_SETTING;
    *handle = malloc(sizeof **handle);
    (*handle)->fd = -1;
    return DALNERIX_SUCCESS;
}

int dalnerix_io_close(struct port *p)
{
    if (!p) return DALNERIX_E_IO_INVALID_HANDLE;
    if (p->fd < 0) return DALNERIX_E_IO_PORT_NOT_OPEN;
    close(p->fd);
    p->fd = -1;
    return DALNERIX_SUCCESS;
}

int dalnerix_io_port_destroy(struct port *p)
{
    if (!p) return DALNERIX_E_IO_INVALID_HANDLE;
    dalnerix_io_close(p);
    free(p);
    return DALNERIX_SUCCESS;
}

int dalnerix_io_open(struct port *p)
{
    char path[4096], *line = NULL, *f[WH_FIELDS], *colon;
    size_t cap = 0;
    struct addrinfo hints = { .ai_family = AF_UNSPEC, .ai_socktype = SOCK_STREAM }, *ai = NULL;
    struct timeval timeout = { 2, 0 };
    int rc = DALNERIX_E_IO_USB_DEVICE_NOT_FOUND;
    if (!p) return DALNERIX_E_IO_INVALID_HANDLE;
    if (p->fd >= 0) return DALNERIX_E_IO_PORT_ALREADY_OPEN;
    FILE *in = wh_open("usb", "r", path, sizeof path);
    if (in && wh_next(in, &line, &cap, f) > 0 && (colon = strrchr(f[3], ':'))) {
        *colon = 0;
        rc = DALNERIX_E_IO_OPEN_FAILED;
        if (!getaddrinfo(f[3], colon + 1, &hints, &ai)) {
            int fd = socket(ai->ai_family, SOCK_STREAM, 0);
            /* Bounds connect and send, as a USB transfer has a timeout. */
            if (fd >= 0 && !setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &timeout, sizeof timeout)
                && !connect(fd, ai->ai_addr, ai->ai_addrlen)) { p->fd = fd; rc = DALNERIX_SUCCESS; }
            else if (fd >= 0) close(fd);
            freeaddrinfo(ai);
        }
    }
    free(line);
    if (in) fclose(in);
    return rc;
}

int dalnerix_io_read(struct port *p, unsigned char *buf, int offset, int count, int *read)
{
    struct pollfd pfd;
    *read = 0;
    if (!p) return DALNERIX_E_IO_INVALID_HANDLE;
    if (p->fd < 0) return DALNERIX_E_IO_PORT_NOT_OPEN;
    pfd = (struct pollfd){ .fd = p->fd, .events = POLLIN };
    int ready = poll(&pfd, 1, READ_TIMEOUT_MS);
    if (ready == 0) return DALNERIX_E_IO_READ_TIMEOUT;
    ssize_t n = ready > 0 ? recv(p->fd, buf + offset, count, 0) : -1;
    if (n <= 0) return DALNERIX_E_IO_READ_FAILED;
    *read = (int)n;
    return DALNERIX_SUCCESS;
}

int dalnerix_io_write(struct port *p, const unsigned char *buf, int offset, int size, int *written)
{
    *written = 0;
    if (!p) return DALNERIX_E_IO_INVALID_HANDLE;
    if (p->fd < 0) return DALNERIX_E_IO_PORT_NOT_OPEN;
    while (*written < size) {
        ssize_t n = send(p->fd, buf + offset + *written, size - *written, MSG_NOSIGNAL);
        if (n < 0) return errno == EAGAIN || errno == EWOULDBLOCK ? DALNERIX_E_IO_WRITE_TIMEOUT : DALNERIX_E_IO_WRITE_FAILED;
        *written += (int)n;
    }
    return DALNERIX_SUCCESS;
}

/* The stand-in device is a plain USB printer, not a USB-LPT bridge; reading is supported. */
int dalnerix_io_control(struct port *p, int controlid, const char *valuename, const unsigned char *inbuf,
                        int inbuf_size, unsigned char *outbuf, int outbuf_size, int *returned)
{
    *returned = 0;
    if (!p) return DALNERIX_E_IO_INVALID_HANDLE;
    if (controlid != IO_CONTROL_USB_ISUSBLPT && controlid != IO_CONTROL_USB_USBLPTGETREADSUPPORT) return DALNERIX_E_NOT_SUPPORT;
    if (outbuf && outbuf_size > 0) {
        outbuf[0] = controlid == IO_CONTROL_USB_USBLPTGETREADSUPPORT;
        *returned = 1;
    }
    return DALNERIX_SUCCESS;
}
