/* Stand-in for Windows' user32.dll under Mono on Linux (mapped in src/App.config).
   It exports only what U declares: SendMessageA, WindowFromPoint, GetWindowRect,
   SetClipboardViewer and ChangeClipboardChain. Under Mono's X11 driver an HWND is the control's X window; SendMessage is
   passed to Mono's own System.Windows.Forms.XplatUI.SendMessage so it reaches the control's WndProc. */
#include <dlfcn.h>

typedef void *P;
typedef unsigned long Window;
typedef struct { int x, y; } POINT;
typedef struct { int l, t, r, b; } RECT;

/* libX11 (no headers needed) */
P XOpenDisplay(const char *name);
Window XDefaultRootWindow(P dpy);
int XQueryPointer(P dpy, Window w, Window *root, Window *child, int *rx, int *ry, int *x, int *y, unsigned *mask);
int XTranslateCoordinates(P dpy, Window src, Window dst, int x, int y, int *dx, int *dy, Window *child);
int XGetGeometry(P dpy, Window w, Window *root, int *x, int *y, unsigned *wd, unsigned *ht, unsigned *bw, unsigned *depth);

static P dpy;
static Window root;

static int xopen(void)
{
	if (!dpy && (dpy = XOpenDisplay(0)))
		root = XDefaultRootWindow(dpy);
	return dpy != 0;
}

/* the deepest window at screen point (x, y); *lx, *ly get the point in its coordinates */
static Window deepest(int x, int y, int *lx, int *ly)
{
	Window w = root, c = root;
	while (c) {
		w = c;
		XTranslateCoordinates(dpy, root, w, x, y, lx, ly, &c);
	}
	return w;
}

/* Mono gives a wheel message's position relative to the window under the pointer, not to the
   screen; a point that equals the pointer's place in that window means that window. */
P WindowFromPoint(POINT p)
{
	Window r, c, w;
	int x, y, lx, ly;
	unsigned m;
	if (!xopen())
		return 0;
	XQueryPointer(dpy, root, &r, &c, &x, &y, &lx, &ly, &m);
	w = deepest(x, y, &lx, &ly);
	if (lx == p.x && ly == p.y)
		return (P)w;
	return (P)deepest(p.x, p.y, &lx, &ly);
}

/* screen rectangle of the window (inside its border) */
int GetWindowRect(P h, RECT *rc)
{
	Window r, c;
	int x, y;
	unsigned w, ht, bw, d;
	if (!xopen() || !XGetGeometry(dpy, (Window)h, &r, &x, &y, &w, &ht, &bw, &d))
		return 0;
	XTranslateCoordinates(dpy, (Window)h, root, 0, 0, &x, &y, &c);
	rc->l = x; rc->t = y; rc->r = x + w; rc->b = y + ht;
	return 1;
}

P SendMessageA(P h, int msg, P wp, P lp)
{
	static P (*loaded)(const char *), (*cls)(P, const char *, const char *), (*meth)(P, const char *, int);
	static P (*invoke)(P, P, void **, P *), (*unbox)(P), method;
	void *args[] = { &h, &msg, &wp, &lp };
	P res;
	if (!method) {	/* the mono_* embedding calls are exported by the mono executable */
		loaded = dlsym(RTLD_DEFAULT, "mono_image_loaded");
		cls = dlsym(RTLD_DEFAULT, "mono_class_from_name");
		meth = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
		invoke = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
		unbox = dlsym(RTLD_DEFAULT, "mono_object_unbox");
		if (!loaded || !cls || !meth || !invoke || !unbox || !(res = loaded("System.Windows.Forms")) ||
			!(res = cls(res, "System.Windows.Forms", "XplatUI")) || !(method = meth(res, "SendMessage", 4)))
			return 0;
	}
	res = invoke(method, 0, args, 0);
	return res ? *(P *)unbox(res) : 0;
}

/* Mono never sends WM_DRAWCLIPBOARD: there is no next viewer */
P SetClipboardViewer(P h)
{
	return 0;
}

/* and so no chain to leave */
int ChangeClipboardChain(P h, P next)
{
	return 1;
}
