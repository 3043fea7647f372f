/* Stand-in for the one kernel32 function INIParser calls, GetPrivateProfileString, so that
 * Mono finds it as libkernel32.so. Section and key match ignoring case; a missing file, section
 * or key gives the default; the value is copied up to size-1 characters and its length returned. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

static int copy_out(const char *value, char *ret, int size)
{
    int n = (int)strlen(value);
    if (size <= 0) return 0;
    if (n > size - 1) n = size - 1;
    memcpy(ret, value, n);
    ret[n] = '\0';
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char line[4096];
    int in_section = 0;
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!def) def = "";
    if (!f) return copy_out(def, ret, size);
    while (fgets(line, sizeof line, f))
    {
        char *s = trim(line), *eq;
        if (*s == '[')
        {
            char *close = strchr(s, ']');
            if (close) *close = '\0';
            in_section = strcasecmp(trim(s + 1), section) == 0;
        }
        else if (in_section && (eq = strchr(s, '=')) != NULL)
        {
            *eq = '\0';
            if (strcasecmp(trim(s), key) == 0)
            {
                int n = copy_out(trim(eq + 1), ret, size);
                fclose(f);
                return n;
            }
        }
    }
    fclose(f);
    return copy_out(def, ret, size);
}
