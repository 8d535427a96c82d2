/* Stand-in for Windows' user32.dll, which Linux lacks: only SendMessageTimeout, which
   User32Utils binds to. It reports the message to standard error and returns success. */
#include <stdio.h>
#include <stdint.h>

intptr_t SendMessageTimeout(void *hWnd, unsigned int msg, uintptr_t wParam, const char *lParam,
                            unsigned int flags, unsigned int timeout, uintptr_t *result)
{
    fprintf(stderr, "user32: SendMessageTimeout(hwnd 0x%lx, msg 0x%04X, \"%s\", flags %u, %u ms)\n",
            (unsigned long)(uintptr_t)hWnd, msg, lParam ? lParam : "", flags, timeout);
    if (result)
        *result = 0;
    return 1;
}
