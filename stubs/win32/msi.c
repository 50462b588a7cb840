/*
 * Stand-in for Windows Installer (msi.dll) on Linux under Mono, reached through the dllmap in
 * Installer.Core.dll.config. A package here is a tar archive: installing extracts it into
 * TARGETDIR, and REMOVE=ALL deletes the files it lists from TARGETDIR. Both send the external UI
 * handler a progress reset record (total = entry count) and one progress record per entry; a
 * handler answer of IDCANCEL stops with 1602. A package that cannot be opened gives 1619.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_INSTALL_USEREXIT 1602
#define ERROR_INSTALL_FAILURE 1603
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619
#define INSTALLMESSAGE_PROGRESS 0x0A000000u
#define INSTALLLOGMODE_PROGRESS (1u << 10)
#define IDCANCEL 2
#define BLOCK 512

typedef int (*InstallUiHandler)(void *context, unsigned int messageType, const char *message);

static InstallUiHandler ui_handler;
static unsigned int ui_filter;
static void *ui_context;
static int ui_level = 5;

typedef struct {
    char name[1024];
    char type;
    unsigned int mode;
    unsigned long long size;
} TarEntry;

int MsiSetInternalUI(int level, void *window)
{
    int previous = ui_level;
    (void)window;
    ui_level = level;
    return previous;
}

InstallUiHandler MsiSetExternalUI(InstallUiHandler handler, unsigned int filter, void *context)
{
    InstallUiHandler previous = ui_handler;
    ui_handler = handler;
    ui_filter = filter;
    ui_context = context;
    return previous;
}

static int send_progress(int type, unsigned long long value)
{
    char record[128];
    if (ui_handler == NULL || !(ui_filter & INSTALLLOGMODE_PROGRESS))
        return 0;
    snprintf(record, sizeof record, "1: %d 2: %llu 3: 0 4: 0", type, value);
    return ui_handler(ui_context, INSTALLMESSAGE_PROGRESS, record);
}

/* Reads the next file or directory entry; GNU long names and pax headers are taken or skipped. */
static int next_entry(FILE *tar, TarEntry *entry)
{
    unsigned char header[BLOCK];
    char long_name[sizeof entry->name] = "";

    while (fread(header, 1, BLOCK, tar) == BLOCK) {
        char size_text[13];
        unsigned long long blocks;

        if (header[0] == 0 || memcmp(header + 257, "ustar", 5) != 0)
            return 0;
        memcpy(size_text, header + 124, 12);
        size_text[12] = 0;
        entry->size = strtoull(size_text, NULL, 8);
        memcpy(size_text, header + 100, 8);
        size_text[8] = 0;
        entry->mode = (unsigned int)strtoul(size_text, NULL, 8) & 0777;
        entry->type = header[156] ? (char)header[156] : '0';
        blocks = (entry->size + BLOCK - 1) / BLOCK;
        if (entry->type == 'L') {
            size_t length = entry->size < sizeof long_name - 1 ? (size_t)entry->size : sizeof long_name - 1;
            if (fread(long_name, 1, length, tar) != length)
                return 0;
            long_name[length] = 0;
            fseek(tar, (long)(blocks * BLOCK - length), SEEK_CUR);
            continue;
        }
        if (entry->type != '0' && entry->type != '5') {
            fseek(tar, (long)(blocks * BLOCK), SEEK_CUR);
            continue;
        }
        if (long_name[0])
            snprintf(entry->name, sizeof entry->name, "%s", long_name);
        else if (header[345])
            snprintf(entry->name, sizeof entry->name, "%.155s/%.100s", header + 345, header);
        else
            snprintf(entry->name, sizeof entry->name, "%.100s", header);
        return 1;
    }
    return 0;
}

static void skip_data(FILE *tar, const TarEntry *entry)
{
    fseek(tar, (long)((entry->size + BLOCK - 1) / BLOCK * BLOCK), SEEK_CUR);
}

static int make_dirs(const char *path)
{
    char buffer[2048];
    char *slash;
    snprintf(buffer, sizeof buffer, "%s", path);
    for (slash = strchr(buffer + 1, '/'); slash != NULL; slash = strchr(slash + 1, '/')) {
        *slash = 0;
        if (mkdir(buffer, 0755) != 0 && errno != EEXIST)
            return 0;
        *slash = '/';
    }
    return mkdir(buffer, 0755) == 0 || errno == EEXIST;
}

static int extract_file(FILE *tar, const TarEntry *entry, const char *path)
{
    char buffer[BLOCK];
    unsigned long long left = entry->size;
    char *slash;
    FILE *out;
    char dir[2048];

    snprintf(dir, sizeof dir, "%s", path);
    slash = strrchr(dir, '/');
    if (slash != NULL) {
        *slash = 0;
        if (!make_dirs(dir))
            return 0;
    }
    out = fopen(path, "wb");
    if (out == NULL)
        return 0;
    while (left > 0) {
        size_t chunk = left < BLOCK ? (size_t)left : BLOCK;
        if (fread(buffer, 1, BLOCK, tar) != BLOCK && left > BLOCK) {
            fclose(out);
            return 0;
        }
        fwrite(buffer, 1, chunk, out);
        left -= chunk;
    }
    return fclose(out) == 0 && chmod(path, entry->mode) == 0;
}

/* Copies the value of NAME= from the command line, quoted or up to the next space. */
static int property(const char *commandLine, const char *name, char *value, size_t size)
{
    const char *start = commandLine ? strstr(commandLine, name) : NULL;
    const char *end;
    char *c;
    if (start == NULL)
        return 0;
    start += strlen(name);
    if (*start == '"')
        end = strchr(++start, '"');
    else
        end = strchr(start, ' ');
    if (end == NULL)
        end = start + strlen(start);
    snprintf(value, size, "%.*s", (int)(end - start), start);
    for (c = value; *c; c++)
        if (*c == '\\')
            *c = '/';
    return 1;
}

unsigned int MsiInstallProduct(const char *packagePath, const char *commandLine)
{
    char target[1024], remove_value[16], path[2048];
    int removing = property(commandLine, "REMOVE=", remove_value, sizeof remove_value)
                   && strcmp(remove_value, "ALL") == 0;
    unsigned long long count = 0, dir_count = 0;
    unsigned int result = ERROR_SUCCESS;
    char (*dirs)[sizeof path];
    TarEntry entry;
    FILE *tar = fopen(packagePath, "rb");

    if (tar == NULL)
        return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    while (next_entry(tar, &entry)) {
        count++;
        skip_data(tar, &entry);
    }
    if (count == 0) {
        fclose(tar);
        return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    }
    if (!property(commandLine, "TARGETDIR=", target, sizeof target) || !make_dirs(target)) {
        fclose(tar);
        return ERROR_INSTALL_FAILURE;
    }

    dirs = calloc(count, sizeof *dirs);
    if (dirs == NULL) {
        fclose(tar);
        return ERROR_INSTALL_FAILURE;
    }
    send_progress(0, count);
    rewind(tar);
    while (result == ERROR_SUCCESS && next_entry(tar, &entry)) {
        snprintf(path, sizeof path, "%s/%s", target, entry.name);
        if (removing) {
            if (entry.type == '5')
                memcpy(dirs[dir_count++], path, sizeof path);
            else if (unlink(path) != 0 && errno != ENOENT)
                result = ERROR_INSTALL_FAILURE;
            skip_data(tar, &entry);
        } else if (entry.type == '5') {
            if (!make_dirs(path))
                result = ERROR_INSTALL_FAILURE;
        } else if (!extract_file(tar, &entry, path)) {
            result = ERROR_INSTALL_FAILURE;
        }
        if (result == ERROR_SUCCESS && send_progress(2, 1) == IDCANCEL)
            result = ERROR_INSTALL_USEREXIT;
    }
    fclose(tar);
    /* Folders the package made go once empty, the deepest first, then the target folder. */
    if (removing && result == ERROR_SUCCESS) {
        while (dir_count > 0)
            rmdir(dirs[--dir_count]);
        rmdir(target);
    }
    free(dirs);
    return result;
}
