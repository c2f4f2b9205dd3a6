/* Stand-in for the two Windows calls that IdleTimer makes (GetTickCount from kernel32.dll,
   GetLastInputInfo from user32.dll), built as libkernel32.so and libuser32.so for Mono.
   The user's last input is read from the X server in DISPLAY (screen-saver extension). */
#include <pthread.h>
#include <stdint.h>
#include <time.h>
#include <X11/Xlib.h>
#include <X11/extensions/scrnsaver.h>

typedef struct
{
	uint32_t cbSize;
	uint32_t dwTime;
} LASTINPUTINFO;

int32_t GetTickCount(void)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	return (int32_t)(uint32_t)(now.tv_sec * 1000ULL + now.tv_nsec / 1000000);
}

/* Called from several threads: one lock guards the shared display connection. */
int GetLastInputInfo(LASTINPUTINFO *plii)
{
	static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
	static Display *display;
	static XScreenSaverInfo info;
	int ok;
	pthread_mutex_lock(&lock);
	if (!display)
		display = XOpenDisplay(NULL);
	ok = display && XScreenSaverQueryInfo(display, DefaultRootWindow(display), &info);
	if (ok)
		plii->dwTime = (uint32_t)GetTickCount() - (uint32_t)info.idle;
	pthread_mutex_unlock(&lock);
	return ok;
}
