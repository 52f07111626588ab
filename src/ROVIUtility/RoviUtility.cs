using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace ROVIUtility
{
    /// <summary>
    /// Reads EPGUIConfig.xml into RoviSession and works out the update schedule.
    /// </summary>
    public static class RoviUtility
    {
        /// <summary>
        /// EPGUIConfig.xml beside the exe.
        /// </summary>
        public static string GetConfigFilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EPGUIConfig.xml"); }
        }

        /// <summary>
        /// Sets RoviSession's settings from the children of ServerAccess in EPGUIConfig.xml;
        /// a missing element leaves null.
        /// </summary>
        public static void ReadEPGConfigFile()
        {
            Logs.WriteDebugLog("RoviUtility::ReadEPGConfigFile", DebugLogType.Error);
            XmlDocument document = new XmlDocument();
            document.Load(GetConfigFilePath);
            XmlNode serverAccess = document.SelectSingleNode("/EPGUIConfig/ServerAccess");
            RoviSession.ServerUrl = ReadValue(serverAccess, "ServerUrl");
            RoviSession.Country = ReadValue(serverAccess, "Country");
            RoviSession.DeviceType = ReadValue(serverAccess, "DeviceType");
            RoviSession.HeadEndId = ReadValue(serverAccess, "HeadEndId");
            RoviSession.FileLocationPath = ReadValue(serverAccess, "FileLocationPath");
            RoviSession.UpdateInterval = ReadValue(serverAccess, "UpdateInterval");

            // "N" stops the updates, so the next number read is a change even if it equals the old one.
            if (RoviSession.UpdateInterval != null && RoviSession.UpdateInterval.Contains("N"))
                RoviSession.TimerInterval = 0;
        }

        private static string ReadValue(XmlNode serverAccess, string name)
        {
            return serverAccess?[name]?.InnerText;
        }

        /// <summary>
        /// Sets TimerInterval from UpdateInterval, a number of hours; IsTimerChanged tells whether
        /// it changed, and StartTime is when the new schedule began.
        /// </summary>
        public static void SetTimerInterval()
        {
            Logs.WriteDebugLog("RoviUtility::SetTimerInterval::" + RoviSession.UpdateInterval, DebugLogType.Error);
            double interval = double.Parse(RoviSession.UpdateInterval, CultureInfo.InvariantCulture) * 3600000;
            RoviSession.IsTimerChanged = interval != RoviSession.TimerInterval;
            if (RoviSession.IsTimerChanged)
            {
                RoviSession.TimerInterval = interval;
                RoviSession.StartTime = DateTime.Now;
            }
        }
    }
}
