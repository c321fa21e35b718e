/*
 * Stand-in for kernel32.dll under Mono on Linux (Mono finds libkernel32.so for kernel32.dll):
 * LoadLibrary/FreeLibrary through dlopen/dlclose, and the AC line status of GetSystemPowerStatus
 * read from /sys/class/power_supply.
 */
#include <dirent.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef struct {
    uint8_t ACLineStatus, BatteryFlag, BatteryLifePercent, SystemStatusFlag;
    uint32_t BatteryLifeTime, BatteryFullLifeTime;
} SYSTEM_POWER_STATUS;

void *LoadLibrary(const char *path)
{
    return dlopen(path, RTLD_NOW);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}

static int ReadSupplyFile(const char *supply, const char *file, char *text, int size)
{
    char path[512];
    FILE *f;
    snprintf(path, sizeof path, "/sys/class/power_supply/%s/%s", supply, file);
    if (!(f = fopen(path, "r")))
        return 0;
    int read = fgets(text, size, f) != NULL;
    fclose(f);
    return read;
}

/* ACLineStatus: 1 on mains, 0 on battery alone, 255 when the machine tells neither. */
int GetSystemPowerStatus(SYSTEM_POWER_STATUS *status)
{
    char text[64];
    int mains = -1, battery = 0;
    struct dirent *entry;
    DIR *supplies = opendir("/sys/class/power_supply");

    memset(status, 0, sizeof *status);
    while (supplies && (entry = readdir(supplies))) {
        if (entry->d_name[0] == '.' || !ReadSupplyFile(entry->d_name, "type", text, sizeof text))
            continue;
        if (strncmp(text, "Mains", 5) == 0 && ReadSupplyFile(entry->d_name, "online", text, sizeof text))
            mains = (mains == 1 || text[0] == '1') ? 1 : 0;
        else if (strncmp(text, "Battery", 7) == 0)
            battery = 1;
    }
    if (supplies)
        closedir(supplies);
    status->ACLineStatus = mains >= 0 ? (uint8_t)mains : (battery ? 0 : 255);
    status->BatteryFlag = 255;
    status->BatteryLifePercent = 255;
    return 1;
}
