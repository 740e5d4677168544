/* Stand-in for "user32.dll" FindWindow and SendMessage, over X11 (DISPLAY from the
   environment). A Mono form's handle is its X client window, the only child of the top-level
   window that carries the form's title; a ClientMessage "_SWF_PostMessageAtom" sent to it
   reaches the form's WndProc on its UI thread. Like PostMessage, it returns before the form
   has handled the message. */
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>

static int ignore_error(Display *display, XErrorEvent *error)
{
    (void)display;
    (void)error;
    return 0;
}

static Window find_titled(Display *display, Window window, const char *title)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    char *name = NULL;

    if (XFetchName(display, window, &name) && name) {
        int same = strcmp(name, title) == 0;
        XFree(name);
        if (same)
            return window;
    }
    if (!XQueryTree(display, window, &root, &parent, &children, &count))
        return 0;
    for (i = 0; i < count && !found; i++)
        found = find_titled(display, children[i], title);
    if (children)
        XFree(children);
    return found;
}

intptr_t FindWindow(const uint16_t *className, const uint16_t *windowName)
{
    Window root, parent, *children = NULL, found;
    unsigned int count;
    char title[256];
    int i;
    Display *display;
    XErrorHandler previous;

    (void)className;
    if (!windowName)
        return 0;
    for (i = 0; i < 255 && windowName[i]; i++)
        title[i] = windowName[i] < 128 ? (char)windowName[i] : '?';
    title[i] = '\0';

    display = XOpenDisplay(NULL);
    if (!display)
        return 0;
    previous = XSetErrorHandler(ignore_error);
    found = find_titled(display, DefaultRootWindow(display), title);
    if (found && XQueryTree(display, found, &root, &parent, &children, &count) && count > 0)
        found = children[0];
    if (children)
        XFree(children);
    XSync(display, False);
    XSetErrorHandler(previous);
    XCloseDisplay(display);
    return (intptr_t)found;
}

int SendMessage(int hWnd, int msg, int wParam, int lParam)
{
    Display *display;
    XEvent event;
    XErrorHandler previous;

    if (hWnd == 0)
        return 0;
    display = XOpenDisplay(NULL);
    if (!display)
        return 0;
    previous = XSetErrorHandler(ignore_error);
    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = (Window)hWnd;
    event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = hWnd;
    event.xclient.data.l[1] = msg;
    event.xclient.data.l[2] = wParam;
    event.xclient.data.l[3] = lParam;
    XSendEvent(display, (Window)hWnd, False, NoEventMask, &event);
    XSync(display, False);
    XSetErrorHandler(previous);
    XCloseDisplay(display);
    return 0;
}
