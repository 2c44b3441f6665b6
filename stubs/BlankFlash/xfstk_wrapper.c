/* Stand-in for the vendor's xfstk wrapper library (xfstk_wrapper.dll), which downloads firmware
 * (and the OS) to an Intel phone waiting in its download-and-execute mode. Here it acts on the
 * phone stand-in's state file (phonestate.h): the phone named by its USB serial number ("serial")
 * must be in that mode ("bootmode=dnx"). The firmware goes to "medfield:firmware"; with the OS,
 * "medfield:os" is written too and the phone boots normally. Progress text goes to the caller's
 * callback as "xfstk--<text>". Built as libxfstk_wrapper.so by the CfcNexTest build, mapped by
 * CfcNexTest.dll.config. 0 is success. */
#include "phonestate.h"

enum
{
    XF_OK = 0,
    XF_DEVICE_NOT_FOUND = 1,
    XF_NOT_IN_DOWNLOAD_MODE = 2,
    XF_FILE_UNREADABLE = 3,
    XF_STATE_UNAVAILABLE = 4
};

typedef void (*xf_progress)(const char *text, void *data);

static void progress(xf_progress p, const char *text)
{
    char line[PS_LINE];
    if (p == NULL)
        return;
    snprintf(line, sizeof line, "xfstk--%s", text);
    p(line, NULL);
}

static int download(const char *fwdnx, const char *fwimage, const char *osdnx, const char *osimage,
                    const char *usbsn, xf_progress p)
{
    phone_state ps;
    const char *serial, *mode;
    if (!ps_readable(fwdnx) || !ps_readable(fwimage) || (osdnx != NULL && (!ps_readable(osdnx) || !ps_readable(osimage))))
        return XF_FILE_UNREADABLE;
    if (!ps_load(&ps))
        return XF_STATE_UNAVAILABLE;
    serial = ps_get(&ps, "serial");
    mode = ps_get(&ps, "bootmode");
    if (usbsn == NULL || serial == NULL || strcmp(serial, usbsn) != 0)
    {
        ps_free(&ps);
        return XF_DEVICE_NOT_FOUND;
    }
    if (mode == NULL || strcmp(mode, "dnx") != 0)
    {
        ps_free(&ps);
        return XF_NOT_IN_DOWNLOAD_MODE;
    }
    progress(p, "downloading firmware");
    ps_set(&ps, "medfield:firmware", ps_basename(fwimage));
    if (osimage != NULL)
    {
        progress(p, "downloading os");
        ps_set(&ps, "medfield:os", ps_basename(osimage));
        ps_set(&ps, "bootmode", "normal");
    }
    if (!ps_save(&ps))
        return XF_STATE_UNAVAILABLE;
    progress(p, "download complete");
    return XF_OK;
}

int downloadfwasync(const char *fwdnx, const char *fwimage, const char *gpflags, const char *usbsn,
                    int retries, xf_progress p)
{
    (void)gpflags;
    (void)retries;
    return download(fwdnx, fwimage, NULL, NULL, usbsn, p);
}

int downloadmtfwosasync(const char *fwdnx, const char *fwimage, const char *osdnx, const char *osimage,
                        const char *gpflags, const char *usbsn, int retries, xf_progress p)
{
    (void)gpflags;
    (void)retries;
    return download(fwdnx, fwimage, osdnx, osimage, usbsn, p);
}
