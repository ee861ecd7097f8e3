/* Stand-in for PatchWiz.dll's UiCreatePatchPackageW. The patch compiler is a host program, so this
 * does not compute a patch: it reads the .pcp through libmsi (Properties' PatchGUID, the
 * TargetImages rows and the UpgradedImages row each names), checks that every image's MsiPath
 * exists, and writes the patch file as a plain record of what it was asked to patch, and the log
 * file. Strings come as UTF-16, as Mono passes CharSet.Unicode strings; each '\' in a path is read
 * as '/'. */
#include <stdint.h>
#include <stdio.h>
#include <stdarg.h>
#include <unistd.h>
#include <libmsi.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_OPEN_FAILED 110
#define ERROR_PCW_PCP_DOESNT_EXIST 0xC00E5101
#define ERROR_PCW_PCP_BAD_FORMAT 0xC00E5102

/* A path as UTF-8 with '/' for each '\'. */
static gchar *unix_path(const gunichar2 *path)
{
    gchar *text = g_utf16_to_utf8(path, -1, NULL, NULL, NULL);
    g_strdelimit(text, "\\", '/');
    return text;
}

static void log_line(FILE *log, const char *format, ...)
{
    va_list args;

    va_start(args, format);
    vfprintf(log, format, args);
    va_end(args);
    fputc('\n', log);
}

/* Runs a SELECT, with one string parameter where value is not NULL, and returns its query. */
static LibmsiQuery *select_rows(LibmsiDatabase *database, const char *sql, const char *value)
{
    LibmsiQuery *query = libmsi_query_new(database, sql, NULL);
    LibmsiRecord *parameter = NULL;

    if (query && value)
    {
        parameter = libmsi_record_new(1);
        libmsi_record_set_string(parameter, 1, value);
    }
    if (query && !libmsi_query_execute(query, parameter, NULL))
        g_clear_object(&query);
    if (parameter)
        g_object_unref(parameter);
    return query;
}

/* The first field of a SELECT's first row, NULL when it has none. */
static gchar *select_string(LibmsiDatabase *database, const char *sql, const char *value)
{
    LibmsiQuery *query = select_rows(database, sql, value);
    LibmsiRecord *row = query ? libmsi_query_fetch(query, NULL) : NULL;
    gchar *field = row ? libmsi_record_get_string(row, 1) : NULL;

    g_clear_object(&row);
    g_clear_object(&query);
    return field;
}

/* The image's MsiPath with '/' for each '\', checked to exist; NULL and a log line otherwise. */
static gchar *image_path(FILE *log, const char *table, const char *name, gchar *msiPath)
{
    g_strdelimit(msiPath, "\\", '/');
    if (g_file_test(msiPath, G_FILE_TEST_EXISTS))
        return msiPath;
    log_line(log, "ERROR: %s image '%s' MsiPath %s does not exist", table, name, msiPath);
    g_free(msiPath);
    return NULL;
}

static uint32_t create_patch(FILE *log, LibmsiDatabase *database, const char *patchPath)
{
    LibmsiQuery *targets;
    LibmsiRecord *row;
    GString *patch = g_string_new("");
    gchar *guid = select_string(database, "SELECT `Value` FROM `Properties` WHERE `Name` = 'PatchGUID'", NULL);
    uint32_t result = ERROR_SUCCESS;

    if (guid)
        g_string_append_printf(patch, "PatchGUID %s\n", guid);
    else
    {
        log_line(log, "ERROR: the Properties table has no PatchGUID");
        result = ERROR_PCW_PCP_BAD_FORMAT;
    }
    g_free(guid);

    targets = select_rows(database, "SELECT `Target`, `MsiPath`, `Upgraded` FROM `TargetImages` ORDER BY `Order`", NULL);
    if (!targets)
    {
        log_line(log, "ERROR: the TargetImages table can't be read");
        result = ERROR_PCW_PCP_BAD_FORMAT;
    }
    while (targets && (row = libmsi_query_fetch(targets, NULL)))
    {
        gchar *target = libmsi_record_get_string(row, 1);
        gchar *targetPath = image_path(log, "Target", target, libmsi_record_get_string(row, 2));
        gchar *upgradedName = libmsi_record_get_string(row, 3);
        gchar *upgradedPath = select_string(database, "SELECT `MsiPath` FROM `UpgradedImages` WHERE `Upgraded` = ?", upgradedName);

        if (upgradedPath)
            upgradedPath = image_path(log, "Upgraded", upgradedName, upgradedPath);
        else
            log_line(log, "ERROR: target image '%s' names upgraded image '%s', which UpgradedImages lacks", target, upgradedName);
        if (targetPath && upgradedPath)
        {
            g_string_append_printf(patch, "Target %s %s\nUpgraded %s %s\n", target, targetPath, upgradedName, upgradedPath);
            log_line(log, "Target image '%s' (%s) patched to upgraded image '%s' (%s)", target, targetPath, upgradedName, upgradedPath);
        }
        else
            result = ERROR_FILE_NOT_FOUND;
        g_free(upgradedPath);
        g_free(upgradedName);
        g_free(targetPath);
        g_free(target);
        g_object_unref(row);
    }
    g_clear_object(&targets);

    if (result == ERROR_SUCCESS && !g_file_set_contents(patchPath, patch->str, patch->len, NULL))
    {
        log_line(log, "ERROR: the patch file %s can't be written", patchPath);
        result = ERROR_OPEN_FAILED;
    }
    g_string_free(patch, TRUE);
    return result;
}

uint32_t UiCreatePatchPackageW(const gunichar2 *pcpPath, const gunichar2 *patchPath, const gunichar2 *logPath,
                               void *statusWindow, const gunichar2 *tempFolder, int removeTempFolderContents)
{
    gchar *pcp = unix_path(pcpPath), *patch = unix_path(patchPath), *logName = unix_path(logPath);
    LibmsiDatabase *database = NULL;
    uint32_t result;
    FILE *log = fopen(logName, "w");

    if (!log)
        result = ERROR_OPEN_FAILED;
    else if (access(pcp, R_OK) != 0)
    {
        log_line(log, "ERROR: the patch creation properties file %s does not exist", pcp);
        result = ERROR_PCW_PCP_DOESNT_EXIST;
    }
    else if (!(database = libmsi_database_new(pcp, LIBMSI_DB_FLAGS_READONLY, NULL, NULL)))
    {
        log_line(log, "ERROR: %s is not a patch creation properties file", pcp);
        result = ERROR_PCW_PCP_BAD_FORMAT;
    }
    else
    {
        log_line(log, "Creating patch %s from %s", patch, pcp);
        result = create_patch(log, database, patch);
        log_line(log, result == ERROR_SUCCESS ? "Patch created successfully" : "Patch creation failed");
        g_object_unref(database);
    }
    if (log)
        fclose(log);
    g_free(pcp);
    g_free(patch);
    g_free(logName);
    return result;
}
