using System;

namespace ROVIUtility
{
    /// <summary>
    /// The settings read from EPGUIConfig.xml and the schedule in force, shared by the service.
    /// </summary>
    public static class RoviSession
    {
        private static ServerAccess serverAccess;

        public static string ServerUrl { get; set; }
        public static string Country { get; set; }
        public static string DeviceType { get; set; }
        public static string HeadEndId { get; set; }
        public static string FileLocationPath { get; set; }

        /// <summary>Hours between guide updates, or a value containing "N" for none.</summary>
        public static string UpdateInterval { get; set; }

        /// <summary>The update interval in force, in ms.</summary>
        public static double TimerInterval { get; set; }

        /// <summary>Whether the last SetTimerInterval changed TimerInterval.</summary>
        public static bool IsTimerChanged { get; set; }

        /// <summary>When the schedule in force began.</summary>
        public static DateTime StartTime { get; set; }

        /// <summary>The one ServerAccess, made on first use.</summary>
        public static ServerAccess GetServerAccessInstance
        {
            get
            {
                if (serverAccess == null) serverAccess = new ServerAccess();
                return serverAccess;
            }
        }
    }
}
