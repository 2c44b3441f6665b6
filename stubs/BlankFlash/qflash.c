/* Stand-in for the vendor's qflash library (qflash.dll), which flashes a blank Qualcomm phone over
 * its emergency-download serial port. Here it flashes the phone stand-in through its state file
 * (blankflash.h). Built as libqflash.so by the CfcNexTest build, mapped by CfcNexTest.dll.config. */
#include "blankflash.h"

/* 0 on success; otherwise an error code with its text in errmsg (256 characters of room). */
int qcom_flash_blank_device(const char *comport, const char *ramloader, const char *partitionfile,
                            const char *mbnfile, int mbnfiletype, char *errmsg, unsigned short hex_write_size)
{
    int rc;
    (void)partitionfile;
    (void)mbnfiletype;
    (void)hex_write_size;
    rc = bf_flash(comport, ramloader, mbnfile);
    if (errmsg != NULL)
    {
        strncpy(errmsg, bf_describe(rc), 255);
        errmsg[255] = '\0';
    }
    return rc;
}
