/* Stand-in for the Windows desktop (user32, shell32): keeps its state and prints each change. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#define SAY(...) (printf(__VA_ARGS__), fflush(stdout))

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int cbSize; void *hWnd; unsigned uCallbackMessage, uEdge; RECT rc; intptr_t lParam; } APPBARDATA;
typedef struct { int cbSize; RECT rcMonitor, rcWork; unsigned dwFlags; char szDevice[32]; } MONITORINFOEX;

static intptr_t taskbar = 2;
static int cursor, iconic;
static RECT window;

/* Monitor i of WIN32_DISPLAYS, e.g. "1920x1080+0+0,1280x1024+1920+0"; the first is primary. */
static int monitor(intptr_t i, RECT *r)
{
    const char *s = getenv("WIN32_DISPLAYS");
    int w, h, x, y;
    for (s = s ? s : "1920x1080+0+0"; i > 0; i--)
        if (!(s = strchr(s, ',')) || !*++s)
            return 0;
    if (sscanf(s, "%dx%d+%d+%d", &w, &h, &x, &y) != 4)
        return 0;
    *r = (RECT){ x, y, x + w, y + h };
    return 1;
}

void *GetActiveWindow(void) { return (void *)2; }
int GetWindowRect(void *hWnd, RECT *rect) { *rect = window; return 1; }
int IsIconic(void *hWnd) { return iconic; }

intptr_t SHAppBarMessage(unsigned message, APPBARDATA *data)
{
    if (message == 10) /* ABM_SETSTATE; else ABM_GETSTATE */
        SAY("taskbar: %s\n", (taskbar = data->lParam) & 1 ? "auto-hide" : "always on top");
    return taskbar;
}

int ShowCursor(int show)
{
    cursor += show ? 1 : -1;
    SAY("cursor: %s (%d)\n", cursor >= 0 ? "shown" : "hidden", cursor);
    return cursor;
}

int MoveWindow(void *hWnd, int x, int y, int width, int height, int repaint)
{
    window = (RECT){ x, y, x + width, y + height };
    SAY("window: moved to %d,%d %dx%d\n", x, y, width, height);
    return 1;
}

int ShowWindow(void *hWnd, int command)
{
    SAY("window: %s\n", (iconic = command == 6) ? "minimized" : "restored"); /* SW_MINIMIZE */
    return 1;
}

int EnumDisplayMonitors(void *hdc, RECT *clip, int (*callback)(void *, void *, RECT *, intptr_t), intptr_t data)
{
    RECT r;
    for (intptr_t i = 0; monitor(i, &r) && callback((void *)(i + 1), NULL, &r, data); i++)
        ;
    return 1;
}

int GetMonitorInfo(void *hMonitor, MONITORINFOEX *info)
{
    intptr_t i = (intptr_t)hMonitor - 1;
    if (!monitor(i, &info->rcMonitor))
        return 0;
    info->dwFlags = i == 0; /* MONITORINFOF_PRIMARY */
    snprintf(info->szDevice, sizeof info->szDevice, "\\\\.\\DISPLAY%d", (int)i + 1);
    return 1;
}
