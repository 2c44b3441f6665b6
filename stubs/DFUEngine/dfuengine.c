/* Stand-in for the CSR DFU engine library (DFUEngine.dll), which flashes and reads the CSR
 * Bluetooth chip of a phone through its CSR interface. Here the chip is the one the phone stand-in
 * carries in its state file (../BlankFlash/phonestate.h): "csr:bd_address" (its Bluetooth address;
 * a phone without it has no CSR chip) and "csr:firmware_version". A flash takes the image file's
 * name without its extension as the new firmware version. Calls return 1 on success, 0 with the
 * reason in error (256 characters of room) otherwise. Built as libDFUEngine.so by the CfcNexTest
 * build, mapped by CfcNexTest.dll.config. */
#include "../BlankFlash/phonestate.h"

typedef void (*dfu_progress)(const char *text);

static void say(char *out, const char *text)
{
    if (out != NULL)
    {
        strncpy(out, text, 255);
        out[255] = '\0';
    }
}

void DFUEngineInitDll(void)
{
}

/* Reads one CSR value of the phone; the chip must be there. */
static int read_value(const char *dbcc, const char *key, char *value, char *error)
{
    phone_state ps;
    const char *v;
    if (dbcc == NULL || *dbcc == '\0')
    {
        say(error, "no CSR device named");
        return 0;
    }
    if (!ps_load(&ps))
    {
        say(error, "cannot reach the CSR device");
        return 0;
    }
    if (ps_get(&ps, "csr:bd_address") == NULL || (v = ps_get(&ps, key)) == NULL)
    {
        say(error, ps_get(&ps, "csr:bd_address") == NULL ? "no CSR device" : "the CSR device gave no answer");
        ps_free(&ps);
        return 0;
    }
    say(value, v);
    ps_free(&ps);
    return 1;
}

int DFUEngineReadFirmwareVersion(const char *dbccName, char *value, char *error)
{
    return read_value(dbccName, "csr:firmware_version", value, error);
}

int DFUEngineReadBDAddress(const char *dbccName, char *value, char *error)
{
    return read_value(dbccName, "csr:bd_address", value, error);
}

int DFUEngineFlash(const char *fileName, const char *dbccName, dfu_progress p)
{
    phone_state ps;
    char version[PS_LINE];
    char *dot;
    if (dbccName == NULL || *dbccName == '\0' || !ps_readable(fileName) || !ps_load(&ps))
        return 0;
    if (ps_get(&ps, "csr:bd_address") == NULL)
    {
        ps_free(&ps);
        return 0;
    }
    if (p != NULL)
        p("0");
    strncpy(version, ps_basename(fileName), sizeof version - 1);
    version[sizeof version - 1] = '\0';
    if ((dot = strrchr(version, '.')) != NULL)
        *dot = '\0';
    ps_set(&ps, "csr:firmware_version", version);
    if (!ps_save(&ps))
        return 0;
    if (p != NULL)
        p("100");
    return 1;
}
