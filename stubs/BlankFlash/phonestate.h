/* Part of the blank-flash stand-ins (see qflash.c): reads and writes the phone stand-in's state
 * file, one "key=value" a line, named by the environment variable PHONE_STATE (as for the adb
 * stand-in). Lines it does not change are written back as they were. */
#ifndef PHONESTATE_H
#define PHONESTATE_H

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PS_MAX_LINES 4096
#define PS_LINE 4096

typedef struct
{
    char *lines[PS_MAX_LINES];
    int count;
} phone_state;

static const char *ps_file(void)
{
    const char *file = getenv("PHONE_STATE");
    return file != NULL && *file != '\0' ? file : "phone-state.txt";
}

/* Loads the state file; 0 when it cannot be read. */
static int ps_load(phone_state *ps)
{
    char buf[PS_LINE];
    FILE *f = fopen(ps_file(), "r");
    ps->count = 0;
    if (f == NULL)
        return 0;
    while (ps->count < PS_MAX_LINES && fgets(buf, sizeof buf, f) != NULL)
    {
        buf[strcspn(buf, "\r\n")] = '\0';
        ps->lines[ps->count++] = strdup(buf);
    }
    fclose(f);
    return 1;
}

static int ps_find(const phone_state *ps, const char *key)
{
    size_t n = strlen(key);
    int i;
    for (i = 0; i < ps->count; i++)
        if (strncmp(ps->lines[i], key, n) == 0 && ps->lines[i][n] == '=')
            return i;
    return -1;
}

/* The value of key, or NULL. */
static const char *ps_get(const phone_state *ps, const char *key)
{
    int i = ps_find(ps, key);
    return i < 0 ? NULL : ps->lines[i] + strlen(key) + 1;
}

static void ps_set(phone_state *ps, const char *key, const char *value)
{
    int i = ps_find(ps, key);
    char *line = malloc(strlen(key) + strlen(value) + 2);
    sprintf(line, "%s=%s", key, value);
    if (i >= 0)
    {
        free(ps->lines[i]);
        ps->lines[i] = line;
    }
    else if (ps->count < PS_MAX_LINES)
        ps->lines[ps->count++] = line;
    else
        free(line);
}

/* Writes the state back and frees it; 0 when it cannot be written. */
static int ps_save(phone_state *ps)
{
    int i, ok = 1;
    FILE *f = fopen(ps_file(), "w");
    if (f == NULL)
        ok = 0;
    for (i = 0; i < ps->count; i++)
    {
        if (f != NULL)
            fprintf(f, "%s\n", ps->lines[i]);
        free(ps->lines[i]);
    }
    ps->count = 0;
    if (f != NULL)
        fclose(f);
    return ok;
}

static void ps_free(phone_state *ps)
{
    int i;
    for (i = 0; i < ps->count; i++)
        free(ps->lines[i]);
    ps->count = 0;
}

static int ps_readable(const char *path)
{
    FILE *f;
    if (path == NULL || *path == '\0')
        return 0;
    f = fopen(path, "rb");
    if (f == NULL)
        return 0;
    fclose(f);
    return 1;
}

/* The file name of a path, Windows or POSIX separators. */
static const char *ps_basename(const char *path)
{
    const char *slash = strrchr(path, '/'), *back = strrchr(path, '\\');
    const char *last = slash > back ? slash : back;
    return last != NULL ? last + 1 : path;
}

#endif
