/*
 * Stand-in for the handheld's native system libraries coredll.dll, aygshell.dll and BthUtil.dll,
 * which exist only on the device. It exports the functions that Registry, System.Hardware and
 * System.HardKeys import, as Mono calls them: a string comes as UTF-8, a StringBuilder as a char
 * buffer of its capacity, a bool as a 4-byte int, the names of RegEnumKeyEx and RegEnumValue as
 * UTF-16.
 * - Registry: a store of keys and typed values under the four roots 0x80000000 to 0x80000003, kept
 *   in the file named by DEVICE_REGISTRY (default: device-registry.txt beside this library).
 * - Hardware: power requirements, the clipboard, special folders under DEVICE_ROOT (default: the
 *   folder device beside this library), the device ID made from /etc/machine-id and the Bluetooth
 *   mode. What the device is asked to do is printed as one line on standard error.
 * - HardKeys: the table of registered hot keys, which HotKeyFind reads for MessageWindow.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ROOT 0x80000000u
#define ROOTS 4
#define HANDLES 256

static void device(const char *format, ...) __attribute__((format(printf, 1, 2)));

static void device(const char *format, ...)
{
	va_list args;
	va_start(args, format);
	fputs("device: ", stderr);
	vfprintf(stderr, format, args);
	fputc('\n', stderr);
	va_end(args);
}

/* The file beside this library: a registry or a folder, when the environment names none. */
static const char *beside(const char *setting, const char *name)
{
	static char path[4096];
	Dl_info info;
	const char *set = getenv(setting);
	if (set && *set)
		return set;
	if (!dladdr((void *)beside, &info) || !info.dli_fname)
		return name;
	snprintf(path, sizeof path, "%s", info.dli_fname);
	char *slash = strrchr(path, '/');
	snprintf(slash ? slash + 1 : path, sizeof path - (slash ? (size_t)(slash + 1 - path) : 0), "%s", name);
	return path;
}

/* ---------------------------------------------------------------- registry */

typedef struct value {
	char *name;
	uint32_t type;
	uint8_t *data;
	int size;
	struct value *next;
} value;

typedef struct key {
	char *name;
	struct key *parent, *child, *next;
	value *values;
} key;

static key roots[ROOTS];
static key *handles[HANDLES];
static int loaded;

static int count_keys(key *k)
{
	int n = 0;
	for (k = k->child; k; k = k->next)
		n++;
	return n;
}

static int count_values(value *v)
{
	int n = 0;
	for (; v; v = v->next)
		n++;
	return n;
}

static key *child(key *parent, const char *name, size_t len, int create)
{
	key **at = &parent->child;
	for (; *at; at = &(*at)->next)
		if (strlen((*at)->name) == len && strncasecmp((*at)->name, name, len) == 0)
			return *at;
	if (!create)
		return NULL;
	*at = calloc(1, sizeof(key));
	(*at)->name = strndup(name, len);
	(*at)->parent = parent;
	return *at;
}

static value **find_value(key *k, const char *name)
{
	value **at = &k->values;
	if (!name)
		name = "";
	for (; *at; at = &(*at)->next)
		if (strcasecmp((*at)->name, name) == 0)
			break;
	return at;
}

static void set_value(key *k, const char *name, uint32_t type, const uint8_t *data, int size)
{
	value **at = find_value(k, name);
	if (!*at) {
		*at = calloc(1, sizeof(value));
		(*at)->name = strdup(name ? name : "");
	}
	free((*at)->data);
	(*at)->type = type;
	(*at)->size = size;
	(*at)->data = malloc(size ? size : 1);
	if (size)
		memcpy((*at)->data, data, size);
}

/* The file holds a line a key, "K depth name", each followed by its values, "V type name data";
   names and data are written in hex, so that any character may stand in them. */
static void put_hex(FILE *f, const uint8_t *bytes, size_t n)
{
	fputc(' ', f);
	if (!n)
		fputc('-', f);
	for (size_t i = 0; i < n; i++)
		fprintf(f, "%02x", bytes[i]);
}

static size_t get_hex(const char *text, uint8_t *out)
{
	size_t n = 0;
	unsigned byte;
	if (*text == '-')
		return 0;
	while (sscanf(text + 2 * n, "%2x", &byte) == 1)
		out[n++] = (uint8_t)byte;
	return n;
}

static void save_key(FILE *f, key *k, int depth)
{
	fprintf(f, "K %d", depth);
	put_hex(f, (const uint8_t *)k->name, strlen(k->name));
	fputc('\n', f);
	for (value *v = k->values; v; v = v->next) {
		fprintf(f, "V %u", v->type);
		put_hex(f, (const uint8_t *)v->name, strlen(v->name));
		put_hex(f, v->data, v->size);
		fputc('\n', f);
	}
	for (key *c = k->child; c; c = c->next)
		save_key(f, c, depth + 1);
}

static void save(void)
{
	FILE *f = fopen(beside("DEVICE_REGISTRY", "device-registry.txt"), "w");
	if (!f)
		return;
	for (int i = 0; i < ROOTS; i++)
		save_key(f, &roots[i], 0);
	fclose(f);
}

static void load(void)
{
	static char root_names[ROOTS][9];
	key *path[64] = { 0 };
	if (loaded)
		return;
	loaded = 1;
	for (int i = 0; i < ROOTS; i++) {
		snprintf(root_names[i], sizeof root_names[i], "%08x", ROOT + i);
		roots[i].name = root_names[i];
	}
	FILE *f = fopen(beside("DEVICE_REGISTRY", "device-registry.txt"), "r");
	if (!f)
		return;
	char *line = NULL, *name = malloc(131073), *data = malloc(131073);
	size_t cap = 0;
	uint8_t *bytes = malloc(65537);
	int depth = 0;
	unsigned type;
	while (getline(&line, &cap, f) > 0) {
		if (sscanf(line, "K %d %131072s", &depth, name) == 2 && depth >= 0 && depth < 64) {
			size_t n = get_hex(name, bytes);
			bytes[n] = 0;
			if (depth == 0) {
				unsigned long root = strtoul((const char *)bytes, NULL, 16) - ROOT;
				path[0] = root < ROOTS ? &roots[root] : NULL;
			} else {
				path[depth] = path[depth - 1] ? child(path[depth - 1], (const char *)bytes, n, 1) : NULL;
			}
		} else if (sscanf(line, "V %u %131072s %131072s", &type, name, data) == 3 && path[depth]) {
			size_t n = get_hex(name, bytes);
			bytes[n] = 0;
			char *value_name = strdup((const char *)bytes);
			n = get_hex(data, bytes);
			set_value(path[depth], value_name, type, bytes, (int)n);
			free(value_name);
		}
	}
	free(name);
	free(data);
	free(bytes);
	free(line);
	fclose(f);
}

static key *from_handle(uint32_t h)
{
	load();
	if (h >= ROOT && h < ROOT + ROOTS)
		return &roots[h - ROOT];
	if (h >= 1 && h <= HANDLES)
		return handles[h - 1];
	return NULL;
}

/* Walks a path of names joined by "\\", making the missing keys when asked to. */
static key *walk(key *k, const char *path, int create)
{
	while (k && path && *path) {
		const char *end = strchr(path, '\\');
		size_t len = end ? (size_t)(end - path) : strlen(path);
		if (len)
			k = child(k, path, len, create);
		path = end ? end + 1 : NULL;
	}
	return k;
}

static int open_handle(key *k, uint32_t *result)
{
	for (int i = 0; i < HANDLES; i++)
		if (!handles[i]) {
			handles[i] = k;
			*result = i + 1;
			return ERROR_SUCCESS;
		}
	return ERROR_INVALID_HANDLE;
}

int RegOpenKeyEx(uint32_t hKey, const char *subKey, int options, int sam, uint32_t *result)
{
	key *k = walk(from_handle(hKey), subKey, 0);
	return k ? open_handle(k, result) : ERROR_FILE_NOT_FOUND;
}

int RegCreateKeyEx(uint32_t hKey, const char *subKey, int reserved, const char *cls, int options, int sam,
		   void *security, uint32_t *result, int *disposition)
{
	key *parent = from_handle(hKey);
	if (!parent)
		return ERROR_INVALID_HANDLE;
	key *k = walk(parent, subKey, 0);
	*disposition = k ? 2 : 1;
	if (!k) {
		k = walk(parent, subKey, 1);
		save();
	}
	return open_handle(k, result);
}

int RegCloseKey(uint32_t hKey)
{
	if (hKey >= ROOT && hKey < ROOT + ROOTS)
		return ERROR_SUCCESS;
	if (!from_handle(hKey))
		return ERROR_INVALID_HANDLE;
	handles[hKey - 1] = NULL;
	return ERROR_SUCCESS;
}

/* Writes a name as UTF-16 into a buffer of *length units; *length becomes the name's length. */
static int put_name(const char *name, uint16_t *out, int *length)
{
	int n = 0;
	const unsigned char *s = (const unsigned char *)name;
	while (*s) {
		uint32_t c = *s++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		c &= more ? 0x3F >> more : 0x7F;
		while (more-- && *s)
			c = (c << 6) | (*s++ & 0x3F);
		if (c >= 0x10000) {
			if (n + 2 > *length)
				return ERROR_MORE_DATA;
			c -= 0x10000;
			out[n++] = (uint16_t)(0xD800 | (c >> 10));
			c = 0xDC00 | (c & 0x3FF);
		}
		if (n + 1 > *length)
			return ERROR_MORE_DATA;
		out[n++] = (uint16_t)c;
	}
	if (n < *length)
		out[n] = 0;
	*length = n;
	return ERROR_SUCCESS;
}

int RegEnumKeyEx(uint32_t hKey, int index, uint16_t *name, int *length, int reserved, void *cls, int clsLength, int time)
{
	key *k = from_handle(hKey);
	if (!k)
		return ERROR_INVALID_HANDLE;
	for (k = k->child; k && index > 0; index--)
		k = k->next;
	return k && index == 0 ? put_name(k->name, name, length) : ERROR_NO_MORE_ITEMS;
}

int RegEnumValue(uint32_t hKey, int index, uint16_t *name, int *length, int reserved, int type, void *data, int size)
{
	key *k = from_handle(hKey);
	if (!k)
		return ERROR_INVALID_HANDLE;
	value *v = k->values;
	for (; v && index > 0; index--)
		v = v->next;
	return v && index == 0 ? put_name(v->name, name, length) : ERROR_NO_MORE_ITEMS;
}

int RegQueryInfoKey(uint32_t hKey, void *cls, int *clsLength, int reserved, int *subKeys, int *maxSubKey, int *maxClass,
		    int *values, int *maxValueName, int *maxValue, int security, int time)
{
	key *k = from_handle(hKey);
	if (!k)
		return ERROR_INVALID_HANDLE;
	*subKeys = count_keys(k);
	*values = count_values(k->values);
	*maxSubKey = *maxClass = *maxValueName = *maxValue = 0;
	for (key *c = k->child; c; c = c->next)
		if ((int)strlen(c->name) > *maxSubKey)
			*maxSubKey = strlen(c->name);
	for (value *v = k->values; v; v = v->next) {
		if ((int)strlen(v->name) > *maxValueName)
			*maxValueName = strlen(v->name);
		if (v->size > *maxValue)
			*maxValue = v->size;
	}
	*clsLength = 0;
	return ERROR_SUCCESS;
}

int RegQueryValueEx(uint32_t hKey, const char *name, int reserved, uint32_t *type, uint8_t *data, int *size)
{
	key *k = from_handle(hKey);
	if (!k)
		return ERROR_INVALID_HANDLE;
	value *v = *find_value(k, name);
	if (!v)
		return ERROR_INVALID_PARAMETER;
	*type = v->type;
	if (data && *size < v->size) {
		*size = v->size;
		return ERROR_MORE_DATA;
	}
	*size = v->size;
	if (data)
		memcpy(data, v->data, v->size);
	return ERROR_SUCCESS;
}

int RegSetValueExW(uint32_t hKey, const char *name, int reserved, uint32_t type, const uint8_t *data, int size)
{
	key *k = from_handle(hKey);
	if (!k)
		return ERROR_INVALID_HANDLE;
	set_value(k, name, type, data, size);
	save();
	return ERROR_SUCCESS;
}

/* Removes the key with all that lies under it. */
int RegDeleteKey(uint32_t hKey, const char *subKey)
{
	key *k = walk(from_handle(hKey), subKey, 0);
	if (!k || !k->parent)
		return ERROR_FILE_NOT_FOUND;
	key **at = &k->parent->child;
	while (*at != k)
		at = &(*at)->next;
	*at = k->next;
	for (int i = 0; i < HANDLES; i++)
		for (key *h = handles[i]; h; h = h->parent)
			if (h == k)
				handles[i] = NULL;
	save();
	return ERROR_SUCCESS;
}

int RegDeleteValue(uint32_t hKey, const char *name)
{
	key *k = from_handle(hKey);
	if (!k)
		return ERROR_INVALID_HANDLE;
	value **at = find_value(k, name), *v = *at;
	if (!v)
		return ERROR_INVALID_PARAMETER;
	*at = v->next;
	free(v->name);
	free(v->data);
	free(v);
	save();
	return ERROR_SUCCESS;
}

/* ---------------------------------------------------------------- hardware */

#define DESKTOP_WINDOW 0x10
#define SCREEN_DC 0x20
#define QUERYESCSUPPORT 8
#define SETPOWERMANAGEMENT 6147
#define IOCTL_HAL_GET_DEVICEID 0x01010054
#define CF_UNICODETEXT 13

static int power_handles[HANDLES];
static int last_power_handle;
static int clipboard_open;
static void *clipboard_text;
static int bluetooth_mode;

int GetDesktopWindow(void)
{
	return DESKTOP_WINDOW;
}

int SetForegroundWindow(int hWnd)
{
	if (hWnd == DESKTOP_WINDOW)
		device("today screen shown");
	else
		device("window 0x%x brought to the foreground", hWnd);
	return 1;
}

void *GetDC(void *hWnd)
{
	return (void *)(intptr_t)SCREEN_DC;
}

void ReleaseDC(void *hWnd, void *hDC)
{
}

/* Answers the support query for the escapes it knows, and turns the display on or off. */
void *ExtEscape(void *hDC, int escape, int inSize, const int *in, int outSize, void *out)
{
	if (escape == QUERYESCSUPPORT)
		return (void *)(intptr_t)(in && (*in == QUERYESCSUPPORT || *in == SETPOWERMANAGEMENT));
	if (escape == SETPOWERMANAGEMENT && in && inSize >= 12) {
		device("display powered %s", in[2] == 1 ? "on" : "off");
		return (void *)1;
	}
	return NULL;
}

int KernelIoControl(int code, void *in, int inSize, uint8_t *out, int outSize, int *returned)
{
	/* DEVICE_ID: its size, then the offset and length of the preset ID and of the platform ID. */
	uint8_t id[16];
	int32_t layout[5] = { 20 + 16, 20, 10, 30, 6 };
	char text[33] = { 0 };
	if (code != IOCTL_HAL_GET_DEVICEID || outSize < layout[0])
		return 0;
	FILE *f = fopen("/etc/machine-id", "r");
	if (!f)
		return 0;
	int read = fscanf(f, "%32s", text) == 1 && strlen(text) == 32;
	fclose(f);
	if (!read || get_hex(text, id) != 16)
		return 0;
	memcpy(out, layout, sizeof layout);
	memcpy(out + 20, id, 16);
	*returned = layout[0];
	return 1;
}

int CeRunAppAtEvent(const char *app, int event)
{
	if (event == 0)
		device("notifications of %s removed", app);
	else
		device("notification set: %s runs at event %d", app, event);
	return 1;
}

int CeRunAppAtTime(const char *app, const uint16_t *time)
{
	if (!time)
		device("timed run of %s removed", app);
	else
		device("notification set: %s runs at %04u-%02u-%02u %02u:%02u:%02u", app, time[0], time[1], time[3], time[4],
		       time[5], time[6]);
	return 1;
}

void SystemIdleTimerReset(void)
{
	device("system idle timer reset");
}

void SHIdleTimerReset(void)
{
	device("shell idle timer reset");
}

void keybd_event(uint8_t key, uint8_t scan, uint32_t flags, uint32_t extra)
{
	device("key 0x%02X %s", key, flags & 2 ? "up" : "down");
}

intptr_t SetPowerRequirement(const char *name, int state, int flags, void *system, int stateFlags)
{
	for (int i = 0; i < HANDLES; i++)
		if (!power_handles[i]) {
			power_handles[i] = ++last_power_handle;
			device("%s held at power state D%d (requirement %d)", name, state, last_power_handle);
			return last_power_handle;
		}
	return 0;
}

int ReleasePowerRequirement(intptr_t handle)
{
	for (int i = 0; i < HANDLES; i++)
		if (handle && power_handles[i] == handle) {
			power_handles[i] = 0;
			device("power requirement %d released", (int)handle);
			return ERROR_SUCCESS;
		}
	return ERROR_INVALID_PARAMETER;
}

void *LocalAlloc(uint32_t flags, uint32_t bytes)
{
	return calloc(1, bytes ? bytes : 1);
}

void *LocalFree(void *memory)
{
	free(memory);
	return NULL;
}

int OpenClipboard(void *owner)
{
	if (clipboard_open)
		return 0;
	clipboard_open = 1;
	return 1;
}

int CloseClipboard(void)
{
	int was = clipboard_open;
	clipboard_open = 0;
	return was;
}

int EmptyClipboard(void)
{
	if (!clipboard_open)
		return 0;
	free(clipboard_text);
	clipboard_text = NULL;
	return 1;
}

int IsClipboardFormatAvailable(int format)
{
	return format == CF_UNICODETEXT && clipboard_text;
}

void *GetClipboardData(uint32_t format)
{
	return clipboard_open && format == CF_UNICODETEXT ? clipboard_text : NULL;
}

/* The clipboard owns the memory it is given. */
void *SetClipboardData(uint32_t format, void *memory)
{
	if (!clipboard_open || format != CF_UNICODETEXT)
		return NULL;
	if (clipboard_text != memory)
		free(clipboard_text);
	clipboard_text = memory;
	return memory;
}

int SHGetSpecialFolderPath(void *owner, char *path, int folder, int create)
{
	static const struct {
		int code;
		const char *name;
	} folders[] = {
		{ 0x2, "Windows/Start Menu/Programs" }, { 0x5, "My Documents" }, { 0x6, "Windows/Favorites" },
		{ 0x7, "Windows/StartUp" }, { 0xb, "Windows/Start Menu" }, { 0x14, "Windows/Fonts" },
		{ 0x24, "Windows" }, { 0x26, "Program Files" },
	};
	for (size_t i = 0; i < sizeof folders / sizeof folders[0]; i++)
		if (folders[i].code == folder) {
			snprintf(path, 262, "%s/%s", beside("DEVICE_ROOT", "device"), folders[i].name);
			return 1;
		}
	return 0;
}

void *GetFocus(void)
{
	return NULL;
}

int SendMessage(void *hWnd, uint32_t message, uint32_t wParam, uint32_t lParam)
{
	device("message 0x%X (0x%X, 0x%X) sent to window %p", message, wParam, lParam, hWnd);
	return 0;
}

int BthGetMode(int *mode)
{
	*mode = bluetooth_mode;
	return ERROR_SUCCESS;
}

int BthSetMode(int mode)
{
	bluetooth_mode = mode;
	device("Bluetooth mode set to %d", mode);
	return ERROR_SUCCESS;
}

/* ---------------------------------------------------------------- hot keys */

static struct {
	void *window;
	int id, modifiers, key;
} hot_keys[HANDLES];
static int hot_key_count;

int RegisterHotKey(void *hWnd, int id, int modifiers, int key)
{
	for (int i = 0; i < hot_key_count; i++)
		if (hot_keys[i].key == key && hot_keys[i].modifiers == modifiers)
			return 0;
	if (hot_key_count == HANDLES)
		return 0;
	hot_keys[hot_key_count].window = hWnd;
	hot_keys[hot_key_count].id = id;
	hot_keys[hot_key_count].modifiers = modifiers;
	hot_keys[hot_key_count++].key = key;
	return 1;
}

int UnregisterFunc1(int modifiers, int key)
{
	for (int i = 0; i < hot_key_count; i++)
		if (hot_keys[i].key == key && hot_keys[i].modifiers == modifiers) {
			hot_keys[i] = hot_keys[--hot_key_count];
			return 1;
		}
	return 0;
}

int HotKeyFind(int key, void **hWnd)
{
	for (int i = 0; i < hot_key_count; i++)
		if (hot_keys[i].key == key) {
			*hWnd = hot_keys[i].window;
			return hot_keys[i].id;
		}
	return -1;
}
