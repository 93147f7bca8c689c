/* Stand-in for the one call the program makes into Windows' user32.dll, which Linux does not
 * have: Program.Main marks the process DPI-aware. Built as libuser32.so next to the program. */
int SetProcessDPIAware(void)
{
	return 1;
}
