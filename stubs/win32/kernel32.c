/*
 * Stand-in for the kernel32.dll calls the installer makes, for Linux under Mono (reached through
 * the dllmap in Installer.Core.dll.config). GetVolumeNameForVolumeMountPoint makes a volume GUID
 * from the filesystem id of the mount point; the Toolhelp32 calls take their process snapshot
 * from /proc.
 */
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/statvfs.h>

typedef struct {
    uint32_t dwSize;
    uint32_t cntUsage;
    uint32_t th32ProcessID;
    uintptr_t th32DefaultHeapID;
    uint32_t th32ModuleID;
    uint32_t cntThreads;
    uint32_t th32ParentProcessID;
    int32_t pcPriClassBase;
    uint32_t dwFlags;
    char szExeFile[260];
} ProcessEntry32;

typedef struct {
    size_t count;
    size_t next;
    ProcessEntry32 *entries;
} Snapshot;

int GetVolumeNameForVolumeMountPoint(const char *mountPoint, char *volumeName, uint32_t length)
{
    struct statvfs info;
    unsigned long long id;
    int written;

    if (statvfs(mountPoint, &info) != 0)
        return 0;
    id = (unsigned long long)info.f_fsid;
    written = snprintf(volumeName, length, "\\\\?\\Volume{%08llx-0000-0000-0000-%012llx}\\",
                       id & 0xffffffffULL, id >> 32);
    if (written < 0 || (uint32_t)written >= length) {
        errno = ERANGE;
        return 0;
    }
    return 1;
}

static int read_process(const char *pid, ProcessEntry32 *entry)
{
    char path[64], line[1024];
    char *open, *close;
    FILE *file;

    snprintf(path, sizeof path, "/proc/%s/stat", pid);
    file = fopen(path, "r");
    if (file == NULL)
        return 0;
    if (fgets(line, sizeof line, file) == NULL) {
        fclose(file);
        return 0;
    }
    fclose(file);
    /* "pid (name) state ppid ...": the name may itself hold spaces and parentheses. */
    open = strchr(line, '(');
    close = strrchr(line, ')');
    if (open == NULL || close == NULL || close < open)
        return 0;
    memset(entry, 0, sizeof *entry);
    entry->dwSize = sizeof *entry;
    entry->th32ProcessID = (uint32_t)strtoul(pid, NULL, 10);
    snprintf(entry->szExeFile, sizeof entry->szExeFile, "%.*s", (int)(close - open - 1), open + 1);
    entry->th32ParentProcessID = (uint32_t)strtoul(close + 4, NULL, 10);
    return 1;
}

void *CreateToolhelp32Snapshot(uint32_t flags, uint32_t processId)
{
    Snapshot *snapshot = calloc(1, sizeof *snapshot);
    size_t capacity = 0;
    struct dirent *item;
    DIR *proc = opendir("/proc");

    (void)flags;
    (void)processId;
    if (snapshot == NULL || proc == NULL) {
        free(snapshot);
        if (proc != NULL)
            closedir(proc);
        return (void *)-1;
    }
    while ((item = readdir(proc)) != NULL) {
        if (!isdigit((unsigned char)item->d_name[0]))
            continue;
        if (snapshot->count == capacity) {
            ProcessEntry32 *grown;
            capacity = capacity ? capacity * 2 : 256;
            grown = realloc(snapshot->entries, capacity * sizeof *grown);
            if (grown == NULL)
                break;
            snapshot->entries = grown;
        }
        if (read_process(item->d_name, &snapshot->entries[snapshot->count]))
            snapshot->count++;
    }
    closedir(proc);
    return snapshot;
}

static int copy_entry(Snapshot *snapshot, ProcessEntry32 *entry)
{
    if (snapshot->next >= snapshot->count)
        return 0;
    *entry = snapshot->entries[snapshot->next++];
    return 1;
}

int Process32First(void *handle, ProcessEntry32 *entry)
{
    ((Snapshot *)handle)->next = 0;
    return copy_entry(handle, entry);
}

int Process32Next(void *handle, ProcessEntry32 *entry)
{
    return copy_entry(handle, entry);
}

int CloseHandle(void *handle)
{
    Snapshot *snapshot = handle;
    if (snapshot == NULL || handle == (void *)-1)
        return 0;
    free(snapshot->entries);
    free(snapshot);
    return 1;
}
