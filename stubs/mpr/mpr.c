/* Stand-in for the Windows network-connection library (mpr.dll) that CfcDataManager calls to map a
 * network share to a local drive name: it keeps the process's mappings (local name to remote name)
 * and answers them back. Results are the Win32 codes the callers test (0 is NO_ERROR). Built as
 * libmpr.so by the CfcNexTest build, mapped by CfcNexTest.dll.config. */
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define NO_ERROR 0
#define ERROR_BAD_NET_NAME 67
#define ERROR_MORE_DATA 234
#define ERROR_ALREADY_ASSIGNED 85
#define ERROR_NOT_CONNECTED 2250
#define MAX_MAPPINGS 64

typedef struct
{
    int dwScope, dwType, dwDisplayType, dwUsage;
    const char *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCE;

static char *locals[MAX_MAPPINGS];
static char *remotes[MAX_MAPPINGS];

static int find(const char *local)
{
    int i;
    for (i = 0; local != NULL && i < MAX_MAPPINGS; i++)
        if (locals[i] != NULL && strcasecmp(locals[i], local) == 0)
            return i;
    return -1;
}

int WNetAddConnection2(const NETRESOURCE *res, const char *password, const char *user, int flags)
{
    int i;
    (void)password;
    (void)user;
    (void)flags;
    if (res == NULL || res->lpRemoteName == NULL || *res->lpRemoteName == '\0')
        return ERROR_BAD_NET_NAME;
    if (res->lpLocalName == NULL || *res->lpLocalName == '\0')
        return NO_ERROR;
    if (find(res->lpLocalName) >= 0)
        return ERROR_ALREADY_ASSIGNED;
    for (i = 0; i < MAX_MAPPINGS; i++)
        if (locals[i] == NULL)
        {
            locals[i] = strdup(res->lpLocalName);
            remotes[i] = strdup(res->lpRemoteName);
            return NO_ERROR;
        }
    return ERROR_ALREADY_ASSIGNED;
}

int WNetGetConnectionW(const char *localName, char *remoteName, int *length)
{
    int i = find(localName);
    int need;
    if (i < 0)
        return ERROR_NOT_CONNECTED;
    need = (int)strlen(remotes[i]) + 1;
    if (remoteName == NULL || length == NULL || *length < need)
    {
        if (length != NULL)
            *length = need;
        return ERROR_MORE_DATA;
    }
    memcpy(remoteName, remotes[i], need);
    return NO_ERROR;
}

int WNetCancelConnection2(const char *name, int flags, int force)
{
    int i = find(name);
    (void)flags;
    (void)force;
    if (i < 0)
        return ERROR_NOT_CONNECTED;
    free(locals[i]);
    free(remotes[i]);
    locals[i] = remotes[i] = NULL;
    return NO_ERROR;
}
