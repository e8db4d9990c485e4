/*
 * Lists Windows service short names, such as Spooler or wuauserv, as enum members. They are split
 * into an advanced set and a basic set, and each member is spelled exactly as the service's own
 * name.
 */
namespace GameBoosterLib.WindowsService
{
    public enum AdvancedServiceList
    {
        AppReadiness,
        BTAGService,
        BthAvctpSvc,
        CDPSvc,
        ClipSvc,
        DeviceAssociationService,
        bthserv,
        DeviceInstall,
        dmwappushservice,
        DsmSvc,
        DusmSvc,
        LanmanServer,
        LanmanWorkstation,
        lfsvc,
        LicenseManager,
        RasMan,
        SSDPSRV,
        Themes,
        TokenBroker,
        wlidsvc,
        WpnService,
        cbdhsvc,
        CDPUserSvc,
        WpnUserService
    }

    public enum BasicServiceList
    {
        defragsvc,
        DiagTrack,
        StorSvc,
        DoSvc,
        DPS,
        PcaSvc,
        ShellHWDetection,
        SmsRouter,
        Spooler,
        SstpSvc,
        SysMain,
        TrkWks,
        wuauserv,
        UsoSvc,
        VaultSvc,
        WarpJitSvc,
        WSearch,
        OneSyncSvc,
    }
}
