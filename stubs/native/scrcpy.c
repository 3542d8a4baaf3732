/* Stand-in for libscrcpy.dylib, the product's Android-over-USB mirroring library: only the entry points the program
 * calls (setenv is libc's, reached through this library's libc dependency). No Android device is connected to this
 * host: a start finds none and returns at once, no frame or disconnect is reported, input goes nowhere. */
#include <stddef.h>

void Android_VideoCallback(void *callback, void *user) { }
void Android_VideoDisconnect(void *callback, void *user) { }
void Android_Clipboard(void *callback) { }
int start_android(const char *args) { return -1; }
void stop_android(const char *serial) { }
void set_power_mode(void) { }
const char *device_info(void) { return NULL; }
void mouse_action(int action, int x, int y, int pointer_id) { }
void keycode_action(int keycode, int action, const char *name) { }
void text_input(const char *utf8, int length) { }
void to_expand_notification_panel(void) { }
