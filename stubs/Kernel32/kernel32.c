/* Stand-in for the Windows kernel32 calls of CoreAffinity.cs, reached off Windows through the Mono
 * dllmap in GameBoosterLib.dll.config. It stands for the processor that STUB_CPUS gives: one
 * "coreIndex:efficiencyClass" entry per logical processor, in index order, CoreIndex being the index
 * of the core's first logical processor. Unset, it stands for this machine: one entry "i:0" per
 * online processor. Errors are Windows' codes in errno, which Mono hands to GetLastWin32Error. */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <sched.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define MAX_CPUS 64

struct cpu { int core, efficiency; };

/* SYSTEM_CPU_SET_INFORMATION, 32 bytes */
struct cpu_set_record {
    uint32_t size, type, id;
    uint16_t group;
    uint8_t logical_index, core_index, cache_index, numa_index, efficiency_class, rest[13];
};

/* SYSTEM_LOGICAL_PROCESSOR_INFORMATION, 32 bytes */
struct processor_record {
    uint64_t mask;
    int32_t relationship, padding;
    uint8_t flags, rest[15];
};

static int read_cpus(struct cpu *cpus)
{
    const char *spec = getenv("STUB_CPUS");
    char *end;
    int n = 0;
    if (spec == NULL) {
        for (long online = sysconf(_SC_NPROCESSORS_ONLN); n < online && n < MAX_CPUS; n++)
            cpus[n] = (struct cpu){ n, 0 };
        return n;
    }
    while (n < MAX_CPUS) {
        long core = strtol(spec, &end, 10);
        if (end == spec || *end != ':')
            break;
        cpus[n++] = (struct cpu){ (int)core, (int)strtol(end + 1, &end, 10) };
        spec = end;
    }
    return n;
}

/* Puts the needed size in *returned; fails with ERROR_INSUFFICIENT_BUFFER when the buffer lacks it. */
static int fits(void *buffer, uint64_t length, uint64_t needed, uint64_t *returned)
{
    *returned = needed;
    if (buffer != NULL && length >= needed)
        return 1;
    errno = ERROR_INSUFFICIENT_BUFFER;
    return 0;
}

int GetSystemCpuSetInformation(struct cpu_set_record *buffer, uint64_t length, uint64_t *returned,
                               void *process, uint64_t flags)
{
    struct cpu cpus[MAX_CPUS];
    int n = read_cpus(cpus);
    if (!fits(buffer, length, n * sizeof *buffer, returned))
        return 0;
    memset(buffer, 0, n * sizeof *buffer);
    for (int i = 0; i < n; i++) {
        buffer[i].size = sizeof *buffer;
        buffer[i].id = 0x100 + i;
        buffer[i].logical_index = i;
        buffer[i].core_index = cpus[i].core;
        buffer[i].efficiency_class = cpus[i].efficiency;
    }
    return 1;
}

/* One RelationProcessorCore record per core, in order of first appearance, then the package.
 * *returned holds the buffer's size on entry. */
int GetLogicalProcessorInformation(struct processor_record *buffer, uint64_t *returned)
{
    struct cpu cpus[MAX_CPUS];
    uint64_t masks[MAX_CPUS] = { 0 };
    int first[MAX_CPUS], cores = 0, n = read_cpus(cpus);
    for (int i = 0; i < n; i++) {
        int c = 0;
        while (c < cores && cpus[first[c]].core != cpus[i].core)
            c++;
        if (c == cores)
            first[cores++] = i;
        masks[c] |= 1ULL << i;
    }
    if (!fits(buffer, *returned, (cores + 1) * sizeof *buffer, returned))
        return 0;
    memset(buffer, 0, (cores + 1) * sizeof *buffer);
    for (int c = 0; c < cores; c++) {
        buffer[c].mask = masks[c];
        buffer[c].flags = (masks[c] & (masks[c] - 1)) != 0; /* more than one logical processor */
        buffer[cores].mask |= masks[c];
    }
    buffer[cores].relationship = 3; /* RelationProcessorPackage */
    return 1;
}

/* The handle is a descriptor on the process's /proc folder, open until CloseHandle. */
void *OpenProcess(int access, int inherit, int pid)
{
    char path[32];
    snprintf(path, sizeof path, "/proc/%d", pid);
    int fd = pid > 0 ? open(path, O_RDONLY | O_DIRECTORY) : -1;
    if (fd < 0) {
        errno = ERROR_INVALID_PARAMETER;
        return NULL;
    }
    return (void *)(intptr_t)fd;
}

int CloseHandle(void *handle)
{
    if (handle == NULL || close((int)(intptr_t)handle) != 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    return 1;
}

/* Pins every thread of the process to the mask's processors. */
int SetProcessAffinityMask(void *handle, int64_t mask)
{
    cpu_set_t set;
    struct dirent *task;
    int ok = 1;
    int fd = handle == NULL ? -1 : openat((int)(intptr_t)handle, "task", O_RDONLY | O_DIRECTORY);
    DIR *tasks = fd < 0 ? NULL : fdopendir(fd);
    if (tasks == NULL) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    CPU_ZERO(&set);
    for (int i = 0; i < 64; i++)
        if ((uint64_t)mask >> i & 1)
            CPU_SET(i, &set);
    while ((task = readdir(tasks)) != NULL)
        if (task->d_name[0] != '.' && sched_setaffinity(atoi(task->d_name), sizeof set, &set) != 0)
            ok = 0;
    closedir(tasks);
    if (!ok)
        errno = ERROR_INVALID_PARAMETER;
    return ok;
}
