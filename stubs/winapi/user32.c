/* Stand-in for the two User32.dll calls of 003 (RegisterWindowMessage, PostMessage), built into libUser32.so. */
#include <stdio.h>

/* The same name gives the same message id in 0xC000-0xFFFF in every process. */
int RegisterWindowMessage(const char *name)
{
    unsigned int hash = 2166136261u;
    for (const unsigned char *p = (const unsigned char *)name; p && *p; p++)
        hash = (hash ^ *p) * 16777619u;
    return 0xC000 + (int)(hash % 0x4000);
}

/* There is no window here: the message is written to stderr. */
int PostMessage(int hWnd, int msg, int wParam, int lParam)
{
    fprintf(stderr, "PostMessage %d %d %d %d\n", hWnd, msg, wParam, lParam);
    return 1;
}
