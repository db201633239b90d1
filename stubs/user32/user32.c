/* Stand-in for the three calls of Windows' User32 that Log.cs makes (FindWindow, FindWindowEx,
 * SendMessage), reaching the stand-in viewer stubs/viewer (DisplayLog.exe) over loopback TCP.
 * A running viewer registers itself as a file named after its process id, holding its port, in
 * $TMPDIR/user32-standin (/tmp when TMPDIR is unset); that process id is its window handle. One
 * request per connection: "T" asks the title, "C caption" whether a child has that caption now,
 * "D n" followed by n bytes hands over a WM_COPYDATA message. */
#include <arpa/inet.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define WM_COPYDATA 0x004A

typedef struct {
    intptr_t dwData;
    int cbData;
    const char *lpData;
} COPYDATASTRUCT;

static void window_path(int hwnd, char *path, size_t size)
{
    const char *tmp = getenv("TMPDIR");
    if (hwnd == 0)
        snprintf(path, size, "%s/user32-standin", tmp != NULL && *tmp ? tmp : "/tmp");
    else
        snprintf(path, size, "%s/user32-standin/%d", tmp != NULL && *tmp ? tmp : "/tmp", hwnd);
}

static int send_all(int fd, const char *data, size_t len)
{
    while (len > 0) {
        ssize_t n = write(fd, data, len);
        if (n <= 0)
            return 0;
        data += n;
        len -= (size_t)n;
    }
    return 1;
}

/* Sends a request to the window and reads its one-line answer; 0 when the window is gone. */
static int ask(int hwnd, const char *head, const char *data, size_t len, char *reply, size_t size)
{
    char path[512];
    struct sockaddr_in addr;
    size_t got = 0;
    int port = 0, fd, ok;
    FILE *f;

    window_path(hwnd, path, sizeof(path));
    f = fopen(path, "r");
    if (f == NULL)
        return 0;
    ok = fscanf(f, "%d", &port) == 1;
    fclose(f);
    if (!ok || (fd = socket(AF_INET, SOCK_STREAM, 0)) < 0)
        return 0;
    memset(&addr, 0, sizeof(addr));
    addr.sin_family = AF_INET;
    addr.sin_port = htons((uint16_t)port);
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (connect(fd, (struct sockaddr *)&addr, sizeof(addr)) != 0) {
        close(fd);
        unlink(path); /* a viewer that ended without cleaning up */
        return 0;
    }
    ok = send_all(fd, head, strlen(head)) && send_all(fd, data, len);
    while (ok && got < size - 1) {
        ssize_t n = read(fd, reply + got, 1);
        if (n <= 0 || reply[got] == '\n')
            break;
        got++;
    }
    reply[got] = '\0';
    close(fd);
    return ok && got > 0;
}

int FindWindow(const char *lpClassName, const char *lpWindowName)
{
    char dir[512], title[1024];
    struct dirent *entry;
    int found = 0;
    DIR *d;

    (void)lpClassName;
    window_path(0, dir, sizeof(dir));
    d = opendir(dir);
    if (d == NULL)
        return 0;
    while (found == 0 && (entry = readdir(d)) != NULL) {
        int hwnd = atoi(entry->d_name);
        if (hwnd > 0 && ask(hwnd, "T\n", "", 0, title, sizeof(title))
            && (lpWindowName == NULL || strcmp(title, lpWindowName) == 0))
            found = hwnd;
    }
    closedir(d);
    return found;
}

int FindWindowEx(int hwndParent, int hwndChildAfter, const char *lpszClass, const char *lpszWindow)
{
    char head[1024], reply[16];

    (void)hwndChildAfter;
    (void)lpszClass;
    snprintf(head, sizeof(head), "C %s\n", lpszWindow != NULL ? lpszWindow : "");
    if (ask(hwndParent, head, "", 0, reply, sizeof(reply)) && strcmp(reply, "1") == 0)
        return hwndParent;
    return 0;
}

int SendMessage(int hWnd, int Msg, int wParam, COPYDATASTRUCT *lParam)
{
    char head[64], reply[16];

    (void)wParam;
    if (Msg != WM_COPYDATA || lParam == NULL || lParam->cbData < 0)
        return 0;
    snprintf(head, sizeof(head), "D %d\n", lParam->cbData);
    return ask(hWnd, head, lParam->lpData, (size_t)lParam->cbData, reply, sizeof(reply));
}
