/*
 * Stand-in for the Windows API that XPreview.ResourceManagement calls (kernel32 LoadLibrary and
 * FreeLibrary, user32 LoadString, LoadImage and DestroyIcon, gdi32 CreatePalette and
 * DeleteObject), for Mono on Linux. It reads the DLL file as a PE image and finds its resources
 * in the resource tables; bitmaps and icons are decoded by libgdiplus, whose GpBitmap pointers are
 * what Mono's System.Drawing takes as an HBITMAP or HICON. XPreview.ResourceManagement.dll.config
 * maps the three DLL names to this library.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define RT_ICON 3
#define RT_BITMAP 2
#define RT_STRING 6
#define RT_GROUP_ICON 14
#define IMAGE_BITMAP 0
#define IMAGE_ICON 1

/* libgdiplus */
typedef struct { uint32_t version; void *callback; int suppress_thread; int suppress_codecs; } GdiplusStartupInput;
extern int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
extern int GdipLoadImageFromDelegate_linux(int (*header)(unsigned char *, int),
	int (*read)(unsigned char *, int, int), int (*write)(unsigned char *, int),
	long (*seek)(int, int), void (*close)(void), long (*size)(void), void **image);
extern int GdipDisposeImage(void *image);

typedef struct {
	unsigned char *data;
	size_t size;
	uint32_t sections, section_table, resource_rva;
} Module;

typedef struct Palette {
	struct Palette *next;
	uint16_t version, count;
	unsigned char entries[];
} Palette;

static Palette *palettes;

static uint32_t u16(const unsigned char *p) { return p[0] | p[1] << 8; }
static uint32_t u32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

/* The bytes at file offset off, or NULL when fewer than len of them are in the file. */
static unsigned char *at(Module *m, uint32_t off, uint32_t len)
{
	return off <= m->size && len <= m->size - off ? m->data + off : NULL;
}

/* The bytes at a relative virtual address, through the section that holds it. */
static unsigned char *at_rva(Module *m, uint32_t rva, uint32_t len)
{
	for (uint32_t i = 0; i < m->sections; i++) {
		unsigned char *s = at(m, m->section_table + i * 40, 40);
		if (!s)
			return NULL;
		uint32_t va = u32(s + 12), raw_size = u32(s + 16), raw = u32(s + 20);
		if (rva >= va && rva - va < raw_size)
			return len <= raw_size - (rva - va) ? at(m, raw + (rva - va), len) : NULL;
	}
	return NULL;
}

/* The entry with this id in the resource directory at dir (an offset in the resource section),
 * or the first entry when id is -1. Returns its offset field, or 0 when there is none. */
static uint32_t find_entry(Module *m, uint32_t dir, int id)
{
	unsigned char *d = at_rva(m, m->resource_rva + dir, 16);
	if (!d)
		return 0;
	uint32_t named = u16(d + 12), count = named + u16(d + 14);
	for (uint32_t i = 0; i < count; i++) {
		unsigned char *e = at_rva(m, m->resource_rva + dir + 16 + i * 8, 8);
		if (!e)
			return 0;
		if (id == -1 || (i >= named && u32(e) == (uint32_t)id))
			return u32(e + 4);
	}
	return 0;
}

/* The data of the resource of this type and id, in its first language. */
static unsigned char *find_resource(Module *m, int type, int id, uint32_t *size)
{
	if (!m || !m->resource_rva)
		return NULL;
	uint32_t off = find_entry(m, 0, type);
	if (!(off & 0x80000000) || !((off = find_entry(m, off & 0x7fffffff, id)) & 0x80000000))
		return NULL;
	off = find_entry(m, off & 0x7fffffff, -1);
	unsigned char *entry = off && !(off & 0x80000000) ? at_rva(m, m->resource_rva + off, 16) : NULL;
	if (!entry)
		return NULL;
	*size = u32(entry + 4);
	return at_rva(m, u32(entry), *size);
}

void *LoadLibrary(const char *path)
{
	FILE *f = fopen(path, "rb");
	if (!f)
		return NULL;
	Module *m = calloc(1, sizeof(Module));
	fseek(f, 0, SEEK_END);
	m->size = ftell(f);
	m->data = m->size < 64 ? NULL : malloc(m->size);
	rewind(f);
	int read = m->data && fread(m->data, 1, m->size, f) == m->size;
	fclose(f);

	unsigned char *dos = read ? at(m, 0, 64) : NULL;
	unsigned char *pe = dos && dos[0] == 'M' && dos[1] == 'Z' ? at(m, u32(dos + 60), 24) : NULL;
	unsigned char *opt = pe && !memcmp(pe, "PE\0\0", 4) ? at(m, u32(dos + 60) + 24, u16(pe + 20)) : NULL;
	/* PE32 keeps its data directories 96 bytes into the optional header, PE32+ 112. */
	uint32_t dirs = !opt || u16(pe + 20) < 2 ? 0 : u16(opt) == 0x10b ? 96 : u16(opt) == 0x20b ? 112 : 0;
	if (!dirs || u16(pe + 20) < dirs + 24) {
		free(m->data);
		free(m);
		return NULL;
	}
	m->sections = u16(pe + 6);
	m->section_table = u32(dos + 60) + 24 + u16(pe + 20);
	if (u32(opt + dirs - 4) > 2)
		m->resource_rva = u32(opt + dirs + 16);
	return m;
}

int FreeLibrary(void *module)
{
	Module *m = module;
	if (!m)
		return 0;
	free(m->data);
	free(m);
	return 1;
}

/* Strings lie in blocks of 16: block id/16+1, each entry a length and that many UTF-16 units.
 * The text is written as UTF-8, at most max-1 bytes and a terminator. */
int LoadString(void *module, uint32_t id, char *buffer, int max)
{
	uint32_t size, pos = 0;
	unsigned char *block = find_resource(module, RT_STRING, id / 16 + 1, &size);
	if (!block || max < 1)
		return 0;
	for (uint32_t i = 0; i < id % 16 && pos + 2 <= size; i++)
		pos += 2 + 2 * u16(block + pos);
	uint32_t length = pos + 2 <= size ? u16(block + pos) : 0, written = 0, units = 0;
	for (pos += 2; units < length && pos + 2 * units + 2 <= size; units++) {
		uint32_t c = u16(block + pos + 2 * units);
		if (c >= 0xd800 && c < 0xdc00 && units + 1 < length && pos + 2 * units + 4 <= size)
			c = 0x10000 + ((c - 0xd800) << 10) + (u16(block + pos + 2 * ++units) - 0xdc00);
		int n = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
		if (written + n > (uint32_t)max - 1)
			break;
		if (n == 1)
			buffer[written++] = c;
		else {
			buffer[written++] = (n == 2 ? 0xc0 : n == 3 ? 0xe0 : 0xf0) | c >> (6 * (n - 1));
			for (int k = n - 2; k >= 0; k--)
				buffer[written++] = 0x80 | ((c >> (6 * k)) & 0x3f);
		}
	}
	buffer[written] = 0;
	return written ? units : 0;
}

/* libgdiplus reads an image through these callbacks; they serve the bytes of one image file. */
static __thread unsigned char *image_data;
static __thread long image_size, image_pos;

static int image_header(unsigned char *buffer, int length)
{
	int n = length < image_size ? length : image_size;
	memcpy(buffer, image_data, n);
	return n;
}

static int image_read(unsigned char *buffer, int length, int peek)
{
	int n = length < image_size - image_pos ? length : image_size - image_pos;
	memcpy(buffer, image_data + image_pos, n);
	if (!peek)
		image_pos += n;
	return n;
}

static int image_write(unsigned char *buffer, int length) { return 0; }
static void image_close(void) { }
static long image_length(void) { return image_size; }

static long image_seek(int offset, int origin)
{
	long pos = (origin == 0 ? 0 : origin == 1 ? image_pos : image_size) + offset;
	if (pos >= 0 && pos <= image_size)
		image_pos = pos;
	return image_pos;
}

/* The file's header, then the resource's bytes, decoded by libgdiplus. */
static void *decode(const unsigned char *header, uint32_t header_size, const unsigned char *data, uint32_t size)
{
	static uintptr_t token;
	GdiplusStartupInput input = { 1, NULL, 0, 0 };
	void *image = NULL;
	GdiplusStartup(&token, &input, NULL);
	image_size = header_size + size;
	image_data = malloc(image_size);
	image_pos = 0;
	memcpy(image_data, header, header_size);
	memcpy(image_data + header_size, data, size);
	if (GdipLoadImageFromDelegate_linux(image_header, image_read, image_write, image_seek,
			image_close, image_length, &image) != 0)
		image = NULL;
	free(image_data);
	return image;
}

static void put32(unsigned char *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }

void *LoadImage(void *module, int id, uint32_t type, int width, int height, uint32_t flags)
{
	uint32_t size, image_size;
	unsigned char *data, header[22] = { 0 };
	if (type == IMAGE_BITMAP && (data = find_resource(module, RT_BITMAP, id, &size)) && size >= 16) {
		/* A bitmap resource is a BMP file without its 14-byte file header, so the header is
		 * put back, with the offset of the pixels behind the colour table. */
		uint32_t info = u32(data), bits = u16(data + (info == 12 ? 10 : 14));
		uint32_t colours = info == 12 || size < 36 ? 0 : u32(data + 32);
		if (!colours && bits <= 8)
			colours = 1 << bits;
		uint32_t masks = info == 40 && size >= 20 && u32(data + 16) == 3 ? 12 : 0;
		header[0] = 'B';
		header[1] = 'M';
		put32(header + 2, 14 + size);
		put32(header + 10, 14 + info + masks + colours * (info == 12 ? 3 : 4));
		return decode(header, 14, data, size);
	}
	if (type == IMAGE_ICON && (data = find_resource(module, RT_GROUP_ICON, id, &size)) && size >= 20) {
		/* A group lists its images by id; its first one becomes a one-image icon file. */
		unsigned char *image = find_resource(module, RT_ICON, u16(data + 18), &image_size);
		if (!image)
			return NULL;
		header[2] = 1;
		header[4] = 1;
		memcpy(header + 6, data + 6, 12);
		put32(header + 14, image_size);
		put32(header + 18, 22);
		return decode(header, 22, image, image_size);
	}
	return NULL;
}

void *CreatePalette(const unsigned char *logpalette)
{
	uint16_t count = u16(logpalette + 2);
	Palette *p = malloc(sizeof(Palette) + 4 * count);
	p->version = u16(logpalette);
	p->count = count;
	memcpy(p->entries, logpalette + 4, 4 * count);
	p->next = palettes;
	palettes = p;
	return p;
}

/* Frees an icon from LoadImage. */
int DestroyIcon(void *icon)
{
	return icon && GdipDisposeImage(icon) == 0;
}

/* Frees a palette from CreatePalette, or else a bitmap from LoadImage. */
int DeleteObject(void *object)
{
	if (!object)
		return 0;
	for (Palette **p = &palettes; *p; p = &(*p)->next)
		if (*p == object) {
			*p = (*p)->next;
			free(object);
			return 1;
		}
	return GdipDisposeImage(object) == 0;
}
