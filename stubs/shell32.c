/* Stand-in for the Windows shell's shell32.dll: SHChangeNotify alone, which reports the event on stderr. */
#include <stdio.h>

void SHChangeNotify(int eventID, unsigned int flags, void *item1, void *item2)
{
    fprintf(stderr, "SHChangeNotify: event 0x%08X, flags %u\n", (unsigned int)eventID, flags);
}
