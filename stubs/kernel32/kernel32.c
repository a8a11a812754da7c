/* Stand-in, off Windows, for the two kernel32 calls that IniConfig.IniFile makes:
   GetPrivateProfileString and WritePrivateProfileString, over a plain ini file.
   Built by src/csBindMacSn/csBindMacSn.csproj into libkernel32.so next to the program. */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* The path with each backslash read as '/'; the caller frees it. */
static char *unix_path(const char *path)
{
    char *copy = strdup(path);
    for (char *c = copy; *c; c++)
    {
        if (*c == '\\')
        {
            *c = '/';
        }
    }
    return copy;
}

/* Drops the blanks (and line ends) around s, in place. */
static char *trim(char *s)
{
    while (isspace((unsigned char)*s))
    {
        s++;
    }
    char *end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
    {
        end--;
    }
    *end = '\0';
    return s;
}

/* Whether the trimmed line is the header of section, names compared without regard to case. */
static int is_section(char *line, const char *section)
{
    size_t n = strlen(line);
    if (line[0] != '[' || line[n - 1] != ']')
    {
        return 0;
    }
    line[n - 1] = '\0';
    int same = strcasecmp(trim(line + 1), section) == 0;
    line[n - 1] = ']';
    return same;
}

/* For a trimmed key=value line whose key is key, the trimmed value; else NULL. */
static char *value_of(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    if (eq == NULL)
    {
        return NULL;
    }
    *eq = '\0';
    int same = strcasecmp(trim(line), key) == 0;
    *eq = '=';
    return same ? trim(eq + 1) : NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *retVal, int size, const char *filePath)
{
    char *path = unix_path(filePath);
    FILE *file = fopen(path, "r");
    free(path);
    char *line = NULL, *found = NULL;
    size_t cap = 0;
    int inSection = 0;
    while (file != NULL && found == NULL && getline(&line, &cap, file) >= 0)
    {
        char *text = trim(line);
        if (text[0] == '[')
        {
            inSection = is_section(text, section);
        }
        else if (inSection)
        {
            found = value_of(text, key);
        }
    }
    const char *value = found != NULL ? found : def;
    int count = 0;
    if (size > 0)
    {
        count = (int)strlen(value);
        if (count > size - 1)
        {
            count = size - 1;
        }
        memcpy(retVal, value, count);
        retVal[count] = '\0';
    }
    free(line);
    if (file != NULL)
    {
        fclose(file);
    }
    return count;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *filePath)
{
    char *path = unix_path(filePath);
    FILE *file = fopen(path, "r");
    char *out = NULL, *line = NULL;
    size_t outSize = 0, cap = 0;
    FILE *text = open_memstream(&out, &outSize);
    int inSection = 0, done = 0, blanks = 0;
    while (file != NULL && getline(&line, &cap, file) >= 0)
    {
        char *copy = strdup(line);
        char *trimmed = trim(copy);
        int header = trimmed[0] == '[', skip = 0;
        if (inSection && !done && trimmed[0] == '\0')
        {
            /* Held, so that a key added at the section's end comes before them. */
            blanks++;
            skip = 1;
        }
        else
        {
            if (inSection && !done && header)
            {
                fprintf(text, "%s=%s\n", key, val);
                done = 1;
            }
            for (; blanks > 0; blanks--)
            {
                fputs("\n", text);
            }
            if (inSection && !done && value_of(trimmed, key) != NULL)
            {
                fprintf(text, "%s=%s\n", key, val);
                done = skip = 1;
            }
        }
        if (header)
        {
            inSection = is_section(trimmed, section);
        }
        if (!skip)
        {
            fputs(line, text);
            if (line[strlen(line) - 1] != '\n')
            {
                fputs("\n", text);
            }
        }
        free(copy);
    }
    if (!done && !inSection)
    {
        fprintf(text, "[%s]\n", section);
    }
    if (!done)
    {
        fprintf(text, "%s=%s\n", key, val);
    }
    for (; blanks > 0; blanks--)
    {
        fputs("\n", text);
    }
    fclose(text);
    free(line);
    if (file != NULL)
    {
        fclose(file);
    }
    file = fopen(path, "w");
    free(path);
    long ok = file != NULL && fwrite(out, 1, outSize, file) == outSize;
    if (file != NULL && fclose(file) != 0)
    {
        ok = 0;
    }
    free(out);
    return ok;
}
