/* Stand-in for "WtsApi32.dll": session notifications. The session messages themselves are
   sent by uopt-send (send.c). */
#include <stdint.h>

int WTSRegisterSessionNotification(intptr_t hWnd, int32_t flags) { (void)hWnd; (void)flags; return 1; }
int WTSUnRegisterSessionNotification(intptr_t hWnd) { (void)hWnd; return 1; }
