/* Stand-in drive shared by the host stand-ins in this folder: the state of a USB optical drive
   and of the laptop around it, kept as key=value lines in one text file. Its path is
   $UOPT_DRIVE_FILE, by default /tmp/uopt-drive. A missing file or key reads as the default. */
#ifndef DRIVE_H
#define DRIVE_H

#include <stdint.h>

/* The drive's identity; stubs/setup.py writes the same values into the registry. */
#define DRIVE_LETTER   'E'
#define DRIVE_VID      0x1a2b
#define DRIVE_PID      0x3c4d
#define DRIVE_INSTANCE "5&1f2e3d4c&0"

struct drive {
    int power;   /* 1 powered, 0 cut */
    int tray;    /* 1 open */
    int media;   /* 1 a disc is in */
    int busy;    /* 1 in use: it can't be released */
    int ac;      /* 1 on AC */
    int machine; /* machine type; 1 is the supported one */
    int lang;    /* LCID of the user's UI language */
    int desktop; /* 1 while the desktop is up */
};

void drive_read(struct drive *d);
void drive_write(const struct drive *d);

/* Compares a UTF-16 string from the caller with an ASCII one. */
int wide_equals(const uint16_t *w, const char *s);

#endif
