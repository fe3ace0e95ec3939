/* Stand-in for the Windows calls that JalbeRa makes or relies on, which Mono on Linux lacks.
   - kernel32 GetConsoleWindow and user32 ShowWindow (Program.Main), mapped by the dllmap lines of
     src/App.config for Mono only: there is no console window to hide or show here, so
     GetConsoleWindow gives none and ShowWindow does nothing.
   - Windows' file calls take "\" as a folder separator, and JalbeRa builds its paths with it.
     MONO_IOMAP=all maps it when Mono opens a file, but not when it tests whether a file or folder
     exists, makes, lists or deletes one. Loaded with LD_PRELOAD, this library hands those calls
     the path with "/" in place of "\". */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/types.h>

void *GetConsoleWindow(void) { return NULL; }

int ShowWindow(void *window, int command) { (void)window; (void)command; return 0; }

/* The path with "/" for "\", in buf; the path itself when it holds no "\" or is too long. */
static const char *slashes(const char *path, char *buf)
{
    if (path == NULL || strchr(path, '\\') == NULL || strlen(path) >= 4096) return path;
    for (size_t i = 0;; i++) {
        buf[i] = path[i] == '\\' ? '/' : path[i];
        if (path[i] == '\0') return buf;
    }
}

#define REAL(name) static __typeof__(name) *real; if (!real) real = dlsym(RTLD_NEXT, #name)

int stat(const char *path, struct stat *st) { char b[4096]; REAL(stat); return real(slashes(path, b), st); }
int lstat(const char *path, struct stat *st) { char b[4096]; REAL(lstat); return real(slashes(path, b), st); }
int access(const char *path, int mode) { char b[4096]; REAL(access); return real(slashes(path, b), mode); }
int rmdir(const char *path) { char b[4096]; REAL(rmdir); return real(slashes(path, b)); }
int unlink(const char *path) { char b[4096]; REAL(unlink); return real(slashes(path, b)); }
int chmod(const char *path, mode_t mode) { char b[4096]; REAL(chmod); return real(slashes(path, b), mode); }
DIR *opendir(const char *path) { char b[4096]; REAL(opendir); return real(slashes(path, b)); }
char *realpath(const char *path, char *resolved) { char b[4096]; REAL(realpath); return real(slashes(path, b), resolved); }

/* Windows makes the missing folders of a "\" path too. */
int mkdir(const char *path, mode_t mode)
{
    char b[4096];
    const char *mapped = slashes(path, b);
    REAL(mkdir);
    int result = real(mapped, mode);
    if (result != 0 && errno == ENOENT && mapped == b) {
        for (char *p = strchr(b + 1, '/'); p != NULL; p = strchr(p + 1, '/')) {
            *p = '\0';
            real(b, mode);
            *p = '/';
        }
        result = real(b, mode);
    }
    return result;
}

int rename(const char *from, const char *to)
{
    char b1[4096], b2[4096];
    REAL(rename);
    return real(slashes(from, b1), slashes(to, b2));
}

int open(const char *path, int flags, ...)
{
    char b[4096];
    mode_t mode = 0;
    va_list args;
    REAL(open);
    va_start(args, flags);
    if (flags & (O_CREAT | O_TMPFILE)) mode = va_arg(args, mode_t);
    va_end(args);
    return real(slashes(path, b), flags, mode);
}
