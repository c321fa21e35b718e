/*
 * Stand-in for the caret-tracking library under Mono on X (Mono finds libCaretTracking.so for
 * CaretTracking.dll). StartTracking watches the X input focus about every 100 ms and posts to the
 * tracking window, when what it sees changes: CaretTrackingUpdateIPWindowHandle (wParam = the focus
 * window) and CaretTrackingUpdateIPRect (wParam = y << 16 | x, the focus window's top-left on
 * screen), or CaretTrackingUpdateIPHidden when the focus is on none, the root or the tracking
 * window itself. A message reaches a Mono form as a ClientMessage of type _SWF_PostMessageAtom.
 */
#include <X11/Xlib.h>
#include <pthread.h>
#include <stdint.h>
#include <unistd.h>

unsigned RegisterWindowMessage(const char *name); /* libuser32.so */

static pthread_t thread;
static volatile int tracking;
static Window target;

static void Post(Display *d, Atom postMessage, unsigned message, long wParam)
{
    XEvent event = { 0 };
    event.xclient.type = ClientMessage;
    event.xclient.window = target;
    event.xclient.message_type = postMessage;
    event.xclient.format = 32;
    event.xclient.data.l[0] = (long)target;
    event.xclient.data.l[1] = (long)message;
    event.xclient.data.l[2] = wParam;
    event.xclient.data.l[3] = 0;
    XSendEvent(d, target, False, NoEventMask, &event);
    XFlush(d);
}

/* True when window is the tracking window or a window that holds it. */
static int IsTrackingWindow(Display *d, Window window)
{
    Window current = target, root, parent, *children;
    unsigned count;
    while (current != None) {
        if (current == window)
            return 1;
        if (!XQueryTree(d, current, &root, &parent, &children, &count))
            break;
        if (children)
            XFree(children);
        current = parent;
    }
    return 0;
}

static void *Track(void *unused)
{
    Display *d = XOpenDisplay(NULL);
    if (!d)
        return NULL;
    Atom postMessage = XInternAtom(d, "_SWF_PostMessageAtom", False);
    unsigned msgRect = RegisterWindowMessage("CaretTrackingUpdateIPRect");
    unsigned msgHandle = RegisterWindowMessage("CaretTrackingUpdateIPWindowHandle");
    unsigned msgHidden = RegisterWindowMessage("CaretTrackingUpdateIPHidden");
    Window root = DefaultRootWindow(d), lastFocus = (Window)-1, focus, child;
    int revert, x, y, lastX = 0, lastY = 0;

    while (tracking) {
        XGetInputFocus(d, &focus, &revert);
        if (focus == None || focus == PointerRoot || focus == root || IsTrackingWindow(d, focus)) {
            if (lastFocus != None)
                Post(d, postMessage, msgHidden, 0);
            lastFocus = None;
        } else if (XTranslateCoordinates(d, focus, root, 0, 0, &x, &y, &child)
                   && (focus != lastFocus || x != lastX || y != lastY)) {
            Post(d, postMessage, msgHandle, (long)focus);
            Post(d, postMessage, msgRect, ((long)(y & 0xffff) << 16) | (x & 0xffff));
            lastFocus = focus;
            lastX = x;
            lastY = y;
        }
        usleep(100000);
    }
    XCloseDisplay(d);
    return NULL;
}

int EndTracking(const char *name)
{
    if (tracking) {
        tracking = 0;
        pthread_join(thread, NULL);
    }
    return 0;
}

int StartTracking(const char *name, int hwnd)
{
    EndTracking(name);
    target = (Window)(unsigned)hwnd;
    tracking = 1;
    if (pthread_create(&thread, NULL, Track, NULL) != 0) {
        tracking = 0;
        return 1;
    }
    return 0;
}
