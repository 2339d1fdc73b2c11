/*
 * Stand-in for the report DLL, built into WLEReport.dll beside WLEWebServ.exe. Its licence check
 * always refuses: IsLicensed returns non-zero, whatever the setting, key or date.
 */
int IsLicensed(void)
{
    return 1;
}
