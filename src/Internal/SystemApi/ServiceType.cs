namespace NationalInstruments.Internal.SystemApi // Ignore Spelling: mDns
{
    // Verify codegen before changing numeric values.

    public enum ServiceType : uint
    {
        /// <summary>
        /// mDNS discovery kinds and local services share one numbering.
        /// </summary>
        mDnsNiTcp = 0,
        mDnsNiRealtime = 1,
        mDnsNiSysapi = 2,
        mDnsNiHttp = 3,
        LocalSystem = 4,
        LocalNetInterface = 5,
        LocalTimeKeeper = 6,
        LocalTimeSource = 7,
        mDnsLxi = 8,
        LocalFpga = 9
    }
}
