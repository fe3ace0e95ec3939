/* Stand-in for the two Windows calls of Program.Main (kernel32 GetConsoleWindow, user32 ShowWindow),
   which Mono lacks. Mapped by the dllmap lines of src/App.config, for Mono only. There is no console
   window to hide or show here: GetConsoleWindow gives none and ShowWindow does nothing. */
#include <stddef.h>

void *GetConsoleWindow(void) { return NULL; }

int ShowWindow(void *window, int command) { (void)window; (void)command; return 0; }
