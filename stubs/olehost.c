/*
 * Stand-in for Windows' OLE and shell host, which these machines lack: the C++ runtime's
 * operator new and delete, user32's RegisterClipboardFormatW, kernel32's InterlockedExchange,
 * and ole32's CopyStgMedium, ReleaseStgMedium, OleInitialize, OleUninitialize, DoDragDrop and
 * CoCreateInstance with the shell's drag-drop helper. ShellUtils.dll.config sends ShellUtils'
 * imports here. It draws nothing and reads no mouse: DoDragDrop plays one drag whose button is let
 * go at once, and the helper writes each call it gets to stderr.
 */
#define _GNU_SOURCE
#include <inttypes.h>
#include <malloc.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <wctype.h>

#define S_OK 0
#define S_FALSE 1
#define E_NOINTERFACE ((int32_t)0x80004002)
#define E_OUTOFMEMORY ((int32_t)0x8007000E)
#define DV_E_TYMED ((int32_t)0x80040069)
#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)
#define DRAGDROP_S_DROP 0x40100
#define MK_LBUTTON 1
#define DROPEFFECT_COPY 1
#define DROPEFFECT_MOVE 2
#define DROPEFFECT_LINK 4
#define TYMED_HGLOBAL 1

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct { uint16_t cfFormat; uint32_t ptd, dwAspect; int32_t lindex; uint32_t tymed; } FORMATETC;
typedef struct { uint32_t tymed; void *hGlobal; void *pUnkForRelease; } STGMEDIUM;
typedef struct { int32_t x, y; } POINT;

/* operator new and delete: ShellUtils keeps addresses in 32-bit slots, so every block lies
   below 2 GB, in one arena mapped at a low address. A deleted block is reused by a request that
   fits in it. */
#define ARENA_BASE ((char *)0x10000000)
#define ARENA_SIZE ((size_t)256 << 20)

typedef struct header { size_t size; struct header *next; } header;

static char *arena, *arena_top;
static header *free_blocks;
static pthread_mutex_t heap_lock = PTHREAD_MUTEX_INITIALIZER;

void *host_new(uint32_t size)
{
    size_t need = ((size_t)size + 15) & ~(size_t)15;
    header **link = &free_blocks, *block;
    pthread_mutex_lock(&heap_lock);
    if (!arena) {
        arena = mmap(ARENA_BASE, ARENA_SIZE, PROT_READ | PROT_WRITE,
                     MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_FIXED_NOREPLACE, -1, 0);
        arena_top = arena = (arena == MAP_FAILED ? NULL : arena);
    }
    while ((block = *link) && block->size < need)
        link = &block->next;
    if (block) {
        *link = block->next;
    } else if (arena && arena_top + sizeof(header) + need <= arena + ARENA_SIZE) {
        block = (header *)arena_top;
        block->size = need;
        arena_top += sizeof(header) + need;
    }
    pthread_mutex_unlock(&heap_lock);
    return block ? block + 1 : NULL;
}

void host_delete(void *pointer)
{
    header *block = (header *)pointer - 1;
    if (!pointer)
        return;
    pthread_mutex_lock(&heap_lock);
    block->next = free_blocks;
    free_blocks = block;
    pthread_mutex_unlock(&heap_lock);
}

/* One id per distinct name, compared without case, from 0xC000 up. */
#define MAX_FORMATS 0x4000
static uint16_t *format_names[MAX_FORMATS];
static unsigned format_count;

static int same_name(const uint16_t *left, const uint16_t *right)
{
    for (; *left && towlower(*left) == towlower(*right); left++, right++)
        ;
    return towlower(*left) == towlower(*right);
}

uint32_t RegisterClipboardFormatW(const uint16_t *name)
{
    unsigned index, length;
    uint32_t id = 0;
    pthread_mutex_lock(&heap_lock);
    for (index = 0; index < format_count && !same_name(format_names[index], name); index++)
        ;
    if (index < format_count) {
        id = 0xC000 + index;
    } else if (index < MAX_FORMATS) {
        for (length = 0; name[length]; length++)
            ;
        format_names[index] = malloc((length + 1) * sizeof(uint16_t));
        memcpy(format_names[index], name, (length + 1) * sizeof(uint16_t));
        format_count++;
        id = 0xC000 + index;
    }
    pthread_mutex_unlock(&heap_lock);
    return id;
}

int32_t InterlockedExchange(int32_t *target, int32_t value)
{
    return __atomic_exchange_n(target, value, __ATOMIC_SEQ_CST);
}

/* A COM object's first 4 bytes hold the 32-bit address of its table of native function pointers. */
static void *method(void *object, int index)
{
    return ((void **)(uintptr_t)*(uint32_t *)object)[index];
}

static uint32_t release(void *object)
{
    return ((uint32_t (*)(void *))method(object, 2))(object);
}

/* An HGLOBAL here is a block from Marshal.AllocHGlobal, which is malloc under Mono. */
int32_t CopyStgMedium(const STGMEDIUM *source, STGMEDIUM *destination)
{
    size_t size;
    void *copy;
    if (source->tymed != TYMED_HGLOBAL)
        return DV_E_TYMED;
    size = malloc_usable_size(source->hGlobal);
    if (!(copy = malloc(size ? size : 1)))
        return E_OUTOFMEMORY;
    memcpy(copy, source->hGlobal, size);
    destination->tymed = TYMED_HGLOBAL;
    destination->hGlobal = copy;
    destination->pUnkForRelease = NULL;
    return S_OK;
}

void ReleaseStgMedium(STGMEDIUM *medium)
{
    if (medium->pUnkForRelease)
        release(medium->pUnkForRelease);
    else if (medium->tymed == TYMED_HGLOBAL)
        free(medium->hGlobal);
}

static int ole_count;

int32_t OleInitialize(void *reserved)
{
    return ole_count++ ? S_FALSE : S_OK;
}

void OleUninitialize(void)
{
    if (ole_count)
        ole_count--;
}

/* OLE's modal drag loop, played without a mouse: the button is held once, then let go. On a drop
   this is the drop target: it reads every format of the data object through its method table. */
int32_t DoDragDrop(void *data, void *source, uint32_t allowed, uint32_t *effect)
{
    int32_t (*query_continue_drag)(void *, int32_t, uint32_t) = method(source, 3);
    uint32_t chosen = (allowed & DROPEFFECT_COPY) ? DROPEFFECT_COPY
                    : (allowed & DROPEFFECT_MOVE) ? DROPEFFECT_MOVE : allowed & DROPEFFECT_LINK;
    int32_t result = query_continue_drag(source, 0, MK_LBUTTON);
    void *formats;
    FORMATETC format;
    STGMEDIUM medium;
    if (result == S_OK) {
        ((int32_t (*)(void *, uint32_t))method(source, 4))(source, chosen);
        result = query_continue_drag(source, 0, 0);
    }
    *effect = 0;
    if (result != DRAGDROP_S_DROP)
        return result;
    if (((int32_t (*)(void *, uint32_t, void **))method(data, 8))(data, 1, &formats) == S_OK) {
        while (((int32_t (*)(void *, uint32_t, FORMATETC *, uint32_t *))method(formats, 3))(formats, 1, &format, NULL) == S_OK) {
            if (((int32_t (*)(void *, FORMATETC *, STGMEDIUM *))method(data, 3))(data, &format, &medium) != S_OK)
                continue;
            fprintf(stderr, "drop target: format %u, %zu bytes\n", format.cfFormat, malloc_usable_size(medium.hGlobal));
            ReleaseStgMedium(&medium);
        }
        release(formats);
    }
    *effect = chosen;
    return DRAGDROP_S_DROP;
}

/* The shell's drag-drop helper: it draws nothing, writes each call to stderr and keeps the last
   one for olehost_last_call. */
static const GUID IID_IUnknown = {0, 0, 0, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IDropTargetHelper = {0x4657278B, 0x411B, 0x11D2, {0x83, 0x9A, 0x00, 0xC0, 0x4F, 0xD9, 0x18, 0xD0}};
static const GUID CLSID_DragDropHelper = {0x4657278A, 0x411B, 0x11D2, {0x83, 0x9A, 0x00, 0xC0, 0x4F, 0xD9, 0x18, 0xD0}};

typedef struct { uint32_t table; uint32_t count; void *data; } helper;

static char last_call[256];

const char *olehost_last_call(void)
{
    return last_call;
}

static int32_t record(const char *format, ...)
{
    va_list arguments;
    va_start(arguments, format);
    vsnprintf(last_call, sizeof last_call, format, arguments);
    va_end(arguments);
    fprintf(stderr, "drop helper: %s\n", last_call);
    return S_OK;
}

static int32_t release_data(helper *self)
{
    void *data = self->data;
    self->data = NULL;
    if (data)
        release(data);
    return data != NULL;
}

static uint32_t helper_add_ref(helper *self)
{
    return ++self->count;
}

static uint32_t helper_release(helper *self)
{
    uint32_t count = --self->count;
    record("Release, %u left", count);
    if (!count) {
        release_data(self);
        host_delete(self);
    }
    return count;
}

static int32_t helper_query_interface(helper *self, const GUID *iid, void **result)
{
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_IDropTargetHelper, sizeof(GUID))) {
        *result = NULL;
        return E_NOINTERFACE;
    }
    *result = self;
    helper_add_ref(self);
    return S_OK;
}

static int32_t helper_drag_enter(helper *self, uintptr_t window, void *data, const POINT *point, uint32_t effect)
{
    release_data(self);
    if ((self->data = data))
        ((uint32_t (*)(void *))method(data, 1))(data);
    return record("DragEnter, window %#" PRIxPTR ", point (%d, %d), effect %u, data %p",
                  window, point->x, point->y, effect, data);
}

static int32_t helper_drag_leave(helper *self)
{
    return record("DragLeave, data released: %d", release_data(self));
}

static int32_t helper_drag_over(helper *self, const POINT *point, uint32_t effect)
{
    return record("DragOver, point (%d, %d), effect %u", point->x, point->y, effect);
}

static int32_t helper_drop(helper *self, void *data, const POINT *point, uint32_t effect)
{
    int32_t released = release_data(self);
    return record("Drop, point (%d, %d), effect %u, data %p, data released: %d",
                  point->x, point->y, effect, data, released);
}

static int32_t helper_show(helper *self, int32_t show)
{
    return record("Show, %d", show);
}

int32_t CoCreateInstance(const GUID *class_id, void *outer, uint32_t context, const GUID *iid, void **result)
{
    static void **table;
    helper *object;
    *result = NULL;
    if (memcmp(class_id, &CLSID_DragDropHelper, sizeof(GUID)))
        return REGDB_E_CLASSNOTREG;
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_IDropTargetHelper, sizeof(GUID)))
        return E_NOINTERFACE;
    if (!table && (table = host_new(8 * sizeof(void *)))) {
        table[0] = (void *)helper_query_interface;
        table[1] = (void *)helper_add_ref;
        table[2] = (void *)helper_release;
        table[3] = (void *)helper_drag_enter;
        table[4] = (void *)helper_drag_leave;
        table[5] = (void *)helper_drag_over;
        table[6] = (void *)helper_drop;
        table[7] = (void *)helper_show;
    }
    if (!table || !(object = host_new(sizeof(helper))))
        return E_OUTOFMEMORY;
    object->table = (uint32_t)(uintptr_t)table;
    object->count = 1;
    object->data = NULL;
    *result = object;
    return S_OK;
}
