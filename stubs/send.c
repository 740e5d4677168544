/* uopt-send MSG WPARAM: stands in for the messages that Windows sends to the running UOPT
   (device changes, session changes, power broadcasts). It sends one message to the window
   titled UOPT through the user32 stand-in (user32.c). Numbers may be given in hex (0x2B1). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

intptr_t FindWindow(const uint16_t *className, const uint16_t *windowName);
int SendMessage(int hWnd, int msg, int wParam, int lParam);

int main(int argc, char **argv)
{
    static const uint16_t title[] = { 'U', 'O', 'P', 'T', 0 };
    intptr_t window;

    if (argc != 3) {
        fprintf(stderr, "usage: uopt-send MSG WPARAM\n");
        return 2;
    }
    window = FindWindow(NULL, title);
    if (!window) {
        fprintf(stderr, "uopt-send: no window titled UOPT\n");
        return 1;
    }
    SendMessage((int)window, (int)strtol(argv[1], NULL, 0), (int)strtol(argv[2], NULL, 0), 0);
    return 0;
}
