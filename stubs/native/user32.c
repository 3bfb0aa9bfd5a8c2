/* Stand-in for user32.dll, which this host lacks: the calls NativeCallsHelper declares, doing the
 * host's real work where the host has it (X11 and Mono's own window manager) and answering as
 * Windows does when nothing is there otherwise. */
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>

typedef struct { int left, top, right, bottom; } RECT;

static Display *display(void)
{
    static Display *dpy;
    if (!dpy)
        dpy = XOpenDisplay(NULL);
    return dpy;
}

/* Mono's embedding API, taken from the running runtime. */
typedef void *(*get_fn)(void);
typedef void *(*attach_fn)(void *);
typedef void *(*image_fn)(const char *);
typedef void *(*class_fn)(void *, const char *, const char *);
typedef void *(*method_fn)(void *, const char *, int);
typedef void *(*invoke_fn)(void *, void *, void **, void **);
typedef void *(*unbox_fn)(void *);

/* A WM_PAINT handled without BeginPaint leaves the window invalid, and Mono's window manager
 * posts WM_PAINT again; passing the message to the default window procedure marks it painted. */
int ValidateRect(void *hwnd, RECT *rect)
{
    void *domain, *image, *nw_class, *msg_class, *nw, *boxed, *args[4];
    intptr_t zero = 0;
    int wm_paint = 0x000F;
    (void)rect;
    get_fn domain_get = (get_fn)dlsym(RTLD_DEFAULT, "mono_domain_get");
    attach_fn thread_attach = (attach_fn)dlsym(RTLD_DEFAULT, "mono_thread_attach");
    image_fn image_loaded = (image_fn)dlsym(RTLD_DEFAULT, "mono_image_loaded");
    class_fn class_from_name = (class_fn)dlsym(RTLD_DEFAULT, "mono_class_from_name");
    method_fn method_by_name = (method_fn)dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    invoke_fn runtime_invoke = (invoke_fn)dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    unbox_fn object_unbox = (unbox_fn)dlsym(RTLD_DEFAULT, "mono_object_unbox");
    if (!domain_get || !image_loaded || !runtime_invoke || !(domain = domain_get()))
        return 0;
    thread_attach(domain);
    if (!(image = image_loaded("System.Windows.Forms")))
        return 0;
    nw_class = class_from_name(image, "System.Windows.Forms", "NativeWindow");
    msg_class = class_from_name(image, "System.Windows.Forms", "Message");
    args[0] = &hwnd;
    if (!(nw = runtime_invoke(method_by_name(nw_class, "FromHandle", 1), NULL, args, NULL)))
        return 0;
    args[0] = &hwnd; args[1] = &wm_paint; args[2] = &zero; args[3] = &zero;
    boxed = runtime_invoke(method_by_name(msg_class, "Create", 4), NULL, args, NULL);
    args[0] = object_unbox(boxed);
    runtime_invoke(method_by_name(nw_class, "DefWndProc", 1), nw, args, NULL);
    return 1;
}

/* Only top-level windows are searched, by title; no window has Windows class names here. */
void *FindWindowEx(void *parent, void *after, const char *cls, const char *title)
{
    Display *dpy = display();
    Window root, parent_ret, *children = NULL, found = 0;
    unsigned int n = 0, i;
    if (parent || after || cls || !title || !dpy)
        return NULL;
    if (!XQueryTree(dpy, DefaultRootWindow(dpy), &root, &parent_ret, &children, &n))
        return NULL;
    for (i = 0; i < n && !found; i++) {
        char *name = NULL;
        if (XFetchName(dpy, children[i], &name) && name) {
            if (strcmp(name, title) == 0)
                found = children[i];
            XFree(name);
        }
    }
    if (children)
        XFree(children);
    return (void *)(uintptr_t)found;
}

/* Registered messages live from 0xC000 up; an X atom gives each name the same number in every process. */
unsigned int RegisterWindowMessage(const char *name)
{
    Display *dpy = display();
    if (!dpy || !name)
        return 0;
    return 0xC000 + (unsigned int)XInternAtom(dpy, name, False);
}

int ShowScrollBar(void *hwnd, int bar, int show) { (void)hwnd; (void)bar; (void)show; return 0; }
int SetScrollPos(void *hwnd, int bar, int pos, int redraw) { (void)hwnd; (void)bar; (void)pos; (void)redraw; return 0; }
int PostMessage(void *hwnd, unsigned int msg, void *wp, void *lp) { (void)hwnd; (void)msg; (void)wp; (void)lp; return 0; }
void *GetAncestor(void *hwnd, unsigned int flags) { (void)hwnd; (void)flags; return NULL; }
unsigned int GetWindowLong(void *hwnd, int index) { (void)hwnd; (void)index; return 0; }
int GetWindowRect(void *hwnd, RECT *rect) { (void)hwnd; if (rect) memset(rect, 0, sizeof *rect); return 0; }
