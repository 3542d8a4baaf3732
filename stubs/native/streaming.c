/* Stand-in for libstreaming.dylib, the product's WebRTC streaming engine: only the entry points the program calls.
 * No receiver or signalling server is reachable from this host, so no stream is ever sent or received and no callback
 * of a cast is called. The desktop share (DoDaemon) reports the two callbacks the program waits for to go on, in the
 * order it needs them: its connection up (the cast window then takes the share as running: its stop button, the start
 * broadcast once the Dock is open), then its screen capture started (which opens the Dock), on the screen it was asked
 * for (first_screen), this host's one display. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAIN_DISPLAY_ID 1 /* the host's one display (stubs/macOS NSScreen) */
#define ICE_CONNECTED 2 /* IceConnectionState.kIceConnectionConnected */

struct WorkStructs;

struct DaemonStructs {
	void (*data_binary)(const char *target, const void *msg, int length);
	void (*failure)(const char *target, int errcode, const char *errmsg);
	void (*stats)(const char *target, const void *report, int length);
	void (*icechange)(const char *target, int state);
	void (*capturer)(const char *target, int current_screen_index, const char *screen_lists, int has_image);
	void (*renderer)(const char *target, int screen_index, const void *buf, int width, int height);
	void (*displays)(const char *target, int total, const void *devices);
};

void DoStreams(const char *target, const char *sessionJson, const char *mqttJson, const char *turnJson, int logLevel, const struct WorkStructs *work) { }
void DoDispose(const char *target) { }
void DoStats(const char *target) { }
void DoSendDataChannel(const char *target, const uint8_t *data, int64_t length) { }
void DoSetMicrophoneMute(const char *target, int open) { }
void DoSetAudioPlayout(const char *target, int enabled) { }
void BroadCast(const char *target, int enabled) { }
void CastScreenSource(const char *target, int screenIndex, int width, int height, int fps) { }

void DoDaemon(const char *target, const char *daemonJson, const char *mqttJson, const struct DaemonStructs *work, int pid)
{
	const char *first = daemonJson ? strstr(daemonJson, "\"first_screen\":") : NULL;
	int screen = first ? atoi(first + strlen("\"first_screen\":")) : 0;
	char screens[32];
	snprintf(screens, sizeof screens, "Screen%d|%d", screen, MAIN_DISPLAY_ID);
	if (work && work->icechange)
		work->icechange(target, ICE_CONNECTED);
	if (work && work->capturer)
		work->capturer(target, screen, screens, 0);
}
