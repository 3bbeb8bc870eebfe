/* Stand-in for the one kernel32.dll function the installer calls under Mono (mapped by its
   App.config): there is no console window here, so its handle is NULL and the folder picker opens
   without an owner. */
#include <stddef.h>

void *GetConsoleWindow(void)
{
    return NULL;
}
