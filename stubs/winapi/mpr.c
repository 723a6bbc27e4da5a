/* Stand-in for the two mpr.dll calls of 003 (WNetAddConnection2, WNetCancelConnection2), built into libmpr.so. */
#include <sys/stat.h>

#define ERROR_BAD_NETPATH 53

typedef struct {
    unsigned int dwScope, dwType, dwDisplayType, dwUsage;
    char *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCE;

/* Connected when the remote name is an existing folder, as the path reads from the working folder. */
int WNetAddConnection2(const NETRESOURCE *resource, const char *password, const char *user, unsigned int flags)
{
    struct stat st;
    if (resource && resource->lpRemoteName && stat(resource->lpRemoteName, &st) == 0 && S_ISDIR(st.st_mode))
        return 0;
    return ERROR_BAD_NETPATH;
}

int WNetCancelConnection2(const char *name, unsigned int flags, int force)
{
    return 0;
}
