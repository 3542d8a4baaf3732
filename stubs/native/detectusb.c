/* Stand-in for DetectUSBDevices, the product's USB plug detection library: only the entry points the program calls.
 * No USB device is connected to this host: the device list is NULL (none) and the monitor never reports a plug. */
#include <stddef.h>

void *getUSBDevices(void) { return NULL; }
void startMonitor(void (*found)(void *devices), void (*lost)(void *devices)) { }
