/* Stand-in for the vendor's driver DLL "KoralCommonDll.dll": its calls read and change the
   stand-in drive of drive.h instead of a real device. Also holds that drive's state file. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "drive.h"

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static const char *drive_path(void)
{
    const char *p = getenv("UOPT_DRIVE_FILE");
    return p && *p ? p : "/tmp/uopt-drive";
}

static const char *names[] = { "power", "tray", "media", "busy", "ac", "machine", "lang", "desktop" };

static int *field(struct drive *d, int i)
{
    int *f[] = { &d->power, &d->tray, &d->media, &d->busy, &d->ac, &d->machine, &d->lang, &d->desktop };
    return f[i];
}

void drive_read(struct drive *d)
{
    struct drive defaults = { 1, 0, 0, 0, 1, 1, 1033, 1 };
    char line[128];
    FILE *f;

    *d = defaults;
    pthread_mutex_lock(&lock);
    f = fopen(drive_path(), "r");
    if (f) {
        while (fgets(line, sizeof line, f)) {
            char *eq = strchr(line, '=');
            int i;
            if (!eq)
                continue;
            *eq = '\0';
            for (i = 0; i < 8; i++)
                if (strcmp(line, names[i]) == 0)
                    *field(d, i) = atoi(eq + 1);
        }
        fclose(f);
    }
    pthread_mutex_unlock(&lock);
}

void drive_write(const struct drive *d)
{
    char tmp[4096];
    FILE *f;
    int i;

    pthread_mutex_lock(&lock);
    snprintf(tmp, sizeof tmp, "%s.new", drive_path());
    f = fopen(tmp, "w");
    if (f) {
        for (i = 0; i < 8; i++)
            fprintf(f, "%s=%d\n", names[i], *field((struct drive *)d, i));
        fclose(f);
        rename(tmp, drive_path());
    }
    pthread_mutex_unlock(&lock);
}

int wide_equals(const uint16_t *w, const char *s)
{
    if (!w)
        return 0;
    while (*s && *w == (unsigned char)*s) {
        w++;
        s++;
    }
    return *w == 0 && *s == 0;
}

int BeginCallDriver(void) { return 1; }
int EndCallDriver(void) { return 1; }

int GetMachineSpInfo(void)
{
    struct drive d;
    drive_read(&d);
    return d.machine;
}

int DllGetUserDefaultUILang(int32_t *langId)
{
    struct drive d;
    drive_read(&d);
    *langId = d.lang;
    return 1;
}

/* Request 54 reads the power into *value (1 on, 0 cut), request 53 sets it from *value. */
int KoralSuCallDriver(int type, int32_t *value)
{
    struct drive d;
    drive_read(&d);
    if (type == 54) {
        *value = d.power;
        return 1;
    }
    if (type == 53) {
        d.power = *value ? 1 : 0;
        drive_write(&d);
        return 1;
    }
    return 0;
}

int GetCDID(int32_t *vid, int32_t *pid)
{
    *vid = DRIVE_VID;
    *pid = DRIVE_PID;
    return 1;
}

int CDdoorIsOpen(const uint16_t *cdTag)
{
    struct drive d;
    (void)cdTag;
    drive_read(&d);
    return d.tray;
}

/* Releases the drive before its power is cut: 2 while it is in use or when the instance is
   not this drive's, else 0. */
int CMcdEject(const uint16_t *cdInstance, const uint16_t *cdTag)
{
    struct drive d;
    (void)cdTag;
    drive_read(&d);
    if (d.busy || !wide_equals(cdInstance, DRIVE_INSTANCE))
        return 2;
    return 0;
}

void VESEjectCD(void)
{
    struct drive d;
    drive_read(&d);
    d.tray = 1;
    drive_write(&d);
}

/* Would start the vendor's power-settings program. */
int StartLumiere(void)
{
    fprintf(stderr, "stand-in: StartLumiere called\n");
    return 1;
}

/* The setup step has written the drive's ID (DevCdrom) already. */
void WriteCDID(void) { }

int IsDeskTop(void)
{
    struct drive d;
    drive_read(&d);
    return d.desktop;
}

int ReleaseDriveHandle(const char *driveName) { (void)driveName; return 1; }
