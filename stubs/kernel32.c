/* Stand-in for the Windows calls of "kernel32.dll" that UOPT makes: the AC line state and the
   drive list, read from the stand-in drive of drive.h. Drive C: is a fixed disk; the optical
   drive's root is listed only while it has power. */
#include <string.h>
#include "drive.h"

struct system_power_status {
    uint8_t ACLineStatus;
    uint8_t batteryFlag;
    uint8_t batteryLifePercent;
    uint8_t reserved1;
    int32_t batteryLifeTime;
    int32_t batteryFullLifeTime;
};

int GetSystemPowerStatus(struct system_power_status *status)
{
    struct drive d;
    drive_read(&d);
    memset(status, 0, sizeof *status);
    status->ACLineStatus = d.ac ? 1 : 0;
    status->batteryFlag = 255;
    status->batteryLifePercent = 255;
    status->batteryLifeTime = -1;
    status->batteryFullLifeTime = -1;
    return 1;
}

/* Fills buffer with null-separated roots and a final null. Returns the length without the
   final null, or the size needed when the buffer is too small. */
uint32_t GetLogicalDriveStrings(uint32_t length, char *buffer)
{
    char roots[16] = "C:\\";
    uint32_t used = 4;
    struct drive d;

    drive_read(&d);
    if (d.power) {
        roots[used] = DRIVE_LETTER;
        memcpy(roots + used + 1, ":\\", 3);
        used += 4;
    }
    if (length < used + 1)
        return used + 1;
    memcpy(buffer, roots, used);
    buffer[used] = '\0';
    return used;
}

/* 5 for the optical drive while it has power, 3 for C:, else 1 (no such root). */
uint32_t GetDriveType(const uint16_t *root)
{
    char optical[] = "?:\\";
    struct drive d;

    drive_read(&d);
    optical[0] = DRIVE_LETTER;
    if (d.power && wide_equals(root, optical))
        return 5;
    if (wide_equals(root, "C:\\"))
        return 3;
    return 1;
}
