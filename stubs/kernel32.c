/* Stand-in for Windows' kernel32 GetDriveType, built to libkernel32.so beside SilentImage.exe.
   The memory card here is a folder named like its drive, such as "E:" in the working folder: a folder
   at root (with '\' read as '/') is removable media, anything else has no root directory. */
#include <string.h>
#include <sys/stat.h>

#define DRIVE_NO_ROOT_DIR 1
#define DRIVE_REMOVABLE 2

int GetDriveType(const char *root)
{
    char path[4096];
    struct stat st;
    size_t i;

    for (i = 0; root[i] != '\0' && i < sizeof path - 1; i++)
        path[i] = root[i] == '\\' ? '/' : root[i];
    path[i] = '\0';
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode) ? DRIVE_REMOVABLE : DRIVE_NO_ROOT_DIR;
}
