/* Stand-in for the Tolk screen-reader library (Tolk.dll). No screen reader runs here, so every
   text the mod speaks is written as one UTF-8 line: to the file named by the environment variable
   TOLK_OUTPUT when it is set, else to standard output. Line breaks inside a text become spaces. */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static FILE *output;

void Tolk_Load(void)
{
    const char *path = getenv("TOLK_OUTPUT");
    output = path != NULL && *path != '\0' ? fopen(path, "a") : NULL;
    if (output == NULL) output = stdout;
}

void Tolk_Unload(void)
{
    if (output != NULL && output != stdout) fclose(output);
    output = NULL;
}

bool Tolk_IsLoaded(void)
{
    return output != NULL;
}

/* There is no screen reader to name. */
const uint16_t *Tolk_DetectScreenReader(void)
{
    return NULL;
}

/* text is UTF-16, as Mono marshals CharSet.Unicode. */
bool Tolk_Output(const uint16_t *text, bool interrupt)
{
    (void)interrupt;
    if (output == NULL || text == NULL) return false;
    for (const uint16_t *p = text; *p != 0; p++)
    {
        uint32_t c = *p;
        if (c >= 0xD800 && c < 0xDC00 && p[1] >= 0xDC00 && p[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++p - 0xDC00);
        if (c == '\n' || c == '\r') c = ' ';
        if (c < 0x80) fputc((int)c, output);
        else if (c < 0x800) { fputc(0xC0 | (c >> 6), output); fputc(0x80 | (c & 0x3F), output); }
        else if (c < 0x10000)
        {
            fputc(0xE0 | (c >> 12), output); fputc(0x80 | ((c >> 6) & 0x3F), output);
            fputc(0x80 | (c & 0x3F), output);
        }
        else
        {
            fputc(0xF0 | (c >> 18), output); fputc(0x80 | ((c >> 12) & 0x3F), output);
            fputc(0x80 | ((c >> 6) & 0x3F), output); fputc(0x80 | (c & 0x3F), output);
        }
    }
    fputc('\n', output);
    fflush(output);
    return true;
}

bool Tolk_Silence(void)
{
    return output != NULL;
}
