/* Stand-in for macOS's ServiceManagement framework
 * (/System/Library/Frameworks/ServiceManagement.framework/ServiceManagement): only SMLoginItemSetEnabled, which the
 * program calls to turn its login helper off. Any helper named by its identifier is accepted. */
#include <stddef.h>

int SMLoginItemSetEnabled(const void *identifier, int enabled) { return identifier != NULL; }
