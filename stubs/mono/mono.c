/* Stand-in for the two Mono runtime GC queries that LogManager calls through DllImport("mono").
   There is no Mono runtime here: both answer from the process's own memory figures. */
#include <stdio.h>
#include <unistd.h>

static long resident_bytes(int field)
{
    long pages[2] = {0, 0};
    FILE *f = fopen("/proc/self/statm", "r");
    if (f) {
        if (fscanf(f, "%ld %ld", &pages[0], &pages[1]) != 2) pages[0] = pages[1] = 0;
        fclose(f);
    }
    return pages[field] * sysconf(_SC_PAGESIZE);
}

long mono_gc_get_used_size(void) { return resident_bytes(1); }
long mono_gc_get_heap_size(void) { return resident_bytes(0); }
