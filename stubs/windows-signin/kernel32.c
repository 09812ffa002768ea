/*
 * Stands in for: kernel32.dll's CloseHandle, for the logon tokens of advapi32.c (a uid: nothing
 * to close). Built by stubs/webhost/start.sh as libkernel32.so: gcc -shared -fPIC kernel32.c
 */
#include <stdint.h>

int CloseHandle(intptr_t handle)
{
    (void)handle;
    return 1;
}
