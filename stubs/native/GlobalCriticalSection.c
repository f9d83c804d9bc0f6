/* Stand-in for GlobalCriticalSection.dll: one run of ToPC at a time across the machine.
   MyEnterCriticalSection takes the named global mutex (waiting for it) and returns its handle;
   MyLeaveCriticalSection releases and closes it. The name is a zero-terminated UTF-16 string
   (cConversions.sysStringToPointer). */
#include <windows.h>

__declspec(dllexport) int MyEnterCriticalSection(const wchar_t *pName)
{
    wchar_t sName[MAX_PATH] = L"Global\\";
    HANDLE hMutex;

    lstrcpynW(sName + 7, pName, MAX_PATH - 7);
    hMutex = CreateMutexW(NULL, FALSE, sName);
    if (hMutex == NULL)
        return 0;
    if (WaitForSingleObject(hMutex, INFINITE) == WAIT_FAILED)
    {
        CloseHandle(hMutex);
        return 0;
    }
    return (int)(INT_PTR)hMutex;
}

__declspec(dllexport) int MyLeaveCriticalSection(int iHandle)
{
    HANDLE hMutex = (HANDLE)(INT_PTR)iHandle;

    if (hMutex == NULL)
        return 0;
    ReleaseMutex(hMutex);
    CloseHandle(hMutex);
    return 1;
}
