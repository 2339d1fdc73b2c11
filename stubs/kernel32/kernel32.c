/*
 * Stand-in for the parts of Windows' kernel32 that the service calls, built into libkernel32.so
 * beside WLEWebServ.exe, where Mono's DllImport("kernel32") finds it.
 * GetPrivateProfileString reads an ini file; LoadLibrary, GetProcAddress and FreeLibrary hand
 * on to dlopen, dlsym and dlclose.
 */
#include <ctype.h>
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;

    while (isspace((unsigned char)*s))
    {
        s++;
    }
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
    {
        *--end = '\0';
    }
    return s;
}

/* Copies the value of key in section into retVal; the default when the file, section or key is
 * missing. Section and key are compared without case. Returns the length copied. */
unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *retVal, unsigned int size, const char *filePath)
{
    char line[4096];
    const char *value = def ? def : "";
    char found[4096];
    int inSection = 0;
    size_t length;
    FILE *file = fopen(filePath, "r");

    if (file != NULL)
    {
        while (fgets(line, sizeof(line), file) != NULL)
        {
            char *text = trim(line);
            char *equals;

            if (*text == '[')
            {
                char *close = strchr(text, ']');
                if (close != NULL)
                {
                    *close = '\0';
                }
                inSection = strcasecmp(trim(text + 1), section) == 0;
            }
            else if (inSection && *text != ';' && (equals = strchr(text, '=')) != NULL)
            {
                *equals = '\0';
                if (strcasecmp(trim(text), key) == 0)
                {
                    strcpy(found, trim(equals + 1));
                    value = found;
                    break;
                }
            }
        }
        fclose(file);
    }

    if (size == 0)
    {
        return 0;
    }
    length = strlen(value);
    if (length > size - 1)
    {
        length = size - 1;
    }
    memcpy(retVal, value, length);
    retVal[length] = '\0';
    return (unsigned int)length;
}

void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
