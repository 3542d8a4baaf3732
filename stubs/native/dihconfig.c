/* Stand-in for libDIHConfig.dylib, the product's Bluetooth HID peripheral library: only the entry points the program
 * calls. Bluetooth is on and the Mac can act as a peripheral, so the service publishes under this host's name. The
 * phones paired with it are played by whoever names a file in GARROVIK_BLUETOOTH_PHONES: the file holds their list as
 * the program reads it, a JSON array of {"id", "name", "address"}; without it no phone is paired. A listed phone
 * connects and disconnects on the program's call, reported to the status callback on the caller's thread; each event
 * sent to a connected phone is one line "<id> <kind> <values>" appended to that file's name with ".sent" added. */
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MAX_CONNECTED 16

typedef void (*status_cb)(void *obj, const char *clientId, unsigned char connected);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static status_cb status;
static void *statusObj;
static char *connected[MAX_CONNECTED];

void DIH_Initialize(void) { }
void DIH_PrintCallback(void *callback, void *obj) { }
int DIH_IsOpenBluetooth(void) { return 1; }
int DIH_CheckPeripheralRoleSupport(void) { return 1; }
int DIH_PublishService(void) { return 1; }
int DIH_UnpublishService(void) { return 1; }

void DIH_StatusChangedCallback(status_cb callback, void *obj)
{
	status = callback;
	statusObj = obj;
}

/* The paired phones' list as the file holds it (malloc'd: the program frees it), or NULL. */
char *DIH_ListBluetoothClients(void)
{
	const char *path = getenv("GARROVIK_BLUETOOTH_PHONES");
	FILE *f = path ? fopen(path, "rb") : NULL;
	char *list = NULL;
	long size;
	if (!f)
		return NULL;
	if (fseek(f, 0, SEEK_END) == 0 && (size = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0 && (list = malloc(size + 1)))
		list[fread(list, 1, size, f)] = 0;
	fclose(f);
	return list;
}

static int slot(const char *clientId)
{
	int i;
	for (i = 0; i < MAX_CONNECTED; i++)
		if (connected[i] && clientId && !strcmp(connected[i], clientId))
			return i;
	return -1;
}

int DIH_IsConnected(const char *clientId)
{
	int i;
	pthread_mutex_lock(&lock);
	i = slot(clientId);
	pthread_mutex_unlock(&lock);
	return i >= 0;
}

/* Connects a phone the list names (its id quoted in the file). */
void DIH_Connect(const char *clientId)
{
	char *list = DIH_ListBluetoothClients(), quoted[256];
	int i, changed = 0;
	snprintf(quoted, sizeof quoted, "\"%s\"", clientId ? clientId : "");
	pthread_mutex_lock(&lock);
	if (list && clientId && *clientId && strstr(list, quoted) && slot(clientId) < 0)
		for (i = 0; i < MAX_CONNECTED && !changed; i++)
			if (!connected[i])
				changed = (connected[i] = strdup(clientId)) != NULL;
	pthread_mutex_unlock(&lock);
	free(list);
	if (changed && status)
		status(statusObj, clientId, 1);
}

void DIH_DisConnect(const char *clientId)
{
	int i;
	pthread_mutex_lock(&lock);
	if ((i = slot(clientId)) >= 0) {
		free(connected[i]);
		connected[i] = NULL;
	}
	pthread_mutex_unlock(&lock);
	if (i >= 0 && status)
		status(statusObj, clientId, 0);
}

/* One line in the ".sent" file for an event that reaches a connected phone. */
static void sent(const char *clientId, const char *format, ...)
{
	const char *path = getenv("GARROVIK_BLUETOOTH_PHONES");
	char name[4096];
	va_list args;
	FILE *f;
	if (!path || !DIH_IsConnected(clientId))
		return;
	snprintf(name, sizeof name, "%s.sent", path);
	if (!(f = fopen(name, "a")))
		return;
	fprintf(f, "%s ", clientId);
	va_start(args, format);
	vfprintf(f, format, args);
	va_end(args);
	fputc('\n', f);
	fclose(f);
}

void DIH_SendKeyEvent(const char *clientId, uint32_t keyEvent, uint8_t scanCode)
{
	sent(clientId, "key %u %u", (unsigned)keyEvent, (unsigned)scanCode);
}

void DIH_SendMouseEvent(const char *clientId, uint32_t button, float x, float y, int8_t wheel)
{
	sent(clientId, "mouse %u %g %g %d", (unsigned)button, x, y, wheel);
}

void DIH_SendTouchEvent(const char *clientId, uint32_t touch, float x, float y)
{
	sent(clientId, "touch %u %g %g", (unsigned)touch, x, y);
}

void DIH_SendControlEvent(const char *clientId, uint16_t control)
{
	sent(clientId, "control %u", (unsigned)control);
}

char *DIH_GetBluetoothName(void)
{
	char name[256] = "";
	gethostname(name, sizeof name - 1);
	return strdup(name);
}
