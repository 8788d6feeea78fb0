/* Stand-in for the native recognition SDK: only kRecSetCBProgMon, the one export the library calls.
 * It keeps a progress callback and its context for each of a fixed number of sessions. */
#include <stddef.h>

#define KREC_SESSIONS 16
#define KREC_ERR_SESSION (-1)

static struct { void *callback; void *context; } sessions[KREC_SESSIONS];

int kRecSetCBProgMon(int sid, void *callback, void *context)
{
	if (sid < 0 || sid >= KREC_SESSIONS)
		return KREC_ERR_SESSION;
	sessions[sid].callback = callback;
	sessions[sid].context = context;
	return 0;
}
