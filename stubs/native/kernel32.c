/*
 * Stand-in for the Windows host's kernel32: a plain replacement, not the host's code, holding
 * only what ProbingLoader.TryLoadByImport calls (CreateFileW, CloseHandle). Built as
 * libkernel32.so beside the library, where Mono finds it for DllImport("kernel32").
 *
 * A handle is the POSIX file descriptor. Sharing is a flock on that descriptor: share mode 0
 * takes it exclusively, any other share mode shares it, so a second opening without sharing is
 * refused with ERROR_SHARING_VIOLATION. On failure the Windows error code is left in errno, which
 * Mono copies for Marshal.GetLastWin32Error when the import has SetLastError = true.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/file.h>
#include <unistd.h>

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define CREATE_NEW 1u
#define CREATE_ALWAYS 2u
#define OPEN_EXISTING 3u
#define OPEN_ALWAYS 4u
#define TRUNCATE_EXISTING 5u

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_GEN_FAILURE 31
#define ERROR_SHARING_VIOLATION 32
#define ERROR_FILE_EXISTS 80
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183

static int win32_error(int posix)
{
    switch (posix)
    {
    case ENOENT: return ERROR_FILE_NOT_FOUND;
    case ENOTDIR: return ERROR_PATH_NOT_FOUND;
    case EACCES: case EPERM: case EROFS: case EISDIR: return ERROR_ACCESS_DENIED;
    case EEXIST: return ERROR_FILE_EXISTS;
    case EWOULDBLOCK: return ERROR_SHARING_VIOLATION;
    case ENOMEM: return ERROR_NOT_ENOUGH_MEMORY;
    case EINVAL: return ERROR_INVALID_PARAMETER;
    default: return ERROR_GEN_FAILURE;
    }
}

/* UTF-16 to UTF-8; the caller frees the result. */
static char *utf8_from_utf16(const uint16_t *text)
{
    size_t n = 0;
    while (text[n])
        ++n;
    char *result = malloc(n * 3 + 1);
    if (!result)
        return NULL;
    char *out = result;
    for (size_t i = 0; i < n; ++i)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80)
            *out++ = (char)c;
        else if (c < 0x800)
        {
            *out++ = (char)(0xC0 | (c >> 6));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *out++ = (char)(0xE0 | (c >> 12));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *out++ = (char)(0xF0 | (c >> 18));
            *out++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;
    return result;
}

intptr_t CreateFileW(const uint16_t *name, uint32_t desiredAccess, uint32_t shareMode, void *security,
                     uint32_t creationDisposition, uint32_t flagsAndAttributes, void *templateFile)
{
    (void)security;
    (void)flagsAndAttributes;
    (void)templateFile;
    if (!name || creationDisposition < CREATE_NEW || creationDisposition > TRUNCATE_EXISTING)
    {
        errno = ERROR_INVALID_PARAMETER;
        return -1;
    }
    char *path = utf8_from_utf16(name);
    if (!path)
    {
        errno = ERROR_NOT_ENOUGH_MEMORY;
        return -1;
    }

    int flags = O_CLOEXEC;
    if ((desiredAccess & GENERIC_READ) && (desiredAccess & GENERIC_WRITE))
        flags |= O_RDWR;
    else if (desiredAccess & GENERIC_WRITE)
        flags |= O_WRONLY;
    else
        flags |= O_RDONLY;
    if (creationDisposition == CREATE_NEW)
        flags |= O_CREAT | O_EXCL;
    else if (creationDisposition == CREATE_ALWAYS || creationDisposition == OPEN_ALWAYS)
        flags |= O_CREAT;

    /* Whether the file was there before, for ERROR_ALREADY_EXISTS on success. */
    int existed = access(path, F_OK) == 0;
    /* Truncation waits until the lock is held, so a refused opening leaves the file as it was. */
    int fd = open(path, flags, 0666);
    int error = errno;
    free(path);
    if (fd < 0)
    {
        errno = win32_error(error);
        return -1;
    }
    if (flock(fd, (shareMode == 0 ? LOCK_EX : LOCK_SH) | LOCK_NB) != 0)
    {
        error = errno;
        close(fd);
        errno = win32_error(error);
        return -1;
    }
    if ((creationDisposition == CREATE_ALWAYS || creationDisposition == TRUNCATE_EXISTING) && ftruncate(fd, 0) != 0)
    {
        error = errno;
        close(fd);
        errno = win32_error(error);
        return -1;
    }
    errno = (existed && (creationDisposition == CREATE_ALWAYS || creationDisposition == OPEN_ALWAYS)) ? ERROR_ALREADY_EXISTS : 0;
    return fd;
}

int CloseHandle(intptr_t handle)
{
    if (handle < 0 || handle > INT32_MAX || close((int)handle) != 0)
    {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    errno = 0;
    return 1;
}
