/* Stand-in for libDIHConfig.dylib, the product's Bluetooth HID peripheral library: only the entry points the program
 * calls. Bluetooth is on and the Mac can act as a peripheral, so the service publishes under this host's name; no
 * phone is paired, so the client list is empty and nothing connects. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

void DIH_Initialize(void) { }
void DIH_PrintCallback(void *callback, void *obj) { }
void DIH_StatusChangedCallback(void *callback, void *obj) { }
int DIH_IsOpenBluetooth(void) { return 1; }
int DIH_CheckPeripheralRoleSupport(void) { return 1; }
int DIH_PublishService(void) { return 1; }
int DIH_UnpublishService(void) { return 1; }
char *DIH_ListBluetoothClients(void) { return NULL; }
int DIH_IsConnected(const char *clientId) { return 0; }
void DIH_Connect(const char *clientId) { }
void DIH_DisConnect(const char *clientId) { }
void DIH_SendKeyEvent(const char *clientId, uint32_t keyEvent, uint8_t scanCode) { }
void DIH_SendMouseEvent(const char *clientId, uint32_t button, float x, float y, int8_t wheel) { }
void DIH_SendTouchEvent(const char *clientId, uint32_t touch, float x, float y) { }
void DIH_SendControlEvent(const char *clientId, uint16_t control) { }

char *DIH_GetBluetoothName(void)
{
	char name[256] = "";
	gethostname(name, sizeof name - 1);
	return strdup(name);
}
