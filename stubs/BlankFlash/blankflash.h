/* Part of the blank-flash stand-ins (see qflash.c): the flash itself. A blank phone takes a
 * programmer and an image only in the emergency download mode (state "bootmode=edl", which
 * "adb reboot edl" sets on the phone stand-in); the image lands on the phone and it comes up in
 * the bootloader. State keys written: bootmode, blankflash:programmer, blankflash:image. */
#ifndef BLANKFLASH_H
#define BLANKFLASH_H

#include "phonestate.h"

enum
{
    BF_OK = 0,
    BF_NO_DEVICE = 1,
    BF_NOT_IN_DOWNLOAD_MODE = 2,
    BF_PROGRAMMER_UNREADABLE = 3,
    BF_IMAGE_UNREADABLE = 4,
    BF_STATE_UNAVAILABLE = 5
};

static const char *bf_describe(int code)
{
    switch (code)
    {
    case BF_OK: return "success";
    case BF_NO_DEVICE: return "no device named";
    case BF_NOT_IN_DOWNLOAD_MODE: return "device is not in emergency download mode";
    case BF_PROGRAMMER_UNREADABLE: return "cannot read the programmer file";
    case BF_IMAGE_UNREADABLE: return "cannot read the image file";
    case BF_STATE_UNAVAILABLE: return "cannot reach the device";
    default: return "unknown error";
    }
}

/* programmer may be NULL (a single image that carries its own programmer). */
static int bf_flash(const char *device, const char *programmer, const char *image)
{
    phone_state ps;
    const char *mode;
    if (device == NULL || *device == '\0')
        return BF_NO_DEVICE;
    if (programmer != NULL && !ps_readable(programmer))
        return BF_PROGRAMMER_UNREADABLE;
    if (!ps_readable(image))
        return BF_IMAGE_UNREADABLE;
    if (!ps_load(&ps))
        return BF_STATE_UNAVAILABLE;
    mode = ps_get(&ps, "bootmode");
    if (mode == NULL || strcmp(mode, "edl") != 0)
    {
        ps_free(&ps);
        return BF_NOT_IN_DOWNLOAD_MODE;
    }
    if (programmer != NULL)
        ps_set(&ps, "blankflash:programmer", ps_basename(programmer));
    ps_set(&ps, "blankflash:image", ps_basename(image));
    ps_set(&ps, "bootmode", "bootloader");
    return ps_save(&ps) ? BF_OK : BF_STATE_UNAVAILABLE;
}

#endif
