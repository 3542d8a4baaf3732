/* Stand-in for macOS's IOKit framework (/System/Library/Frameworks/IOKit.framework/IOKit): only the power-management
 * assertion calls the program makes. An assertion is taken under a new id and held until it is released; this host
 * has no display sleep to stop, so holding it changes nothing else. */
#include <pthread.h>
#include <stdint.h>

#define kIOReturnSuccess 0
#define kIOReturnNoResources ((int)0xe00002be)
#define kIOReturnNotFound ((int)0xe00002f0)
#define MAX_ASSERTIONS 64

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int held[MAX_ASSERTIONS]; /* held[i] != 0: assertion id i + 1 is taken */

int IOPMAssertionCreateWithName(const void *type, int level, const void *name, int32_t *id)
{
	int i, ret = kIOReturnNoResources;
	pthread_mutex_lock(&lock);
	for (i = 0; i < MAX_ASSERTIONS; i++)
		if (!held[i]) {
			held[i] = 1;
			*id = i + 1;
			ret = kIOReturnSuccess;
			break;
		}
	pthread_mutex_unlock(&lock);
	return ret;
}

int IOPMAssertionRelease(int32_t id)
{
	int ret = kIOReturnNotFound;
	pthread_mutex_lock(&lock);
	if (id > 0 && id <= MAX_ASSERTIONS && held[id - 1]) {
		held[id - 1] = 0;
		ret = kIOReturnSuccess;
	}
	pthread_mutex_unlock(&lock);
	return ret;
}
