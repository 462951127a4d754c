/*
 * Stand-in for the Windows calls of kernel32 and advapi32 that WorkDrive makes, so that it runs on
 * Linux under Mono (which finds this library through a dllmap in ~/.mono/config).
 * - DefineDosDevice / QueryDosDevice: a drive mapping is a symlink named like "P:" in one folder,
 *   $WORKDRIVE_DOSDEVICES or /tmp/workdrive-dosdevices.
 * - CreateSymbolicLink: symlink(2).
 * - OpenProcessToken / GetTokenInformation: the process is elevated when its effective uid is 0.
 * Paths may use backslashes, as on Windows. On failure errno holds a Windows error code, which
 * Mono hands on as the last Win32 error.
 */
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define DDD_REMOVE_DEFINITION 0x2
#define TOKEN_ELEVATION_CLASS 20
#define SUBST_PREFIX "\\??\\"

static int fail(int windowsError)
{
    errno = windowsError;
    return 0;
}

/* The Windows error code for the errno of a failed system call. */
static int fail_errno(void)
{
    switch (errno) {
    case ENOENT: return fail(3);   /* ERROR_PATH_NOT_FOUND */
    case EEXIST: return fail(183); /* ERROR_ALREADY_EXISTS */
    case EACCES:
    case EPERM: return fail(5);    /* ERROR_ACCESS_DENIED */
    default: return fail(31);      /* ERROR_GEN_FAILURE */
    }
}

static void to_unix_path(const char *path, char *out)
{
    snprintf(out, PATH_MAX, "%s", path);
    for (char *c = out; *c; c++)
        if (*c == '\\')
            *c = '/';
}

static void device_path(const char *device, char *out)
{
    const char *folder = getenv("WORKDRIVE_DOSDEVICES");
    if (folder == NULL || *folder == '\0')
        folder = "/tmp/workdrive-dosdevices";
    mkdir(folder, 0755);
    snprintf(out, PATH_MAX, "%s/%s", folder, device);
}

unsigned char CreateSymbolicLink(const char *link, const char *target, unsigned int flags)
{
    char linkPath[PATH_MAX], targetPath[PATH_MAX];
    (void)flags;
    to_unix_path(link, linkPath);
    to_unix_path(target, targetPath);
    return symlink(targetPath, linkPath) == 0 ? 1 : fail_errno();
}

int DefineDosDevice(unsigned int flags, const char *device, const char *target)
{
    char path[PATH_MAX], targetPath[PATH_MAX];
    device_path(device, path);
    if (flags & DDD_REMOVE_DEFINITION)
        return unlink(path) == 0 ? 1 : fail(2); /* ERROR_FILE_NOT_FOUND */
    if (target == NULL)
        return fail(87); /* ERROR_INVALID_PARAMETER */
    to_unix_path(target, targetPath);
    unlink(path);
    return symlink(targetPath, path) == 0 ? 1 : fail_errno();
}

/* Writes "\??\<folder>" and two NULs, as Windows does for a subst drive; returns the count. */
unsigned int QueryDosDevice(const char *device, char *buffer, unsigned int max)
{
    char path[PATH_MAX], target[PATH_MAX];
    ssize_t length;
    size_t needed;
    if (device == NULL)
        return fail(87);
    device_path(device, path);
    length = readlink(path, target, sizeof target - 1);
    if (length < 0)
        return fail(2); /* ERROR_FILE_NOT_FOUND */
    target[length] = '\0';
    needed = strlen(SUBST_PREFIX) + (size_t)length + 2;
    if (needed > max)
        return fail(122); /* ERROR_INSUFFICIENT_BUFFER */
    snprintf(buffer, max, "%s%s", SUBST_PREFIX, target);
    buffer[needed - 1] = '\0';
    return (unsigned int)needed;
}

int CloseHandle(void *handle)
{
    (void)handle;
    return 1;
}

int OpenProcessToken(void *process, unsigned int access, void **token)
{
    (void)process;
    (void)access;
    *token = (void *)1;
    return 1;
}

int GetTokenInformation(void *token, int informationClass, void *information, unsigned int length, unsigned int *returnLength)
{
    (void)token;
    if (informationClass != TOKEN_ELEVATION_CLASS)
        return fail(87);
    *returnLength = sizeof(int);
    if (length < sizeof(int))
        return fail(122);
    *(int *)information = geteuid() == 0;
    return 1;
}
