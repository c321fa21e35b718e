/*
 * Stand-in for the mouse-hook library STSInproc.dll under Mono on X (Mono finds libSTSInproc.so):
 * it keeps the hooked window and the capture, and gives the X input focus back to the window that
 * held it when the capture began.
 */
#include <X11/Xlib.h>
#include <stdint.h>

static Display *display;
static intptr_t hookedWindow;
static int captured;
static Window focusBeforeCapture = None;

int InstallMouseHook(intptr_t hwnd)
{
    hookedWindow = hwnd;
    return 1;
}

int RemoveMouseHook(void)
{
    hookedWindow = 0;
    captured = 0;
    return 1;
}

int SetMouseHookCapture(void)
{
    int revert;
    if (!display)
        display = XOpenDisplay(NULL);
    if (!display || !hookedWindow)
        return 0;
    XGetInputFocus(display, &focusBeforeCapture, &revert);
    captured = 1;
    return 1;
}

int ReleaseMouseHookCapture(void)
{
    captured = 0;
    return 1;
}

int RestoreForegroundWindowBeforeClick(void)
{
    if (!display || focusBeforeCapture == None)
        return 0;
    XSetInputFocus(display, focusBeforeCapture, RevertToPointerRoot, CurrentTime);
    XFlush(display);
    return 1;
}
