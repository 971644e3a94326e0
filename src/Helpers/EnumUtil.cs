namespace Backend.Helpers
{
    /// <summary>
    /// Enums for monitored hosts.
    /// </summary>
    public static class EnumUtil
    {
        public enum HostType { Linux, Windows }

        public enum WindowsHostPortState { Ok, Fail }
    }
}
