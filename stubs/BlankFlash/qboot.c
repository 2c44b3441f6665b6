/* Stand-in for the vendor's qboot library (qboot.dll, and qboot_v3.dll, built from this same file),
 * which flashes a blank Qualcomm phone over its emergency-download port. Here it flashes the phone
 * stand-in through its state file (blankflash.h) and reports log and progress events to the
 * caller's callback. Built as libqboot.so and libqboot_v3.so by the CfcNexTest build, mapped by
 * CfcNexTest.dll.config. */
#include "blankflash.h"

enum { QB_LOG = 0, QB_PROGRESS = 1 };

typedef int (*qb_on_event)(unsigned int evt, const char *data, void *cookie);

static void report(qb_on_event pfn, void *cookie, unsigned int evt, const char *text)
{
    if (pfn != NULL)
        pfn(evt, text, cookie);
}

static int flash(const char *dev_name, const char *fname_rdl, const char *fname_image, qb_on_event pfn, void *cookie)
{
    char line[PS_LINE];
    int rc;
    snprintf(line, sizeof line, "flashing %s on %s", fname_image != NULL ? ps_basename(fname_image) : "(none)",
             dev_name != NULL ? dev_name : "(none)");
    report(pfn, cookie, QB_LOG, line);
    rc = bf_flash(dev_name, fname_rdl, fname_image);
    if (rc == BF_OK)
        report(pfn, cookie, QB_PROGRESS, "100");
    report(pfn, cookie, QB_LOG, bf_describe(rc));
    return rc;
}

int qb_blank_flash(const char *dev_name, const char *fname_rdl, const char *fname_image, qb_on_event pfn, unsigned int flags)
{
    (void)flags;
    return flash(dev_name, fname_rdl, fname_image, pfn, NULL);
}

int qb_flash_singleimage(const char *dev_name, const char *fname_image, unsigned int flags, qb_on_event pfn, void *cookie)
{
    (void)flags;
    return flash(dev_name, NULL, fname_image, pfn, cookie);
}

const char *qb_describe_error(int err_code)
{
    return bf_describe(err_code);
}
