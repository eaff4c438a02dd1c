/*
 * Stand-in for the two KERNEL32 profile calls that FENVAVEL/src/IniFile.cs P/Invokes
 * (GetPrivateProfileStringA, WritePrivateProfileStringA): they read and write a key of an ini
 * file. Mono finds it as libKERNEL32.so beside the assembly. As on Windows, section and key names
 * match in any case, and '\' separates folders in the file name.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *text)
{
    char *end;
    while (isspace((unsigned char)*text)) text++;
    end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1])) *--end = 0;
    return text;
}

static void unix_path(const char *fileName, char *path, size_t size)
{
    snprintf(path, size, "%s", fileName);
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
}

/* Whole file as text, or NULL when it can't be read. */
static char *read_file(const char *fileName)
{
    char path[4096], *text = NULL;
    size_t size = 0;
    FILE *file, *memory;

    unix_path(fileName, path, sizeof path);
    if (!(file = fopen(path, "r"))) return NULL;
    memory = open_memstream(&text, &size);
    for (int c; (c = fgetc(file)) != EOF;) fputc(c, memory);
    fclose(memory);
    fclose(file);
    return text;
}

/* "[name]" of a section line, or NULL for any other line (trimmed in place). */
static char *section_name(char *line)
{
    char *end;
    line = trim(line);
    if (*line != '[' || !(end = strchr(line, ']'))) return NULL;
    *end = 0;
    return trim(line + 1);
}

/* Value of a "key = value" line whose key matches, or NULL (the line is cut in place). */
static char *key_value(char *line, const char *keyName)
{
    char *equals = strchr(line, '=');
    if (!equals) return NULL;
    *equals = 0;
    return strcasecmp(trim(line), keyName) ? NULL : trim(equals + 1);
}

int GetPrivateProfileStringA(const char *sectionName, const char *keyName, const char *defaultValue, char *buffer,
                             int bufferSize, const char *fileName)
{
    char *text = read_file(fileName), *line, *rest, *value = NULL, *section;
    char fallback[1024];
    int inSection = 0, length;

    snprintf(fallback, sizeof fallback, "%s", defaultValue ? defaultValue : "");
    for (rest = text; !value && rest && (line = strsep(&rest, "\n"));) {
        if ((section = section_name(line))) inSection = sectionName && !strcasecmp(section, sectionName);
        else if (inSection && keyName) value = key_value(line, keyName);
    }
    if (!value) value = trim(fallback);
    length = (int)strlen(value);
    if (length > 1 && (value[0] == '"' || value[0] == '\'') && value[length - 1] == value[0]) {
        value[length - 1] = 0;   /* quotes around a value are dropped */
        value++;
        length -= 2;
    }
    if (bufferSize <= 0) length = 0;
    else if (length > bufferSize - 1) length = bufferSize - 1;
    if (bufferSize > 0) {
        memcpy(buffer, value, (size_t)length);
        buffer[length] = 0;
    }
    free(text);
    return length;
}

/* Sets a key (a NULL value deletes it, a NULL key the whole section); the file and section are
   made when missing. Returns 0 on failure. */
int WritePrivateProfileStringA(const char *sectionName, const char *keyName, const char *keyValue,
                               const char *fileName)
{
    char *text = read_file(fileName), *line, *rest, *copy, *section, path[4096];
    char *result = NULL;
    size_t size = 0;
    int inSection = 0, found = 0, done = !keyName || !keyValue, ok;
    FILE *out, *file;

    if (!sectionName) return 0;
    out = open_memstream(&result, &size);
    for (rest = text; rest && (line = strsep(&rest, "\n"));) {
        if (!*line && !rest) break;   /* the file's last newline */
        copy = strdup(line);
        if ((section = section_name(copy))) {
            if (inSection && !done) fprintf(out, "%s=%s\n", keyName, keyValue);
            done |= inSection;
            inSection = !strcasecmp(section, sectionName);
            found |= inSection;
        } else if (inSection && keyName && key_value(copy, keyName)) {
            if (!done) fprintf(out, "%s=%s\n", keyName, keyValue);
            done = 1;
            free(copy);
            continue;
        }
        free(copy);
        if (!(inSection && !keyName)) fprintf(out, "%s\n", line);
    }
    if (inSection && !done) fprintf(out, "%s=%s\n", keyName, keyValue);
    else if (!found && !done) fprintf(out, "[%s]\n%s=%s\n", sectionName, keyName, keyValue);
    fclose(out);
    free(text);

    unix_path(fileName, path, sizeof path);
    file = fopen(path, "w");
    ok = file && fwrite(result, 1, size, file) == size;
    if (file) ok &= fclose(file) == 0;
    free(result);
    return ok;
}
