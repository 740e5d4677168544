/* Stand-in for "winmm.dll" mciSendString, for the MCI commands that CDControl sends to the
   stand-in drive of drive.h. Both of UOPT's imports land here. The device can't be opened
   while the drive has no power. */
#include <stdint.h>
#include <string.h>
#include "drive.h"

#define MCIERR_DEVICE_NOT_READY 276
#define MCIERR_UNRECOGNIZED_COMMAND 261

int64_t mciSendString(const uint16_t *command, uint16_t *reply, int64_t replyLength, int64_t callback)
{
    char cmd[256];
    int length = (int)replyLength;
    int i;
    struct drive d;

    (void)callback;
    for (i = 0; i < 255 && command[i]; i++)
        cmd[i] = command[i] < 128 ? (char)command[i] : '?';
    cmd[i] = '\0';
    drive_read(&d);

    if (strncmp(cmd, "open ", 5) == 0)
        return d.power && cmd[5] == DRIVE_LETTER ? 0 : MCIERR_DEVICE_NOT_READY;
    if (strcmp(cmd, "close cd") == 0)
        return 0;
    if (!d.power)
        return MCIERR_DEVICE_NOT_READY;
    if (strcmp(cmd, "status cd media present") == 0) {
        const char *answer = d.media ? "true" : "false";
        for (i = 0; answer[i] && i < length - 1; i++)
            reply[i] = answer[i];
        if (length > 0)
            reply[i] = 0;
        return 0;
    }
    if (strcmp(cmd, "set cd door open wait") == 0) {
        d.tray = 1;
        drive_write(&d);
        return 0;
    }
    return MCIERR_UNRECOGNIZED_COMMAND;
}
