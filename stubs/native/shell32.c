/* Stand-in for shell32.dll, which this host lacks: ShellExecute "open" hands the file to the
 * desktop's opener (xdg-open); other verbs have no handler here and fail as Windows does. */
#include <spawn.h>
#include <string.h>
#include <stdint.h>

extern char **environ;

#define SE_ERR_NOASSOC 31

void *ShellExecute(void *hwnd, const char *verb, const char *file, const char *params, const char *dir, int show)
{
    pid_t pid;
    char *argv[] = { "xdg-open", (char *)file, NULL };
    (void)hwnd; (void)params; (void)dir; (void)show;
    if (!file || (verb && strcmp(verb, "open") != 0))
        return (void *)(intptr_t)SE_ERR_NOASSOC;
    if (posix_spawnp(&pid, "xdg-open", NULL, NULL, argv, environ) != 0)
        return (void *)(intptr_t)SE_ERR_NOASSOC;
    return (void *)(intptr_t)42;
}
