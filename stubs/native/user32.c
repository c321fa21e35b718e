/*
 * Stand-in for user32.dll under Mono on X (Mono finds libuser32.so for user32.dll).
 * Foreground window = X input focus; window longs kept per window; SetWindowPos raises the window;
 * registered messages get one id per name from 0xC000; GetKeyState reads the X keymap; a
 * WH_KEYBOARD_LL hook reads the X server's key events (RECORD extension) on a thread of its own
 * and calls the hook procedures with a KBDLLHOOKSTRUCT.
 */
#include <X11/Xlib.h>
#include <X11/XKBlib.h>
#include <X11/keysym.h>
#include <X11/extensions/record.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define WH_KEYBOARD_LL 13
#define WM_KEYDOWN 0x100
#define WM_KEYUP 0x101
#define WM_SYSKEYDOWN 0x104
#define WM_SYSKEYUP 0x105
#define LLKHF_ALTDOWN 0x20
#define LLKHF_UP 0x80
#define VK_SHIFT 0x10
#define VK_CONTROL 0x11
#define VK_MENU 0x12
#define SWP_NOZORDER 0x4
#define MAX_ENTRIES 64

typedef int (*HOOKPROC)(int code, intptr_t wParam, intptr_t lParam);

typedef struct {
    uint32_t vkCode, scanCode, flags, time;
    uintptr_t dwExtraInfo;
} KBDLLHOOKSTRUCT;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;

static Display *open_display(void)
{
    if (!display)
        display = XOpenDisplay(NULL);
    return display;
}

/* ---- foreground window, window longs, z-order ---- */

intptr_t GetForegroundWindow(void)
{
    Window focus = None;
    int revert;
    pthread_mutex_lock(&lock);
    XGetInputFocus(open_display(), &focus, &revert);
    pthread_mutex_unlock(&lock);
    return (intptr_t)focus;
}

int SetForegroundWindow(intptr_t hwnd)
{
    XWindowAttributes attributes;
    int done = 0;
    pthread_mutex_lock(&lock);
    Display *d = open_display();
    if (hwnd == PointerRoot || (hwnd != None && XGetWindowAttributes(d, (Window)hwnd, &attributes) && attributes.map_state == IsViewable)) {
        XSetInputFocus(d, (Window)hwnd, RevertToPointerRoot, CurrentTime);
        XFlush(d);
        done = 1;
    }
    pthread_mutex_unlock(&lock);
    return done;
}

static struct { intptr_t hwnd; int index; int32_t value; } longs[MAX_ENTRIES];
static int longCount;

int32_t GetWindowLong(intptr_t hwnd, int index)
{
    int32_t value = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < longCount; i++)
        if (longs[i].hwnd == hwnd && longs[i].index == index)
            value = longs[i].value;
    pthread_mutex_unlock(&lock);
    return value;
}

int32_t SetWindowLong(intptr_t hwnd, int index, int32_t value)
{
    int32_t previous = 0;
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < longCount; i++)
        if (longs[i].hwnd == hwnd && longs[i].index == index)
            break;
    if (i < MAX_ENTRIES) {
        if (i == longCount) {
            longCount++;
            longs[i].hwnd = hwnd;
            longs[i].index = index;
            longs[i].value = 0;
        }
        previous = longs[i].value;
        longs[i].value = value;
    }
    pthread_mutex_unlock(&lock);
    return previous;
}

/* Raises the top-level window that holds hwnd (HWND_TOP or HWND_TOPMOST); no move, no size. */
int SetWindowPos(intptr_t hwnd, intptr_t insertAfter, int x, int y, int cx, int cy, unsigned flags)
{
    Window window = (Window)hwnd, root, parent, *children;
    unsigned count;
    if ((flags & SWP_NOZORDER) || (insertAfter != 0 && insertAfter != -1))
        return 1;
    pthread_mutex_lock(&lock);
    Display *d = open_display();
    while (XQueryTree(d, window, &root, &parent, &children, &count)) {
        if (children)
            XFree(children);
        if (parent == root)
            break;
        window = parent;
    }
    XRaiseWindow(d, window);
    XFlush(d);
    pthread_mutex_unlock(&lock);
    return 1;
}

/* ---- registered messages ---- */

static char *messageNames[MAX_ENTRIES];
static int messageCount;

unsigned RegisterWindowMessage(const char *name)
{
    unsigned id = 0;
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < messageCount; i++)
        if (strcmp(messageNames[i], name) == 0)
            break;
    if (i == messageCount && i < MAX_ENTRIES)
        messageNames[messageCount++] = strdup(name);
    if (i < messageCount)
        id = 0xC000 + i;
    pthread_mutex_unlock(&lock);
    return id;
}

/* ---- keys ---- */

static const struct { KeySym keysym; int vk; } keys[] = {
    { XK_Shift_L, 0xA0 }, { XK_Shift_R, 0xA1 }, { XK_Control_L, 0xA2 }, { XK_Control_R, 0xA3 },
    { XK_Alt_L, 0xA4 }, { XK_Alt_R, 0xA5 }, { XK_Return, 0x0D }, { XK_KP_Enter, 0x0D },
    { XK_space, 0x20 }, { XK_Tab, 0x09 }, { XK_Escape, 0x1B }, { XK_BackSpace, 0x08 },
    { XK_Left, 0x25 }, { XK_Up, 0x26 }, { XK_Right, 0x27 }, { XK_Down, 0x28 },
};

static int VirtualKeyOf(KeySym keysym)
{
    if (keysym >= XK_a && keysym <= XK_z)
        return 'A' + (int)(keysym - XK_a);
    if (keysym >= XK_A && keysym <= XK_Z)
        return 'A' + (int)(keysym - XK_A);
    if (keysym >= XK_0 && keysym <= XK_9)
        return '0' + (int)(keysym - XK_0);
    if (keysym >= XK_F1 && keysym <= XK_F24)
        return 0x70 + (int)(keysym - XK_F1);
    for (size_t i = 0; i < sizeof keys / sizeof keys[0]; i++)
        if (keys[i].keysym == keysym)
            return keys[i].vk;
    return 0;
}

/* The keys down as the hook thread has seen them, used while it calls the hook procedures. */
static char recordedKeys[32];
static __thread int inHook;

static int KeyIsDown(const char *keymap, KeyCode keycode)
{
    return keycode != 0 && (keymap[keycode / 8] & (1 << (keycode % 8)));
}

static int VirtualKeyIsDown(Display *d, const char *keymap, int vk)
{
    int down = 0;
    for (int keycode = 8; keycode < 256; keycode++) {
        if (!KeyIsDown(keymap, (KeyCode)keycode))
            continue;
        int key = VirtualKeyOf(XkbKeycodeToKeysym(d, (KeyCode)keycode, 0, 0));
        if (key == vk || (vk == VK_SHIFT && (key == 0xA0 || key == 0xA1))
            || (vk == VK_CONTROL && (key == 0xA2 || key == 0xA3)) || (vk == VK_MENU && (key == 0xA4 || key == 0xA5)))
            down = 1;
    }
    return down;
}

short GetKeyState(int vk)
{
    char keymap[32];
    int down;
    pthread_mutex_lock(&lock);
    Display *d = open_display();
    if (inHook)
        memcpy(keymap, recordedKeys, sizeof keymap);
    else
        XQueryKeymap(d, keymap);
    down = VirtualKeyIsDown(d, keymap, vk);
    pthread_mutex_unlock(&lock);
    return down ? (short)0x8000 : 0;
}

/* ---- low-level keyboard hook ---- */

static HOOKPROC hooks[MAX_ENTRIES];
static Display *recordControl, *recordData;
static XRecordContext recordContext;
static pthread_t recordThread;
static volatile int recording, recordingStarted;

static void KeyEventRecorded(XPointer closure, XRecordInterceptData *data)
{
    HOOKPROC current[MAX_ENTRIES];
    KBDLLHOOKSTRUCT key;
    int count = 0, message;

    if (data->category == XRecordStartOfData)
        recordingStarted = 1;
    if (data->category == XRecordFromServer) {
        unsigned char *event = data->data;
        int type = event[0] & 0x7f;
        KeyCode keycode = event[1];

        pthread_mutex_lock(&lock);
        if (type == KeyPress)
            recordedKeys[keycode / 8] |= (char)(1 << (keycode % 8));
        else
            recordedKeys[keycode / 8] &= (char)~(1 << (keycode % 8));
        int altDown = VirtualKeyIsDown(display, recordedKeys, VK_MENU);
        key.vkCode = (uint32_t)VirtualKeyOf(XkbKeycodeToKeysym(display, keycode, 0, 0));
        key.scanCode = keycode - 8u;
        key.flags = (type == KeyPress ? 0 : LLKHF_UP) | (altDown ? LLKHF_ALTDOWN : 0);
        key.time = *(uint32_t *)(event + 4);
        key.dwExtraInfo = 0;
        message = type == KeyPress ? (altDown ? WM_SYSKEYDOWN : WM_KEYDOWN) : (altDown ? WM_SYSKEYUP : WM_KEYUP);
        for (int i = 0; i < MAX_ENTRIES; i++)
            if (hooks[i])
                current[count++] = hooks[i];
        pthread_mutex_unlock(&lock);

        inHook = 1;
        for (int i = 0; i < count; i++)
            current[i](0, message, (intptr_t)&key);
        inHook = 0;
    }
    XRecordFreeData(data);
}

/* Hands the recorded key events to KeyEventRecorded until recording stops. */
static void *RecordKeys(void *unused)
{
    struct pollfd data = { ConnectionNumber(recordData), POLLIN, 0 };
    while (recording) {
        poll(&data, 1, 100);
        XRecordProcessReplies(recordData);
    }
    return NULL;
}

static int StartRecording(void)
{
    XRecordClientSpec clients = XRecordAllClients;
    XRecordRange *range;

    recordControl = XOpenDisplay(NULL);
    recordData = XOpenDisplay(NULL);
    if (!recordControl || !recordData || !(range = XRecordAllocRange()))
        return 0;
    range->device_events.first = KeyPress;
    range->device_events.last = KeyRelease;
    recordContext = XRecordCreateContext(recordControl, 0, &clients, 1, &range, 1);
    XFree(range);
    XSync(recordControl, False);
    memset(recordedKeys, 0, sizeof recordedKeys);
    recordingStarted = 0;
    if (!recordContext || !XRecordEnableContextAsync(recordData, recordContext, KeyEventRecorded, NULL))
        return 0;
    /* Keys typed once SetWindowsHookEx has returned are seen: wait for the server's start of data. */
    XFlush(recordData);
    for (int waited = 0; !recordingStarted && waited < 2000; waited += 10) {
        struct pollfd reply = { ConnectionNumber(recordData), POLLIN, 0 };
        poll(&reply, 1, 10);
        XRecordProcessReplies(recordData);
    }
    recording = 1;
    return pthread_create(&recordThread, NULL, RecordKeys, NULL) == 0;
}

static void StopRecording(void)
{
    recording = 0;
    pthread_join(recordThread, NULL);
    XRecordDisableContext(recordControl, recordContext);
    XRecordFreeContext(recordControl, recordContext);
    XSync(recordControl, False);
    XCloseDisplay(recordData);
    XCloseDisplay(recordControl);
}

intptr_t SetWindowsHookEx(int idHook, HOOKPROC proc, intptr_t module, int threadId)
{
    int slot = -1, installed = 0;
    if (idHook != WH_KEYBOARD_LL || !proc)
        return 0;
    pthread_mutex_lock(&lock);
    if (!open_display()) {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    for (int i = MAX_ENTRIES - 1; i >= 0; i--) {
        if (hooks[i])
            installed++;
        else
            slot = i;
    }
    pthread_mutex_unlock(&lock);
    if (slot < 0 || (installed == 0 && !StartRecording()))
        return 0;
    pthread_mutex_lock(&lock);
    hooks[slot] = proc;
    pthread_mutex_unlock(&lock);
    return slot + 1;
}

int CallNextHookEx(intptr_t hook, int code, intptr_t wParam, intptr_t lParam)
{
    return 0;
}

int UnhookWindowsHookEx(intptr_t hook)
{
    int remaining = 0;
    if (hook < 1 || hook > MAX_ENTRIES || !hooks[hook - 1])
        return 0;
    pthread_mutex_lock(&lock);
    hooks[hook - 1] = NULL;
    for (int i = 0; i < MAX_ENTRIES; i++)
        if (hooks[i])
            remaining++;
    pthread_mutex_unlock(&lock);
    if (remaining == 0)
        StopRecording();
    return 1;
}
