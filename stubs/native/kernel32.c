/* Stand-in for kernel32.dll, which this host lacks: trimming the working set returns freed heap
 * memory to the system. */
#include <malloc.h>

int SetProcessWorkingSetSize(void *process, int min, int max)
{
    (void)process; (void)min; (void)max;
    malloc_trim(0);
    return 1;
}
