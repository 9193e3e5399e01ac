/*
 * Stand-in for Windows' user32.dll (see ../../README.md).
 *
 * The kiosk's ScreenHelper (src/Assets/Scripts/UI/ScreenHelper.cs) calls user32 through
 * [DllImport("user32.dll")]. On Linux there is no window manager to speak to, so this small
 * library exports the same user32 functions with the same C signatures and acts on a plain
 * window table instead: each window has a handle, a title, the pid that owns it, a visible and
 * a topmost flag and a position and size; one window is the foreground (active) window, one
 * holds the keyboard focus. As user32 does for the calling thread, GetActiveWindow,
 * SetActiveWindow and SetFocus see only the calling process's windows; SetForegroundWindow
 * reaches any window. Next to it live the cursor position and the system volume, which
 * the volume keys (keybd_event with VK_VOLUME_UP/DOWN) turn up and down.
 *
 * Windows are registered by the host or a test through the standin_* exports at the end
 * (names outside user32's), which also read back what the kiosk's calls did.
 *
 * Built by user32.targets with gcc into user32.dll.so, the first name .NET probes for
 * DllImport("user32.dll") on Linux.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

/* Windows' types, sized as on Windows */
typedef void *HWND;
typedef int BOOL;
typedef int32_t LONG;
typedef uint32_t DWORD;
typedef unsigned int UINT;
typedef uint8_t BYTE;
typedef uint16_t WCHAR; /* UTF-16, as on Windows (wchar_t is 32 bits here) */
typedef uintptr_t ULONG_PTR;
typedef intptr_t LPARAM;
typedef struct { LONG x; LONG y; } POINT;
typedef BOOL (*WNDENUMPROC)(HWND hwnd, LPARAM lParam);

#define TRUE 1
#define FALSE 0

/* ShowWindow commands */
#define SW_HIDE 0
#define SW_SHOWNORMAL 1
#define SW_SHOWMINIMIZED 2
#define SW_SHOWMAXIMIZED 3
#define SW_SHOWNOACTIVATE 4
#define SW_SHOW 5
#define SW_MINIMIZE 6
#define SW_SHOWMINNOACTIVE 7
#define SW_SHOWNA 8
#define SW_RESTORE 9

/* SetWindowPos */
#define HWND_TOP ((HWND)0)
#define HWND_BOTTOM ((HWND)1)
#define HWND_TOPMOST ((HWND)-1)
#define HWND_NOTOPMOST ((HWND)-2)
#define SWP_NOSIZE 0x0001
#define SWP_NOMOVE 0x0002
#define SWP_NOZORDER 0x0004
#define SWP_NOACTIVATE 0x0010
#define SWP_SHOWWINDOW 0x0040
#define SWP_HIDEWINDOW 0x0080

/* keybd_event */
#define KEYEVENTF_KEYUP 0x0002
#define VK_VOLUME_DOWN 0xAE
#define VK_VOLUME_UP 0xAF
#define VOLUME_STEP 2 /* Windows moves the master volume by 2 of 100 per key press */

#define EXPORT __attribute__((visibility("default")))
#define MAX_WINDOWS 256
#define MAX_TITLE 256

typedef struct {
    HWND handle;
    WCHAR title[MAX_TITLE];
    DWORD pid;
    int visible;
    int topmost;
    int x, y, width, height;
} Window;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Window windows[MAX_WINDOWS];
static int window_count;
static uintptr_t next_handle = 0x10010;
static HWND foreground; /* the active window */
static HWND focus;      /* the window with the keyboard focus */
static POINT cursor;
static int volume = 50;

static Window *find(HWND hwnd) {
    for (int i = 0; i < window_count; i++) {
        if (windows[i].handle == hwnd) {
            return &windows[i];
        }
    }
    return NULL;
}

static int wcs_equal(const WCHAR *a, const WCHAR *b) {
    while (*a && *a == *b) {
        a++;
        b++;
    }
    return *a == *b;
}

/* UTF-8 to UTF-16, cut at max - 1 units */
static void utf8_to_utf16(const char *s, WCHAR *out, int max) {
    const unsigned char *p = (const unsigned char *)s;
    int n = 0;
    while (p && *p && n < max - 1) {
        uint32_t c;
        if (*p < 0x80) {
            c = *p++;
        } else if ((*p & 0xE0) == 0xC0 && p[1]) {
            c = ((p[0] & 0x1F) << 6) | (p[1] & 0x3F);
            p += 2;
        } else if ((*p & 0xF0) == 0xE0 && p[1] && p[2]) {
            c = ((p[0] & 0x0F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F);
            p += 3;
        } else if ((*p & 0xF8) == 0xF0 && p[1] && p[2] && p[3]) {
            c = ((p[0] & 0x07) << 18) | ((p[1] & 0x3F) << 12) | ((p[2] & 0x3F) << 6) | (p[3] & 0x3F);
            p += 4;
        } else {
            c = 0xFFFD;
            p++;
        }
        if (c >= 0x10000) {
            if (n >= max - 2) {
                break;
            }
            c -= 0x10000;
            out[n++] = (WCHAR)(0xD800 | (c >> 10));
            out[n++] = (WCHAR)(0xDC00 | (c & 0x3FF));
        } else {
            out[n++] = (WCHAR)c;
        }
    }
    out[n] = 0;
}

/* ---- user32 ---- */

/* Finds a window by title (NULL matches any); the table keeps no window classes. */
EXPORT HWND FindWindowW(const WCHAR *lpClassName, const WCHAR *lpWindowName) {
    (void)lpClassName;
    HWND found = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < window_count && !found; i++) {
        if (!lpWindowName || wcs_equal(windows[i].title, lpWindowName)) {
            found = windows[i].handle;
        }
    }
    pthread_mutex_unlock(&lock);
    return found;
}

EXPORT int GetWindowTextW(HWND hWnd, WCHAR *lpString, int nMaxCount) {
    int n = 0;
    if (!lpString || nMaxCount <= 0) {
        return 0;
    }
    pthread_mutex_lock(&lock);
    Window *w = find(hWnd);
    if (w) {
        while (w->title[n] && n < nMaxCount - 1) {
            lpString[n] = w->title[n];
            n++;
        }
    }
    lpString[n] = 0;
    pthread_mutex_unlock(&lock);
    return n;
}

EXPORT DWORD GetWindowThreadProcessId(HWND hWnd, DWORD *lpdwProcessId) {
    DWORD pid = 0;
    pthread_mutex_lock(&lock);
    Window *w = find(hWnd);
    if (w) {
        pid = w->pid;
    }
    pthread_mutex_unlock(&lock);
    if (lpdwProcessId) {
        *lpdwProcessId = pid;
    }
    return pid; /* the thread id: one thread per process here */
}

/* Calls back over the table (a snapshot of it, so the callback may call back in). */
EXPORT BOOL EnumWindows(WNDENUMPROC lpEnumFunc, LPARAM lParam) {
    HWND handles[MAX_WINDOWS];
    int count;
    if (!lpEnumFunc) {
        return FALSE;
    }
    pthread_mutex_lock(&lock);
    count = window_count;
    for (int i = 0; i < count; i++) {
        handles[i] = windows[i].handle;
    }
    pthread_mutex_unlock(&lock);
    for (int i = 0; i < count; i++) {
        if (!lpEnumFunc(handles[i], lParam)) {
            break;
        }
    }
    return TRUE;
}

static int is_own(HWND hwnd) {
    Window *w = find(hwnd);
    return w && w->pid == (DWORD)getpid();
}

/* The active window if it is one of the calling process's, else NULL. */
EXPORT HWND GetActiveWindow(void) {
    pthread_mutex_lock(&lock);
    HWND h = is_own(foreground) ? foreground : NULL;
    pthread_mutex_unlock(&lock);
    return h;
}

/* Activates a window of the calling process: it becomes the active window and gets the
 * focus. Returns the one that was active, NULL if it failed. */
EXPORT HWND SetActiveWindow(HWND hWnd) {
    HWND previous = NULL;
    pthread_mutex_lock(&lock);
    if (is_own(hWnd)) {
        previous = is_own(foreground) ? foreground : NULL;
        foreground = hWnd;
        focus = hWnd;
    }
    pthread_mutex_unlock(&lock);
    return previous;
}

/* Gives the keyboard focus to a window of the calling process (NULL: to none). Returns the
 * one that had it, NULL if it failed. */
EXPORT HWND SetFocus(HWND hWnd) {
    HWND previous = NULL;
    pthread_mutex_lock(&lock);
    if (!hWnd || is_own(hWnd)) {
        previous = is_own(focus) ? focus : NULL;
        focus = hWnd;
    }
    pthread_mutex_unlock(&lock);
    return previous;
}

/* Brings the window to the foreground: it becomes the active window and gets the focus. */
EXPORT BOOL SetForegroundWindow(HWND hWnd) {
    BOOL ok = FALSE;
    pthread_mutex_lock(&lock);
    if (find(hWnd)) {
        foreground = hWnd;
        focus = hWnd;
        ok = TRUE;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* Returns whether the window was visible before. */
EXPORT BOOL ShowWindow(HWND hWnd, int nCmdShow) {
    BOOL was_visible = FALSE;
    pthread_mutex_lock(&lock);
    Window *w = find(hWnd);
    if (w) {
        was_visible = w->visible;
        switch (nCmdShow) {
        case SW_HIDE:
            w->visible = 0;
            if (foreground == hWnd) {
                foreground = NULL;
            }
            if (focus == hWnd) {
                focus = NULL;
            }
            break;
        case SW_SHOWNORMAL:
        case SW_SHOWMINIMIZED:
        case SW_SHOWMAXIMIZED:
        case SW_SHOW:
        case SW_RESTORE:
            w->visible = 1; /* these activate the window */
            foreground = hWnd;
            focus = hWnd;
            break;
        default: /* SW_SHOWNOACTIVATE, SW_MINIMIZE, SW_SHOWMINNOACTIVE, SW_SHOWNA, ... */
            w->visible = 1;
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return was_visible;
}

EXPORT BOOL SetWindowPos(HWND hWnd, HWND hWndInsertAfter, int X, int Y, int cx, int cy, UINT uFlags) {
    BOOL ok = FALSE;
    pthread_mutex_lock(&lock);
    Window *w = find(hWnd);
    if (w) {
        ok = TRUE;
        if (!(uFlags & SWP_NOZORDER)) {
            if (hWndInsertAfter == HWND_TOPMOST) {
                w->topmost = 1;
            } else if (hWndInsertAfter == HWND_NOTOPMOST) {
                w->topmost = 0;
            }
        }
        if (!(uFlags & SWP_NOMOVE)) {
            w->x = X;
            w->y = Y;
        }
        if (!(uFlags & SWP_NOSIZE)) {
            w->width = cx;
            w->height = cy;
        }
        if (uFlags & SWP_SHOWWINDOW) {
            w->visible = 1;
        }
        if (uFlags & SWP_HIDEWINDOW) {
            w->visible = 0;
        }
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

EXPORT BOOL GetCursorPos(POINT *lpPoint) {
    if (!lpPoint) {
        return FALSE;
    }
    pthread_mutex_lock(&lock);
    *lpPoint = cursor;
    pthread_mutex_unlock(&lock);
    return TRUE;
}

EXPORT BOOL SetCursorPos(int X, int Y) {
    pthread_mutex_lock(&lock);
    cursor.x = X;
    cursor.y = Y;
    pthread_mutex_unlock(&lock);
    return TRUE;
}

/* The volume keys act when pressed (not when released), as Windows' mixer does. */
EXPORT void keybd_event(BYTE bVk, BYTE bScan, DWORD dwFlags, ULONG_PTR dwExtraInfo) {
    (void)bScan;
    (void)dwExtraInfo;
    if (dwFlags & KEYEVENTF_KEYUP) {
        return;
    }
    pthread_mutex_lock(&lock);
    switch (bVk) {
    case VK_VOLUME_UP:
        volume = volume + VOLUME_STEP > 100 ? 100 : volume + VOLUME_STEP;
        break;
    case VK_VOLUME_DOWN:
        volume = volume - VOLUME_STEP < 0 ? 0 : volume - VOLUME_STEP;
        break;
    }
    pthread_mutex_unlock(&lock);
}

/* ---- the host's and tests' part (no user32 names) ---- */

/* Registers a visible top-level window of process pid (0: the calling process), titled in
 * UTF-8, sized 1024x768 at 0,0. Returns its handle, NULL when the table is full. */
EXPORT HWND standin_add_window(const char *title, int pid) {
    HWND h = NULL;
    pthread_mutex_lock(&lock);
    if (window_count < MAX_WINDOWS) {
        Window *w = &windows[window_count++];
        memset(w, 0, sizeof *w);
        w->handle = h = (HWND)next_handle;
        next_handle += 0x10;
        utf8_to_utf16(title, w->title, MAX_TITLE);
        w->pid = pid ? (DWORD)pid : (DWORD)getpid();
        w->visible = 1;
        w->width = 1024;
        w->height = 768;
    }
    pthread_mutex_unlock(&lock);
    return h;
}

/* The window's process ended: it leaves the table. */
EXPORT void standin_remove_window(HWND hWnd) {
    pthread_mutex_lock(&lock);
    Window *w = find(hWnd);
    if (w) {
        *w = windows[--window_count];
        if (foreground == hWnd) {
            foreground = NULL;
        }
        if (focus == hWnd) {
            focus = NULL;
        }
    }
    pthread_mutex_unlock(&lock);
}

/* Empties the table and sets cursor 0,0 and volume 50. */
EXPORT void standin_reset(void) {
    pthread_mutex_lock(&lock);
    window_count = 0;
    foreground = NULL;
    focus = NULL;
    cursor.x = cursor.y = 0;
    volume = 50;
    pthread_mutex_unlock(&lock);
}

/* 1 or 0; -1 for no such window */
EXPORT int standin_is_visible(HWND hWnd) {
    pthread_mutex_lock(&lock);
    Window *w = find(hWnd);
    int r = w ? w->visible : -1;
    pthread_mutex_unlock(&lock);
    return r;
}

/* 1 or 0; -1 for no such window */
EXPORT int standin_is_topmost(HWND hWnd) {
    pthread_mutex_lock(&lock);
    Window *w = find(hWnd);
    int r = w ? w->topmost : -1;
    pthread_mutex_unlock(&lock);
    return r;
}

/* the foreground (active) window */
EXPORT HWND standin_get_foreground(void) {
    pthread_mutex_lock(&lock);
    HWND h = foreground;
    pthread_mutex_unlock(&lock);
    return h;
}

/* the window with the keyboard focus */
EXPORT HWND standin_get_focus(void) {
    pthread_mutex_lock(&lock);
    HWND h = focus;
    pthread_mutex_unlock(&lock);
    return h;
}

/* FALSE for no such window */
EXPORT BOOL standin_get_window_rect(HWND hWnd, int *x, int *y, int *width, int *height) {
    pthread_mutex_lock(&lock);
    Window *w = find(hWnd);
    if (w) {
        if (x) *x = w->x;
        if (y) *y = w->y;
        if (width) *width = w->width;
        if (height) *height = w->height;
    }
    pthread_mutex_unlock(&lock);
    return w != NULL;
}

/* master volume 0..100 */
EXPORT int standin_get_volume(void) {
    pthread_mutex_lock(&lock);
    int v = volume;
    pthread_mutex_unlock(&lock);
    return v;
}
