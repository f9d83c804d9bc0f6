/* Stand-in for MISDBLoader.dll, the licence check: there is no licence server here, so CheckProduct
   always answers 0 (no licence). No key, setting or date makes it pass. */
#include <windows.h>

__declspec(dllexport) int __stdcall CheckProduct(const wchar_t *pProduct, int iTerminal, const wchar_t *pPath)
{
    (void)pProduct;
    (void)iTerminal;
    (void)pPath;
    return 0;
}
