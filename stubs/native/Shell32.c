/* Stand-in for Windows' shell32.dll: ExtractIconEx reads a PE file's icon groups; the managed side (stubs/Shell32StandIn.cs) makes the handles. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define RT_ICON 3
#define RT_GROUP_ICON 14

typedef struct { unsigned char *data; size_t size, sections, rsrc; unsigned int count; } Pe;

/* Makes a handle from a .ico image for the size asked (a Bitmap.GetHicon() handle); 0 when none. */
static intptr_t (*make_icon)(const unsigned char *ico, int length, int size);
void ExtractIconExSetHandler(intptr_t (*handler)(const unsigned char *, int, int)) { make_icon = handler; }

static uint32_t u16(const Pe *p, size_t o) { return o + 2 <= p->size ? p->data[o] | p->data[o + 1] << 8 : 0; }
static uint32_t u32(const Pe *p, size_t o) { return u16(p, o) | u16(p, o + 2) << 16; }

/* The file offset of an address in the image, 0 when no section holds it. */
static size_t offset(const Pe *p, uint32_t rva)
{
	for (unsigned int i = 0; i < p->count; i++) {
		size_t s = p->sections + 40 * i;
		uint32_t va = u32(p, s + 12);
		if (rva >= va && rva - va < u32(p, s + 16))
			return rva - va + u32(p, s + 20);
	}
	return 0;
}

/* In the resource directory at dir, the entry with the id (or, for id < 0, at the index): its offset from the resource root, 0 when none. */
static uint32_t entry(const Pe *p, uint32_t dir, int index, int id)
{
	uint32_t n = u16(p, p->rsrc + dir + 12) + u16(p, p->rsrc + dir + 14);
	for (uint32_t i = 0; i < n; i++) {
		size_t e = p->rsrc + dir + 16 + 8 * i;
		if (id < 0 ? (int)i == index : u32(p, e) == (uint32_t)id)
			return u32(p, e + 4) & 0x7fffffff;
	}
	return 0;
}

/* The file offset and size of a resource of the type (its first language), 0 when none. */
static size_t resource(const Pe *p, int type, int index, int id, uint32_t *size)
{
	uint32_t d = entry(p, 0, 0, type);
	d = d ? entry(p, d, index, id) : 0;
	d = d ? entry(p, d, 0, -1) : 0;
	if (!d)
		return 0;
	*size = u32(p, p->rsrc + d + 4);
	size_t o = offset(p, u32(p, p->rsrc + d));
	return o && o + *size <= p->size ? o : 0;
}

/* The icon group at the index as a .ico file, made into a handle for the size; 0 when there is none. */
static intptr_t icon(const Pe *p, int index, int size)
{
	uint32_t length = 0, n, i, total, part;
	size_t group = resource(p, RT_GROUP_ICON, index, -1, &length);
	n = group && length >= 6 ? u16(p, group + 4) : 0;
	if (!n || length < 6 + 14 * n)
		return 0;
	for (i = 0, total = 6 + 16 * n; i < n; i++, total += part)
		if (!resource(p, RT_ICON, 0, u16(p, group + 6 + 14 * i + 12), &part))
			return 0;
	unsigned char *ico = calloc(total, 1);
	ico[2] = 1;
	memcpy(ico + 4, p->data + group + 4, 2);
	for (i = 0, total = 6 + 16 * n; i < n; i++, total += part) {
		size_t data = resource(p, RT_ICON, 0, u16(p, group + 6 + 14 * i + 12), &part);
		unsigned char *e = ico + 6 + 16 * i;
		uint32_t fields[2] = { part, total };
		memcpy(e, p->data + group + 6 + 14 * i, 8);  /* size, colours, planes, bits */
		for (int b = 0; b < 8; b++)
			e[8 + b] = fields[b / 4] >> (8 * (b % 4));
		memcpy(ico + total, p->data + data, part);
	}
	intptr_t handle = make_icon(ico, total, size);
	free(ico);
	return handle;
}

/* Large icons are 32 pixels, small ones 16; gives the number of icons made. */
unsigned int ExtractIconEx(const char *file, int index, intptr_t *large, intptr_t *small, unsigned int icons)
{
	Pe p = { 0 };
	unsigned int made = 0;
	FILE *f = make_icon && file ? fopen(file, "rb") : NULL;
	if (!f)
		return 0;
	fseek(f, 0, SEEK_END);
	long size = ftell(f);
	rewind(f);
	p.data = size > 0 ? malloc(size) : NULL;
	p.size = p.data ? fread(p.data, 1, size, f) : 0;
	fclose(f);
	size_t pe = u32(&p, 0x3c), optional = pe + 24;
	if (u16(&p, 0) == 0x5a4d && u32(&p, pe) == 0x4550) {
		p.count = u16(&p, pe + 6);
		p.sections = optional + u16(&p, pe + 20);
		uint32_t rva = u32(&p, optional + (u16(&p, optional) == 0x20b ? 112 : 96) + 8 * 2);
		p.rsrc = rva ? offset(&p, rva) : 0;
	}
	for (; p.rsrc && made < icons; made++) {
		intptr_t l = large ? icon(&p, index + made, 32) : 0, s = small ? icon(&p, index + made, 16) : 0;
		if (!l && !s)
			break;
		if (large)
			large[made] = l;
		if (small)
			small[made] = s;
	}
	free(p.data);
	return made;
}
