namespace ROVIUtility
{
    /// <summary>
    /// Fixed values of the service.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// How often the config is checked, in ms (every minute).
        /// </summary>
        public const double CONST_FIRSTTIMERINTERVAL = 60000;
    }
}
