/* Stand-in for the key-provisioning appliance library (qcom-certicom-v1.dll) that 003's
 * BlowQcomCacheFusesViaFastboot step calls to turn the phone's accessory public keys (its 146-byte
 * "cache_fuse session_id" block) into the encrypted cache-fuse payload it flashes, and to hand on the
 * phone's "cache_fuse log" response. Create names the two log files (the qcom log, which takes each
 * Send_Logs, and the certificate log, which takes each Send_Keys); Send_Keys seals the key block with
 * a key stream drawn from those public keys and appends its checksum; Send_Logs appends the UID and
 * response. Calls return 0 on success, else one of the codes below. Built as libqcom-certicom-v1.so
 * by the CfcNexTest build, mapped by CfcNexTest.dll.config. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define APPLIANCE_OK 0
#define APPLIANCE_NOT_CREATED 1
#define APPLIANCE_BAD_ARGUMENT 2
#define APPLIANCE_LOG_FAILED 3
#define APPLIANCE_ALREADY_CREATED 4
#define PUBLIC_KEYS_SIZE 146

static char *qcom_log;
static char *cert_log;

static uint32_t fnv1a(const unsigned char *data, size_t size)
{
    uint32_t hash = 2166136261u;
    size_t i;
    for (i = 0; i < size; i++)
        hash = (hash ^ data[i]) * 16777619u;
    return hash;
}

/* Appends one line, the text then the bytes in hex, to a log file. */
static int append(const char *file, const char *text, const unsigned char *bytes, size_t size)
{
    FILE *log = fopen(file, "a");
    size_t i;
    if (log == NULL)
        return APPLIANCE_LOG_FAILED;
    fputs(text, log);
    for (i = 0; i < size; i++)
        fprintf(log, "%02X", bytes[i]);
    fputc('\n', log);
    return fclose(log) == 0 ? APPLIANCE_OK : APPLIANCE_LOG_FAILED;
}

int APPLIANCE_Create(const char *qcom_logfilename, const char *cert_logfilename)
{
    if (qcom_log != NULL)
        return APPLIANCE_ALREADY_CREATED;
    if (qcom_logfilename == NULL || *qcom_logfilename == '\0' || cert_logfilename == NULL || *cert_logfilename == '\0')
        return APPLIANCE_BAD_ARGUMENT;
    qcom_log = strdup(qcom_logfilename);
    cert_log = strdup(cert_logfilename);
    return APPLIANCE_OK;
}

int APPLIANCE_Destroy(void)
{
    if (qcom_log == NULL)
        return APPLIANCE_NOT_CREATED;
    free(qcom_log);
    free(cert_log);
    qcom_log = cert_log = NULL;
    return APPLIANCE_OK;
}

/* Writes the payload (the 146 key bytes, each XORed with an xorshift stream seeded from the keys'
 * hash, then that hash little-endian) and its size, 150 bytes. */
int APPLIANCE_Send_Keys(int32_t *payload_size, const unsigned char *public_keys, unsigned char *payload)
{
    uint32_t hash, stream;
    int i;
    if (qcom_log == NULL)
        return APPLIANCE_NOT_CREATED;
    if (payload_size == NULL || public_keys == NULL || payload == NULL)
        return APPLIANCE_BAD_ARGUMENT;
    hash = fnv1a(public_keys, PUBLIC_KEYS_SIZE);
    stream = hash != 0 ? hash : 1;
    for (i = 0; i < PUBLIC_KEYS_SIZE; i++)
    {
        stream ^= stream << 13;
        stream ^= stream >> 17;
        stream ^= stream << 5;
        payload[i] = public_keys[i] ^ (unsigned char)stream;
    }
    for (i = 0; i < 4; i++)
        payload[PUBLIC_KEYS_SIZE + i] = (unsigned char)(hash >> (8 * i));
    *payload_size = PUBLIC_KEYS_SIZE + 4;
    return append(cert_log, "keys ", public_keys, PUBLIC_KEYS_SIZE);
}

int APPLIANCE_Send_Logs(const char *uid, const unsigned char *response_bytes, uint32_t response_size)
{
    char text[160];
    if (qcom_log == NULL)
        return APPLIANCE_NOT_CREATED;
    if (uid == NULL || (response_bytes == NULL && response_size != 0))
        return APPLIANCE_BAD_ARGUMENT;
    snprintf(text, sizeof text, "uid %.128s response ", uid);
    return append(qcom_log, text, response_bytes, response_size);
}
