/* Stand-in for Windows Installer's msi.dll: the functions that the engine's Database, View, Record
 * and MSIHandle import, with Windows Installer's handles and return codes, handing the work on to
 * libmsi. Strings are UTF-8, as Mono passes CharSet.Auto strings here. */
#include <stdint.h>
#include <string.h>
#include <libmsi.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_OPEN_FAILED 110
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_BAD_QUERY_SYNTAX 1615
#define ERROR_FUNCTION_FAILED 1627

/* The MSIDBOPEN_* persist modes that the engine opens with. */
#define MSIDBOPEN_READONLY ((const char *)0)
#define MSIDBOPEN_DIRECT ((const char *)2)

typedef void *MSIHANDLE;

/* Reports whether a libmsi call failed, dropping its error. */
static int failed(int ok, GError *error)
{
    if (error)
        g_error_free(error);
    return !ok;
}

/* Windows separators in the path are read as '/'. */
uint32_t MsiOpenDatabase(const char *path, const char *persist, MSIHANDLE *database)
{
    GError *error = NULL;
    gchar *unixPath;
    guint flags;

    if (persist == MSIDBOPEN_READONLY)
        flags = LIBMSI_DB_FLAGS_READONLY;
    else if (persist == MSIDBOPEN_DIRECT)
        flags = 0;
    else
        return ERROR_INVALID_PARAMETER;
    unixPath = g_strdelimit(g_strdup(path), "\\", '/');
    *database = libmsi_database_new(unixPath, flags, NULL, &error);
    g_free(unixPath);
    return failed(*database != NULL, error) ? ERROR_OPEN_FAILED : ERROR_SUCCESS;
}

uint32_t MsiDatabaseOpenView(MSIHANDLE database, const char *query, MSIHANDLE *view)
{
    GError *error = NULL;

    if (!database)
        return ERROR_INVALID_HANDLE;
    *view = libmsi_query_new(database, query, &error);
    return failed(*view != NULL, error) ? ERROR_BAD_QUERY_SYNTAX : ERROR_SUCCESS;
}

uint32_t MsiViewExecute(MSIHANDLE view, MSIHANDLE record)
{
    GError *error = NULL;

    if (!view)
        return ERROR_INVALID_HANDLE;
    return failed(libmsi_query_execute(view, record, &error), error) ? ERROR_FUNCTION_FAILED : ERROR_SUCCESS;
}

uint32_t MsiViewFetch(MSIHANDLE view, MSIHANDLE *record)
{
    GError *error = NULL;

    if (!view)
        return ERROR_INVALID_HANDLE;
    *record = libmsi_query_fetch(view, &error);
    if (*record)
        return ERROR_SUCCESS;
    return failed(error == NULL, error) ? ERROR_FUNCTION_FAILED : ERROR_NO_MORE_ITEMS;
}

/* As on Windows, *length is the buffer's size in characters on entry and the value's length on
 * return; a buffer too short for the value and its terminator gets ERROR_MORE_DATA. */
uint32_t MsiRecordGetString(MSIHANDLE record, uint32_t field, char *buffer, uint32_t *length)
{
    gchar *value;
    uint32_t size, result = ERROR_SUCCESS;

    if (!record)
        return ERROR_INVALID_HANDLE;
    value = libmsi_record_get_string(record, field);
    size = value ? strlen(value) : 0;
    if (buffer)
    {
        if (size >= *length)
            result = ERROR_MORE_DATA;
        if (*length > 0)
            g_strlcpy(buffer, value ? value : "", *length);
    }
    *length = size;
    g_free(value);
    return result;
}

MSIHANDLE MsiCreateRecord(uint32_t count)
{
    return libmsi_record_new(count);
}

uint32_t MsiRecordSetString(MSIHANDLE record, uint32_t field, const char *value)
{
    if (!record)
        return ERROR_INVALID_HANDLE;
    return libmsi_record_set_string(record, field, value) ? ERROR_SUCCESS : ERROR_INVALID_PARAMETER;
}

uint32_t MsiDatabaseCommit(MSIHANDLE database)
{
    GError *error = NULL;

    if (!database)
        return ERROR_INVALID_HANDLE;
    return failed(libmsi_database_commit(database, &error), error) ? ERROR_FUNCTION_FAILED : ERROR_SUCCESS;
}

uint32_t MsiCloseHandle(MSIHANDLE handle)
{
    if (!handle)
        return ERROR_INVALID_HANDLE;
    g_object_unref(handle);
    return ERROR_SUCCESS;
}
