/* Stand-in for the two user32 calls in NativeMethods (Windows only has user32). Mono finds it
   beside the assembly as libuser32.dll.so; ReportEngine.csproj builds it with gcc.
   No window system is driven here, so no window is ever minimised (iconic), and a request to
   show a window is taken for any window handle but the null one. */
int IsIconic(void *hWnd)
{
    (void)hWnd;
    return 0;
}

int ShowWindowAsync(void *hWnd, int nCmdShow)
{
    (void)nCmdShow;
    return hWnd != 0;
}
