/* Stand-in for libAirPlay.dylib, the product's AirPlay receiver: only the entry points the program calls.
 * It keeps each started receiver (its handle and callback table) and answers as a host that no sender connects to:
 * no session is ever reported. Stopping a device's session ends with the "render completed" callback the program
 * waits for; stopping with an empty handle stops the whole service. */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

struct AirPlayCallbacks {
	void (*connected)(const char *handle, const char *remoteDeviceId, const char *remoteArgsJson);
	void (*disconnected)(const char *handle, const char *remoteDeviceId);
	void (*failure)(const char *handle, const char *remoteDeviceId, int errcode, const char *errmsg);
	void (*render_audio)(const char *handle, const char *remoteDeviceId, const void *audio);
	void (*render_video)(const char *handle, const char *remoteDeviceId, const void *video, int width, int height);
	void (*completed_render_video)(const char *handle, const char *remoteDeviceId, int flag);
};

struct receiver {
	char *handle;
	const struct AirPlayCallbacks *cb;
	struct receiver *next;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct receiver *receivers;

int Start(const char *handle, const struct AirPlayCallbacks *cb, const char *settingsJson)
{
	struct receiver *r;
	if (!handle || !*handle || !cb || !(r = malloc(sizeof *r)))
		return 0;
	r->handle = strdup(handle);
	r->cb = cb;
	pthread_mutex_lock(&lock);
	r->next = receivers;
	receivers = r;
	pthread_mutex_unlock(&lock);
	return 1;
}

void Stop(const char *handle, const char *deviceId)
{
	const struct AirPlayCallbacks *cb = NULL;
	struct receiver **p = &receivers, *r;
	pthread_mutex_lock(&lock);
	while ((r = *p)) {
		if (!handle || !*handle) {
			*p = r->next;
			free(r->handle);
			free(r);
			continue;
		}
		if (!strcmp(r->handle, handle))
			cb = r->cb;
		p = &r->next;
	}
	pthread_mutex_unlock(&lock);
	if (cb && deviceId && *deviceId)
		cb->completed_render_video(handle, deviceId, 1);
}
