/* Stand-in for libAVAirplay.dylib, the product's iOS-over-USB capture helper: only the entry points the program calls.
 * No capture device runs on this host: a sample buffer gives no image and there is no sound to play. */
#include <stddef.h>

void *ImageFromSampleBuffer(void *sampleBuffer) { return NULL; }
void PlayAudioBuffer(void *sampleBuffer) { }
void StopAudioBuffer(void) { }
