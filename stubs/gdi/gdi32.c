/* Stand-in for Windows' gdi32.dll under Mono on Linux (mapped in src/App.config).
   It exports only what U declares: SelectObject, GetStockObject, MoveToEx, LineTo, Rectangle,
   SetDCPenColor, SetDCBrushColor, TextOutW, SetGraphicsMode, SetWorldTransform,
   ModifyWorldTransform, SetROP2, SetTextAlign, SetBkMode, CreateFontW, CreateSolidBrush,
   DeleteObject and GetTextExtentPoint32W. The drawing is done by libgdiplus: under Mono the HDC
   that Graphics.GetHdc() returns is the GpGraphics itself, and Font.ToHfont() is the GpFont.
   Colours are COLORREF 0x00BBGGRR. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>

typedef void *P;
typedef uint16_t WCHAR;
typedef struct { float x, y, w, h; } RectF;
typedef struct { float m11, m12, m21, m22, dx, dy; } XFORM;

/* libgdiplus flat API and two cairo calls (no headers needed) */
int GdipGetDC(P g, P *hdc);
int GdipReleaseDC(P g, P hdc);
int GdipGetRenderingOrigin(P g, int *x, int *y);
int GdipSetRenderingOrigin(P g, int x, int y);
int GdipCreateMatrix(P *m);
int GdipSetMatrixElements(P m, float, float, float, float, float, float);
int GdipSetWorldTransform(P g, P m);
int GdipGetWorldTransform(P g, P m);
int GdipGetMatrixElements(P m, float *e);
int GdipResetWorldTransform(P g);
int GdipMultiplyWorldTransform(P g, P m, int order);
int GdipTranslateWorldTransform(P g, float dx, float dy, int order);
int GdipRotateWorldTransform(P g, float angle, int order);
int GdipSaveGraphics(P g, unsigned *state);
int GdipRestoreGraphics(P g, unsigned state);
int GdipCreatePen1(unsigned argb, float width, int unit, P *pen);
int GdipSetPenColor(P pen, unsigned argb);
int GdipSetPenWidth(P pen, float width);
int GdipCreateSolidFill(unsigned argb, P *brush);
int GdipSetSolidFillColor(P brush, unsigned argb);
int GdipDrawLineI(P g, P pen, int x1, int y1, int x2, int y2);
int GdipDrawRectangleI(P g, P pen, int x, int y, int w, int h);
int GdipFillRectangleI(P g, P brush, int x, int y, int w, int h);
int GdipFillRectangle(P g, P brush, float x, float y, float w, float h);
int GdipCreateFontFamilyFromName(const WCHAR *name, P coll, P *family);
int GdipGetGenericFontFamilySansSerif(P *family);
int GdipCreateFont(P family, float em, int style, int unit, P *font);
int GdipDeleteFont(P font);
int GdipStringFormatGetGenericTypographic(P *fmt);
int GdipCloneStringFormat(P fmt, P *clone);
int GdipSetStringFormatFlags(P fmt, int flags);
int GdipSetStringFormatAlign(P fmt, int align);
int GdipDrawString(P g, const WCHAR *s, int n, P font, const RectF *r, P fmt, P brush);
int GdipMeasureString(P g, const WCHAR *s, int n, P font, const RectF *r, P fmt, RectF *box, int *fit, int *lines);
int cairo_get_operator(P cr);
void cairo_set_operator(P cr, int op);

#define STOCK(n) ((P)(uintptr_t)(0x1000 + (n)))
#define ARGB(c) (0xff000000u | ((c) & 0xff) << 16 | ((c) & 0xff00) | ((c) >> 16 & 0xff))

/* CreateSolidBrush (kind 1) and CreateFont (kind 2) objects; any other handle is a GpFont */
typedef struct Obj { struct Obj *next; int kind, h, esc, style; unsigned clr; WCHAR face[32]; P font; } Obj;
static Obj *objs, sysFont = { .kind = 2, .h = 16 };	/* SYSTEM_FONT */

/* state of one HDC; tag marks the Graphics so that a new one at a recycled address is seen */
typedef struct DC { struct DC *next; P g, pen, brush, font; int tag, penClr, brushClr, x, y, align, rop, bk, mode; } DC;
static DC *dcs;
static int tags, released;
static P pen, brush, mtx, fmts[3];

static DC *begin(P g)
{
	DC *d;
	int x, y;
	released = GdipReleaseDC(g, g) == 0;	/* GetHdc left the Graphics busy: no drawing until released */
	if (!pen) {
		GdipCreatePen1(0xff000000u, 1, 0, &pen);
		GdipCreateSolidFill(0xffffffffu, &brush);
		GdipCreateMatrix(&mtx);
		P typo;
		GdipStringFormatGetGenericTypographic(&typo);
		for (x = 0; x < 3; x++) {
			GdipCloneStringFormat(typo, &fmts[x]);
			GdipSetStringFormatFlags(fmts[x], 0x7804);	/* NoWrap|NoClip|LineLimit|MeasureTrailingSpaces|FitBlackBox */
			GdipSetStringFormatAlign(fmts[x], x);
		}
	}
	for (d = dcs; d && d->g != g; d = d->next);
	if (!d) {
		d = calloc(1, sizeof *d);
		d->g = g; d->next = dcs; dcs = d;
	}
	GdipGetRenderingOrigin(g, &x, &y);
	if (x != d->tag || y != 0x5a5a) {	/* a fresh Graphics: GDI defaults */
		d->tag = ++tags;
		GdipSetRenderingOrigin(g, d->tag, 0x5a5a);
		d->pen = STOCK(7); d->brush = STOCK(0); d->font = 0;
		d->penClr = 0; d->brushClr = 0xffffff; d->x = d->y = d->align = 0;
		d->rop = 13; d->bk = 2; d->mode = 1;
	}
	return d;
}

static void end(DC *d)
{
	P h;
	if (released)
		GdipGetDC(d->g, &h);
}

static Obj *own(P h)
{
	Obj *o;
	for (o = objs; o && o != h; o = o->next);
	return o;
}

/* R2_NOTXORPEN: a white pen drawn with cairo's DIFFERENCE inverts what is under it */
static int xorOn(DC *d)
{
	P cr = ((P *)d->g)[1];	/* libgdiplus 6.1 private struct Graphics: backend, then cairo_t *ct */
	int op = cairo_get_operator(cr);
	cairo_set_operator(cr, 23);	/* CAIRO_OPERATOR_DIFFERENCE */
	return op;
}

/* the selected pen: BLACK_PEN or DC_PEN, one device pixel wide at any scale like GDI's stock pens */
static void penOn(DC *d)
{
	float e[6], s;
	GdipGetWorldTransform(d->g, mtx);
	GdipGetMatrixElements(mtx, e);
	s = sqrtf(fabsf(e[0] * e[3] - e[1] * e[2]));
	GdipSetPenWidth(pen, s > 0 ? 1 / s : 1);
	GdipSetPenColor(pen, d->rop == 10 ? 0xffffffffu : d->pen == STOCK(19) ? ARGB(d->penClr) : 0xff000000u);
}

/* the selected brush: WHITE_BRUSH, NULL_BRUSH, DC_BRUSH or a CreateSolidBrush one */
static int brushOn(DC *d)
{
	Obj *o = own(d->brush);
	if (d->brush == STOCK(5) || d->rop == 10)	/* a white brush under NOTXOR changes nothing */
		return 0;
	GdipSetSolidFillColor(brush, o ? ARGB(o->clr) : d->brush == STOCK(18) ? ARGB(d->brushClr) : 0xffffffffu);
	return 1;
}

static P fontOf(DC *d)
{
	Obj *o = d->font ? own(d->font) : &sysFont;
	P fam = 0;
	if (!o)
		return d->font;
	if (!o->font) {
		if (GdipCreateFontFamilyFromName(o->face, 0, &fam))
			GdipGetGenericFontFamilySansSerif(&fam);
		/* a positive height is the cell height, a negative one the character height */
		GdipCreateFont(fam, o->h < 0 ? -o->h : o->h ? o->h * 0.85f : 13, o->style, 2, &o->font);
	}
	return o->font;
}

P GetStockObject(int i)
{
	return STOCK(i);
}

P SelectObject(P hdc, P h)
{
	DC *d = begin(hdc);
	uintptr_t n = (uintptr_t)h - 0x1000;
	Obj *o = own(h);
	P *slot = n < 32 ? (n == 7 || n == 19 ? &d->pen : &d->brush) :
		o && o->kind == 1 ? &d->brush : &d->font;
	P old = *slot;
	*slot = h;
	end(d);
	return old;
}

P CreateSolidBrush(int clr)
{
	Obj *o = calloc(1, sizeof *o);
	o->kind = 1; o->clr = clr;
	o->next = objs; objs = o;
	return o;
}

P CreateFontW(int h, int w, int esc, int orient, int weight, unsigned italic, unsigned underline,
	unsigned strikeOut, unsigned charSet, unsigned outPrec, unsigned clipPrec, unsigned quality,
	unsigned pitch, const WCHAR *face)
{
	Obj *o = calloc(1, sizeof *o);
	int i;
	o->kind = 2; o->h = h; o->esc = esc;
	o->style = (weight >= 600) | (italic ? 2 : 0);
	for (i = 0; face && face[i] && i < 31; i++)
		o->face[i] = face[i];
	o->next = objs; objs = o;
	return o;
}

int DeleteObject(P h)
{
	Obj **p, *o;
	for (p = &objs; *p && *p != h; p = &(*p)->next);
	if (!(o = *p))	/* a stock object, or a Font's own GpFont */
		return 1;
	*p = o->next;
	if (o->font)
		GdipDeleteFont(o->font);
	free(o);
	return 1;
}

#define SETTER(name, field) int name(P hdc, int v) \
	{ DC *d = begin(hdc); int old = d->field; d->field = v; end(d); return old; }
SETTER(SetDCPenColor, penClr)
SETTER(SetDCBrushColor, brushClr)
SETTER(SetGraphicsMode, mode)
SETTER(SetROP2, rop)
SETTER(SetTextAlign, align)
SETTER(SetBkMode, bk)

int SetWorldTransform(P hdc, const XFORM *x)
{
	DC *d = begin(hdc);
	GdipSetMatrixElements(mtx, x->m11, x->m12, x->m21, x->m22, x->dx, x->dy);
	GdipSetWorldTransform(d->g, mtx);
	end(d);
	return 1;
}

int ModifyWorldTransform(P hdc, const XFORM *x, int mode)
{
	DC *d = begin(hdc);
	if (mode == 1)	/* MWT_IDENTITY */
		GdipResetWorldTransform(d->g);
	else {	/* MWT_LEFTMULTIPLY (2) = prepend, MWT_RIGHTMULTIPLY (3) = append */
		GdipSetMatrixElements(mtx, x->m11, x->m12, x->m21, x->m22, x->dx, x->dy);
		GdipMultiplyWorldTransform(d->g, mtx, mode == 3);
	}
	end(d);
	return 1;
}

int MoveToEx(P hdc, int x, int y, int *old)
{
	DC *d = begin(hdc);
	if (old) {
		old[0] = d->x; old[1] = d->y;
	}
	d->x = x; d->y = y;
	end(d);
	return 1;
}

int LineTo(P hdc, int x, int y)
{
	DC *d = begin(hdc);
	int op = d->rop == 10 ? xorOn(d) : -1;
	penOn(d);
	GdipDrawLineI(d->g, pen, d->x, d->y, x, y);
	if (op >= 0)
		cairo_set_operator(((P *)d->g)[1], op);
	d->x = x; d->y = y;
	end(d);
	return 1;
}

int Rectangle(P hdc, int l, int t, int r, int b)
{
	DC *d = begin(hdc);
	int e = d->mode != 2, op = d->rop == 10 ? xorOn(d) : -1;	/* GM_COMPATIBLE leaves out the right and bottom edge */
	if (l > r) { int i = l; l = r; r = i; }
	if (t > b) { int i = t; t = b; b = i; }
	if (brushOn(d))
		GdipFillRectangleI(d->g, brush, l, t, r - l + 1 - e, b - t + 1 - e);
	penOn(d);
	GdipDrawRectangleI(d->g, pen, l, t, r - l - e, b - t - e);
	if (op >= 0)
		cairo_set_operator(((P *)d->g)[1], op);
	end(d);
	return 1;
}

/* Text alignment TA_LEFT 0, TA_RIGHT 2, TA_CENTER 6 around x, from the top at y; the font's
   escapement turns it; bk mode OPAQUE (2) fills the background white first. Text is black. */
int TextOutW(P hdc, int x, int y, const WCHAR *s, int n)
{
	DC *d = begin(hdc);
	P font = fontOf(d), fmt = fmts[(d->align & 6) == 6 ? 1 : (d->align & 6) == 2 ? 2 : 0];
	Obj *o = own(d->font);
	RectF r = { 0, 0, 0, 0 }, box = r;
	unsigned st;
	int i;
	GdipSaveGraphics(d->g, &st);
	GdipTranslateWorldTransform(d->g, x, y, 0);
	if (o && o->esc)
		GdipRotateWorldTransform(d->g, -o->esc / 10.f, 0);
	if (d->bk == 2) {
		GdipMeasureString(d->g, s, n, font, &r, fmt, &box, &i, &i);
		GdipSetSolidFillColor(brush, 0xffffffffu);
		GdipFillRectangle(d->g, brush, fmt == fmts[1] ? -box.w / 2 : fmt == fmts[2] ? -box.w : 0, 0, box.w, box.h);
	}
	GdipSetSolidFillColor(brush, 0xff000000u);
	GdipDrawString(d->g, s, n, font, &r, fmt, brush);
	GdipRestoreGraphics(d->g, st);
	end(d);
	return 1;
}

int GetTextExtentPoint32W(P hdc, const WCHAR *s, int n, int *size)
{
	DC *d = begin(hdc);
	RectF r = { 0, 0, 0, 0 }, box = r;
	int i;
	GdipMeasureString(d->g, s, n, fontOf(d), &r, fmts[0], &box, &i, &i);
	size[0] = (int)(box.w + 0.5f);
	size[1] = (int)(box.h + 0.5f);
	end(d);
	return 1;
}
