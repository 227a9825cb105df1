namespace TELVANOR
{
    /// <summary>
    /// Set this before any LisenceAPI is constructed, because each instance copies the value once.
    /// </summary>
    public static class LicenseURL
    {
        // the licence server, from appsettings "LicenseURL"
        public static string IP { get; set; }
    }
}
