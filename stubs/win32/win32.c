/*
 * Stand-in for Windows, the host these machines lack: the kernel32, user32, gdi32 and shell32
 * entry points the game calls, and opengl32's wgl functions, for running it under Mono on Linux
 * (App.config maps the DLL names here). It is not Windows, only enough of it for the game's own
 * code to run:
 * - windows are X windows (under Mono a Form's Handle is its X window), and a window's DC is the
 *   window itself; OpenGL is Mesa through GLX on a second X connection;
 * - an HICON is a libgdiplus bitmap, as Mono's Icon.FromHandle expects;
 * - the desktop is the folder $HOME/Desktop, shown through a stand-in list view and shell folder
 *   that live in this process.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <dirent.h>
#include <sys/stat.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <GL/glx.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint32_t UINT;
typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_FAIL ((HRESULT)0x80004005)

static Display *dpy;

static Display *display(void)
{
    if (!dpy) dpy = XOpenDisplay(NULL);
    return dpy;
}

/* ---- kernel32 ---- */

static int64_t now_ns(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (int64_t)t.tv_sec * 1000000000 + t.tv_nsec;
}

DWORD GetTickCount(void) { return (DWORD)(now_ns() / 1000000); }
BOOL QueryPerformanceFrequency(int64_t *frequency) { *frequency = 1000000000; return 1; }
BOOL QueryPerformanceCounter(int64_t *count) { *count = now_ns(); return 1; }
BOOL SetProcessWorkingSetSize(void *process, intptr_t min, intptr_t max) { return 1; }

/* The stand-in desktop lives in this process, so "remote" memory is this process's own. */
void *VirtualAllocEx(void *process, void *address, int size, DWORD type, DWORD protect) { return calloc(1, size); }
BOOL VirtualFreeEx(void *process, void *address, int size, DWORD type) { free(address); return 1; }

BOOL ReadProcessMemory(void *process, const void *base, void *buffer, int size, intptr_t *read)
{
    memcpy(buffer, base, size);
    if (read) *read = size;
    return 1;
}

BOOL WriteProcessMemory(void *process, void *base, const void *buffer, int size, intptr_t *written)
{
    memcpy(base, buffer, size);
    if (written) *written = size;
    return 1;
}

/* ---- icons: libgdiplus bitmaps ---- */

extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
extern int GdipCloneImage(void *image, void **clone);
extern int GdipDisposeImage(void *image);
extern int GdipGetImageWidth(void *image, UINT *width);
extern int GdipGetImageHeight(void *image, UINT *height);
extern int GdipBitmapGetPixel(void *bitmap, int x, int y, uint32_t *argb);
#define PixelFormat32bppARGB 0x26200A

static void *make_icon(uint32_t *pixels, int width, int height)
{
    void *bitmap = NULL, *icon = NULL;
    GdipCreateBitmapFromScan0(width, height, width * 4, PixelFormat32bppARGB, pixels, &bitmap);
    /* The clone owns a copy of the pixels. */
    GdipCloneImage(bitmap, &icon);
    GdipDisposeImage(bitmap);
    return icon;
}

/* A 32x32 icon of one colour, chosen from the name. */
static void *icon_for_name(const char *name)
{
    uint32_t pixels[32 * 32], hash = 2166136261u;
    for (; *name; name++) hash = (hash ^ (unsigned char)*name) * 16777619u;
    for (int i = 0; i < 32 * 32; i++) pixels[i] = 0xFF000000 | (hash & 0xFFFFFF);
    return make_icon(pixels, 32, 32);
}

/* ---- gdi32 ---- */

#define BITMAP_MAGIC 0x424D5031

typedef struct { int magic, width, height; uint32_t *bits; } Bitmap;
typedef struct { Bitmap *selected; } DC;

typedef struct
{
    int32_t bmType, bmWidth, bmHeight, bmWidthBytes;
    uint16_t bmPlanes, bmBitsPixel;
    void *bmBits;
} BITMAP;

typedef struct
{
    DWORD biSize;
    int32_t biWidth, biHeight;
    uint16_t biPlanes, biBitCount;
    DWORD biCompression, biSizeImage;
    int32_t biXPelsPerMeter, biYPelsPerMeter;
    DWORD biClrUsed, biClrImportant;
} BITMAPINFOHEADER;

/* Top-down 32-bit pixels, B, G, R, A in memory. */
static Bitmap *new_bitmap(int width, int height)
{
    Bitmap *bitmap = calloc(1, sizeof(Bitmap));
    bitmap->magic = BITMAP_MAGIC;
    bitmap->width = width;
    bitmap->height = height;
    bitmap->bits = calloc((size_t)width * height, 4);
    return bitmap;
}

int ChoosePixelFormat(void *hdc, const void *descriptor) { return 1; }
BOOL SetPixelFormat(void *hdc, int format, const void *descriptor) { return 1; }
BOOL SwapBuffers(void *hdc) { glXSwapBuffers(display(), (Window)hdc); return 1; }

int GetObject(void *handle, int size, BITMAP *out)
{
    Bitmap *bitmap = handle;
    if (!bitmap || bitmap->magic != BITMAP_MAGIC || size < (int)sizeof(BITMAP)) return 0;
    memset(out, 0, sizeof(BITMAP));
    out->bmWidth = bitmap->width;
    out->bmHeight = bitmap->height;
    out->bmWidthBytes = bitmap->width * 4;
    out->bmPlanes = 1;
    out->bmBitsPixel = 32;
    out->bmBits = bitmap->bits;
    return sizeof(BITMAP);
}

void *CreateDIBSection(void *hdc, const BITMAPINFOHEADER *info, UINT usage, void **bits, void *section, DWORD offset)
{
    Bitmap *bitmap = new_bitmap(info->biWidth, abs(info->biHeight));
    if (bits) *bits = bitmap->bits;
    return bitmap;
}

void *CreateCompatibleDC(void *hdc) { return calloc(1, sizeof(DC)); }
BOOL DeleteDC(void *hdc) { free(hdc); return 1; }

void *SelectObject(void *hdc, void *object)
{
    DC *dc = hdc;
    void *previous = dc->selected;
    dc->selected = object;
    return previous;
}

BOOL DeleteObject(void *object)
{
    Bitmap *bitmap = object;
    if (!bitmap || bitmap->magic != BITMAP_MAGIC) return 0;
    bitmap->magic = 0;
    free(bitmap->bits);
    free(bitmap);
    return 1;
}

/* Only SRCCOPY, clipped to both bitmaps. */
BOOL BitBlt(void *hdc, int x, int y, int width, int height, void *hdcSrc, int xSrc, int ySrc, DWORD rop)
{
    Bitmap *dst = ((DC *)hdc)->selected, *src = ((DC *)hdcSrc)->selected;
    if (!dst || !src) return 0;
    for (int row = 0; row < height; row++)
    {
        int dy = y + row, sy = ySrc + row;
        if (dy < 0 || sy < 0 || dy >= dst->height || sy >= src->height) continue;
        for (int col = 0; col < width; col++)
        {
            int dx = x + col, sx = xSrc + col;
            if (dx < 0 || sx < 0 || dx >= dst->width || sx >= src->width) continue;
            dst->bits[dy * dst->width + dx] = src->bits[sy * src->width + sx];
        }
    }
    return 1;
}

/* ---- opengl32 ---- */

void *wglCreateContext(void *hdc)
{
    XWindowAttributes attributes;
    XVisualInfo template, *visual;
    int count;
    GLXContext context;
    if (!display() || !XGetWindowAttributes(dpy, (Window)hdc, &attributes)) return NULL;
    template.visualid = XVisualIDFromVisual(attributes.visual);
    visual = XGetVisualInfo(dpy, VisualIDMask, &template, &count);
    if (!visual) return NULL;
    context = glXCreateContext(dpy, visual, NULL, True);
    XFree(visual);
    return context;
}

BOOL wglMakeCurrent(void *hdc, void *context)
{
    return glXMakeCurrent(display(), context ? (Window)hdc : None, context);
}

BOOL wglDeleteContext(void *context)
{
    glXDestroyContext(display(), context);
    return 1;
}

/* ---- the desktop: $HOME/Desktop ---- */

typedef struct { char *name, *label, *path; int folder; } Item;

static Item *items;
static int itemCount = -1;

static int by_name(const void *a, const void *b) { return strcmp(((const Item *)a)->name, ((const Item *)b)->name); }

/* Files and folders sorted by name; a file's label drops its extension, as Windows shows it. */
static void load_desktop(void)
{
    char folder[4096];
    struct dirent *entry;
    struct stat st;
    DIR *dir;
    for (int i = 0; i < itemCount; i++)
    {
        free(items[i].name);
        free(items[i].label);
        free(items[i].path);
    }
    free(items);
    items = NULL;
    itemCount = 0;
    snprintf(folder, sizeof(folder), "%s/Desktop", getenv("HOME") ? getenv("HOME") : "");
    if (!(dir = opendir(folder))) return;
    while ((entry = readdir(dir)))
    {
        Item *item;
        char *dot;
        if (entry->d_name[0] == '.') continue;
        items = realloc(items, (itemCount + 1) * sizeof(Item));
        item = &items[itemCount++];
        item->name = strdup(entry->d_name);
        item->path = malloc(strlen(folder) + strlen(entry->d_name) + 2);
        sprintf(item->path, "%s/%s", folder, entry->d_name);
        item->folder = stat(item->path, &st) == 0 && S_ISDIR(st.st_mode);
        item->label = strdup(entry->d_name);
        dot = strrchr(item->label, '.');
        if (!item->folder && dot && dot != item->label) *dot = 0;
    }
    closedir(dir);
    qsort(items, itemCount, sizeof(Item), by_name);
}

/* UTF-8 to UTF-16, at most max units with the terminating zero; returns the units written. */
static int to_utf16(const char *s, WCHAR *out, int max)
{
    int n = 0;
    if (max <= 0) return 0;
    while (*s && n < max - 1)
    {
        unsigned c = (unsigned char)*s++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= extra ? 0x3F >> extra : 0x7F;
        while (extra-- > 0 && *s) c = (c << 6) | (*s++ & 0x3F);
        if (c >= 0x10000)
        {
            if (n + 2 > max - 1) break;
            c -= 0x10000;
            out[n++] = 0xD800 | (c >> 10);
            out[n++] = 0xDC00 | (c & 0x3FF);
        }
        else out[n++] = c;
    }
    out[n] = 0;
    return n;
}

/* ---- user32 ---- */

#define PROGMAN ((void *)0x1001)
#define DEFVIEW ((void *)0x1002)
#define LISTVIEW ((void *)0x1003)
#define WORKERW ((void *)0x1004)
#define CELL 75

typedef struct { int32_t x, y; } POINT;

typedef struct
{
    UINT mask;
    int iItem, iSubItem;
    UINT state, stateMask;
    WCHAR *pszText;
    int cchTextMax;
} LVITEMW;

typedef struct { BOOL fIcon; DWORD xHotspot, yHotspot; void *hbmMask, *hbmColor; } ICONINFO;
typedef struct { DWORD cbSize, flags; void *hCursor; POINT ptScreenPos; } CURSORINFO;

int ChangeDisplaySettings(void *mode, DWORD flags) { return 0; }
void *GetDC(void *hwnd) { return hwnd; }
BOOL ReleaseDC(void *hwnd, void *hdc) { return 1; }

void *FindWindow(const char *className, const char *title)
{
    if (!title || strcmp(title, "Program Manager")) return NULL;
    load_desktop();
    return PROGMAN;
}

/* The desktop view stands in Program Manager, or in a top-level WorkerW window when the setting
 * WIN32_DESKTOP_HOST is WorkerW, as Windows hosts it behind a wallpaper slideshow. */
void *FindWindowEx(void *parent, void *after, const char *className, const char *title)
{
    const char *host = getenv("WIN32_DESKTOP_HOST");
    void *defViewParent = host && !strcmp(host, "WorkerW") ? WORKERW : PROGMAN;
    if (!className || after) return NULL;
    if (!parent && !strcmp(className, "WorkerW")) return WORKERW;
    if (parent == defViewParent && !strcmp(className, "SHELLDLL_DefView")) return DEFVIEW;
    if (parent == DEFVIEW && !strcmp(className, "SysListView32")) return LISTVIEW;
    return NULL;
}

DWORD GetWindowThreadProcessId(void *hwnd, DWORD *processId)
{
    if (processId) *processId = hwnd ? getpid() : 0;
    return hwnd ? 1 : 0;
}

/* The list view answers LVM_GETITEMCOUNT, LVM_GETITEMPOSITION and LVM_GETITEMTEXTW. Items
 * stand on a grid of CELL pixels, column by column from the top-left, each 32-pixel icon in the
 * middle of its cell. */
intptr_t SendMessage(void *hwnd, UINT message, uintptr_t wParam, intptr_t lParam)
{
    int rows;
    if (hwnd != LISTVIEW || itemCount < 0) return 0;
    if (message == 0x1004) return itemCount;
    if ((intptr_t)wParam < 0 || (intptr_t)wParam >= itemCount) return 0;
    if (message == 0x1010)
    {
        rows = display() ? DisplayHeight(dpy, DefaultScreen(dpy)) / CELL : 10;
        if (rows < 1) rows = 1;
        ((POINT *)lParam)->x = (int)(wParam / rows) * CELL + (CELL - 32) / 2;
        ((POINT *)lParam)->y = (int)(wParam % rows) * CELL + (CELL - 32) / 2;
        return 1;
    }
    if (message == 0x1073)
    {
        LVITEMW *item = (LVITEMW *)lParam;
        return to_utf16(items[wParam].label, item->pszText, item->cchTextMax);
    }
    return 0;
}

/* Icons are copied into a new colour bitmap and a mask, opaque where the colour has alpha. */
int GetIconInfo(void *icon, ICONINFO *info)
{
    UINT width, height;
    Bitmap *color, *mask;
    if (!icon || GdipGetImageWidth(icon, &width) || GdipGetImageHeight(icon, &height)) return 0;
    color = new_bitmap(width, height);
    mask = new_bitmap(width, height);
    for (UINT y = 0; y < height; y++)
        for (UINT x = 0; x < width; x++)
        {
            uint32_t argb = 0;
            GdipBitmapGetPixel(icon, x, y, &argb);
            color->bits[y * width + x] = argb;
            mask->bits[y * width + x] = (argb >> 24) ? 0 : 0xFFFFFF;
        }
    info->fIcon = 1;
    info->xHotspot = info->yHotspot = 0;
    info->hbmColor = color;
    info->hbmMask = mask;
    return 1;
}

void *CopyIcon(void *icon)
{
    void *copy = NULL;
    return icon && GdipCloneImage(icon, &copy) == 0 ? copy : NULL;
}

BOOL DestroyIcon(void *icon) { return icon && GdipDisposeImage(icon) == 0; }

/* The cursor is always showing, as a plain 32x32 arrow: white, outlined in black. */
BOOL GetCursorInfo(CURSORINFO *info)
{
    static void *cursor;
    if (!cursor)
    {
        uint32_t pixels[32 * 32] = { 0 };
        for (int y = 0; y < 24; y++)
            for (int x = 0; x <= y * 2 / 3; x++)
                pixels[y * 32 + x] = (x == 0 || x == y * 2 / 3 || y == 23) ? 0xFF000000 : 0xFFFFFFFF;
        cursor = make_icon(pixels, 32, 32);
    }
    info->flags = 1;
    info->hCursor = cursor;
    info->ptScreenPos.x = info->ptScreenPos.y = 0;
    return 1;
}

/* ---- shell32: the desktop folder's COM objects ---- */

typedef struct { uint16_t cb, index, end; } PIDL;

typedef struct
{
    void **vtbl;
    int refs;
    uint32_t iid;
    int index;
    DWORD flags;
} Object;

/* The interfaces here share the IID form xxxxxxxx-0000-0000-C000-000000000046. */
static int is_iid(const GUID *iid, uint32_t d1)
{
    static const uint8_t tail[8] = { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
    return iid->d1 == d1 && iid->d2 == 0 && iid->d3 == 0 && !memcmp(iid->d4, tail, 8);
}

static HRESULT QueryInterface(Object *self, const GUID *iid, void **out)
{
    if (is_iid(iid, 0) || is_iid(iid, self->iid))
    {
        self->refs++;
        *out = self;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}

static UINT AddRef(Object *self) { return ++self->refs; }

static UINT Release(Object *self)
{
    int refs = --self->refs;
    if (refs == 0) free(self);
    return refs;
}

static HRESULT NotImplemented(void) { return E_NOTIMPL; }

static Object *new_object(void **vtbl, uint32_t iid, int index)
{
    Object *object = calloc(1, sizeof(Object));
    object->vtbl = vtbl;
    object->refs = 1;
    object->iid = iid;
    object->index = index;
    return object;
}

/* IMalloc */
static void *Malloc_Alloc(Object *self, UINT size) { return malloc(size); }
static void *Malloc_Realloc(Object *self, void *p, UINT size) { return realloc(p, size); }
static void Malloc_Free(Object *self, void *p) { free(p); }
static void *MallocVtbl[] = { QueryInterface, AddRef, Release, Malloc_Alloc, Malloc_Realloc, Malloc_Free };

/* IEnumIDList: hands out each item as a new pidl, which the caller frees with IMalloc. */
#define SHCONTF_FOLDERS 0x20
#define SHCONTF_NONFOLDERS 0x40

static HRESULT Enum_Next(Object *self, UINT wanted, void **pidls, UINT *fetched)
{
    UINT n = 0;
    while (n < wanted && self->index < itemCount)
    {
        Item *item = &items[self->index];
        if (self->flags & (item->folder ? SHCONTF_FOLDERS : SHCONTF_NONFOLDERS))
        {
            PIDL *pidl = malloc(sizeof(PIDL));
            pidl->cb = 4;
            pidl->index = self->index;
            pidl->end = 0;
            pidls[n++] = pidl;
        }
        self->index++;
    }
    if (fetched) *fetched = n;
    return n == wanted ? S_OK : S_FALSE;
}
static void *EnumVtbl[] = { QueryInterface, AddRef, Release, Enum_Next };

static Item *item_of(const void *pidl)
{
    int index = pidl ? ((const PIDL *)pidl)->index : -1;
    return index >= 0 && index < itemCount ? &items[index] : NULL;
}

/* IExtractIconW: the location is the item's path, the index its place on the desktop. */
static HRESULT Extract_GetIconLocation(Object *self, UINT flags, WCHAR *file, UINT max, int *index, UINT *outFlags)
{
    if (self->index >= itemCount) return E_FAIL;
    to_utf16(items[self->index].path, file, max);
    *index = self->index;
    *outFlags = 0;
    return S_OK;
}

static HRESULT Extract_Extract(Object *self, const WCHAR *file, UINT index, void **large, void **small, UINT size)
{
    if (index >= (UINT)itemCount) return E_FAIL;
    *large = icon_for_name(items[index].name);
    *small = NULL;
    return S_OK;
}
static void *ExtractVtbl[] = { QueryInterface, AddRef, Release, Extract_GetIconLocation, Extract_Extract };

/* IShellFolder of the desktop */
typedef struct { UINT uType; union { void *pOleStr; UINT uOffset; char cStr[260]; }; } STRRET;

static HRESULT Folder_EnumObjects(Object *self, void *hwnd, DWORD flags, Object **out)
{
    *out = new_object(EnumVtbl, 0x000214F2, 0);
    (*out)->flags = flags;
    return S_OK;
}

static HRESULT Folder_GetUIObjectOf(Object *self, void *hwnd, UINT count, void **pidls, const GUID *iid, UINT *reserved, void **out)
{
    Item *item = count == 1 ? item_of(pidls[0]) : NULL;
    *out = NULL;
    if (!item || !is_iid(iid, 0x000214FA)) return E_NOINTERFACE;
    *out = new_object(ExtractVtbl, 0x000214FA, (int)(item - items));
    return S_OK;
}

/* The name comes as a string pointer that Mono's PtrToStringAuto reads, so as UTF-8, allocated
 * for the caller to free with IMalloc. */
static HRESULT Folder_GetDisplayNameOf(Object *self, void *pidl, DWORD flags, STRRET *name)
{
    Item *item = item_of(pidl);
    if (!item) return E_FAIL;
    name->uType = 0;
    name->pOleStr = strdup(item->label);
    return S_OK;
}
static void *FolderVtbl[] = { QueryInterface, AddRef, Release, NotImplemented, Folder_EnumObjects, NotImplemented,
    NotImplemented, NotImplemented, NotImplemented, NotImplemented, Folder_GetUIObjectOf, Folder_GetDisplayNameOf };

HRESULT SHGetMalloc(Object **out)
{
    *out = new_object(MallocVtbl, 0x00000002, 0);
    return S_OK;
}

HRESULT SHGetDesktopFolder(Object **out)
{
    if (itemCount < 0) load_desktop();
    *out = new_object(FolderVtbl, 0x000214E6, 0);
    return S_OK;
}

typedef struct { void *hIcon; } SHFILEINFO;
#define SHGFI_ICON 0x100
#define SHGFI_EXETYPE 0x2000

intptr_t SHGetFileInfo(const char *path, DWORD attributes, SHFILEINFO *info, UINT size, UINT flags)
{
    const char *name = strrchr(path, '/');
    /* The executable type stands alone and no file here is an executable. */
    if (access(path, F_OK) != 0 || (flags & SHGFI_EXETYPE)) return 0;
    info->hIcon = (flags & SHGFI_ICON) ? icon_for_name(name ? name + 1 : path) : NULL;
    return 1;
}
