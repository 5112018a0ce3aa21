namespace Obratia.Outrun.Utilities
{
    /// <summary>
    /// Where the GUI finds the local servers (ports as strings, as ClusterConnection.Connect takes them).
    /// </summary>
    public static class AppDefines
    {
        public const string LocalHostAddress = "127.0.0.1";
        public const string EpisodeNodePort = "40410";
        public const string EpisodeClientProxyAdminPort = "40411";
        public const string EpisodeApphelperPort = "40413";

        /// <summary>The cluster protocol version this GUI speaks; a cluster must report the same.</summary>
        public const int TspVersion = 6;
    }
}
