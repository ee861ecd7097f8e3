/* Stand-in for msimsp.exe: msimsp.exe -s <pcp> -p <patch> -l <log> -f <temp folder> calls
 * UiCreatePatchPackageW of the PatchWiz.dll stand-in and exits with its result. */
#include <stdint.h>
#include <string.h>
#include <glib.h>

uint32_t UiCreatePatchPackageW(const gunichar2 *pcpPath, const gunichar2 *patchPath, const gunichar2 *logPath,
                               void *statusWindow, const gunichar2 *tempFolder, int removeTempFolderContents);

int main(int argc, char **argv)
{
    const char *options = "splf";
    gunichar2 *values[4] = { NULL, NULL, NULL, NULL };
    int i;

    for (i = 1; i + 1 < argc; i += 2)
    {
        const char *option = argv[i][0] == '-' || argv[i][0] == '/' ? strchr(options, argv[i][1]) : NULL;
        if (!option)
            return 87;
        values[option - options] = g_utf8_to_utf16(argv[i + 1], -1, NULL, NULL, NULL);
    }
    if (!values[0] || !values[1] || !values[2])
        return 87;
    return UiCreatePatchPackageW(values[0], values[1], values[2], NULL, values[3], 0);
}
