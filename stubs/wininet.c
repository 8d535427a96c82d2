/* Stand-in for Windows' wininet.dll, which Linux lacks: only InternetSetOption, which
   WinINetUtils binds to. It reports the option to standard error and returns success. */
#include <stdio.h>

int InternetSetOption(void *hInternet, int option, void *buffer, int length)
{
    fprintf(stderr, "wininet: InternetSetOption(option %d)\n", option);
    return 1;
}
