/* Stand-in for the Windows User32.dll calls of Ets3Helper (RegisterWindowMessageA), built as libUser32.so for Mono. */
#include <string.h>

#define MAX_MESSAGES 64
#define NAME_LENGTH 256

static char names[MAX_MESSAGES][NAME_LENGTH];
static unsigned int count = 0;

/* Same name gives the same id; ids start at 0xC000 as on Windows, 0 when the table is full. */
unsigned int RegisterWindowMessageA(const char *name)
{
    unsigned int i;
    if (name == NULL)
        return 0;
    for (i = 0; i < count; i++)
        if (strncmp(names[i], name, NAME_LENGTH - 1) == 0)
            return 0xC000 + i;
    if (count == MAX_MESSAGES)
        return 0;
    strncpy(names[count], name, NAME_LENGTH - 1);
    return 0xC000 + count++;
}
