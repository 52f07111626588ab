/*
 * Tests EPGBroker's schedule and update path by calling its private static timer handlers through
 * reflection. A ListingsServer runs on a background thread at a free loopback port and serves
 * lineups.json from the test folder. The timers, RoviSession and the log and EPG files are shared
 * across tests, so the constructor, which xUnit runs before each test, resets them. Each test
 * writes EPGUIConfig.xml, then runs timerFirst_Elapsed to load it before any timerSecond_Elapsed
 * update.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using ROVIUtility;
using Xunit;
using Timer = System.Timers.Timer;

namespace EPGBrokerService.Tests
{
    public class EPGBrokerTests
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string EPGFile = Path.Combine(Folder, "EPG", "EPG.xml");
        private static readonly string ErrorLog = Path.Combine(Folder, "ErrorLog.txt");
        /// <summary>
        /// Static initializers run in text order, so Folder is set before StartListingsServer uses
        /// it, and the server starts once for the whole class.
        /// </summary>
        private static readonly string ServerUrl = StartListingsServer();

        private class Service : EPGBroker
        {
            public void RunOnStart() { OnStart(null); }
            public void RunOnStop() { OnStop(); }
        }

        public EPGBrokerTests()
        {
            // Zero makes each test's first config read count as a change: "24" gives 86,400,000
            // ms, which differs from 0, so a new schedule is set.
            RoviSession.TimerInterval = 0;
            Timer("timerSecond").Stop();
            // Earlier tests may leave these files; File.Delete ignores a missing file.
            File.Delete(ErrorLog);
            File.Delete(EPGFile);
        }

        private static string StartListingsServer()
        {
            // Port 0 makes the OS pick a free port, which is then released for HttpListener to
            // take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string prefix = "http://127.0.0.1:" + port + "/listings/";
            new Thread(() => ListingsServer.Main(new[] { prefix, Path.Combine(Folder, "lineups.json") })) { IsBackground = true }.Start();
            // Polls for up to ten seconds until the listener accepts a TCP connection, so the
            // first test doesn't race the server's start.
            SpinWait.SpinUntil(() =>
            {
                try { new TcpClient("127.0.0.1", port).Close(); return true; }
                catch (SocketException) { return false; }
            }, 10000);
            return prefix;
        }

        private static void WriteConfig(string interval, string country = "US", string headEndId = "LA002")
        {
            new XElement("EPGUIConfig", new XElement("ServerAccess",
                new XElement("ServerUrl", ServerUrl), new XElement("Country", country),
                new XElement("DeviceType", "STB"), new XElement("HeadEndId", headEndId),
                new XElement("FileLocationPath", "EPG"), new XElement("UpdateInterval", interval)))
                .Save(RoviUtility.GetConfigFilePath);
        }

        private static Timer Timer(string name)
        {
            // The timers are private static fields of EPGBroker, so they are reached by name
            // through reflection.
            return (Timer)typeof(EPGBroker).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        // Calls a timer handler as its timer would, then stops timerFirst, which an update restarts.
        private static void Run(string handler)
        {
            // The two nulls fill the handler's sender and event-argument parameters.
            typeof(EPGBroker).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, null });
            Timer("timerFirst").Stop();
        }

        [Fact]
        public void StartArmsBothTimersAndStopStopsThem()
        {
            WriteConfig("24");
            Service service = new Service();
            service.RunOnStart();
            Assert.True(Timer("timerFirst").Enabled);
            Assert.True(Timer("timerSecond").Enabled);
            Assert.Equal(24 * 3600000.0, Timer("timerSecond").Interval);
            service.RunOnStop();
            Assert.False(Timer("timerFirst").Enabled);
            Assert.False(Timer("timerSecond").Enabled);
        }

        [Fact]
        public void ConfigCheckStopsUpdatesOnNAndResumesOnTheSameNumber()
        {
            WriteConfig("0.5");
            Run("timerFirst_Elapsed");
            Assert.Equal(1800000.0, Timer("timerSecond").Interval);
            WriteConfig("N");
            // "N" zeroes TimerInterval, so the next "0.5" (1,800,000 ms) differs from it and
            // counts as a change, enabling timerSecond again.
            Run("timerFirst_Elapsed");
            Assert.False(Timer("timerSecond").Enabled);
            WriteConfig("0.5");
            Run("timerFirst_Elapsed");
            Assert.True(Timer("timerSecond").Enabled);
        }

        [Fact]
        public void ConfigCheckKeepsTheScheduleWhenTheConfigIsMissingOrNoNumber()
        {
            WriteConfig("2");
            Run("timerFirst_Elapsed");
            File.Delete(RoviUtility.GetConfigFilePath);
            // A missing config must not log an error.
            Run("timerFirst_Elapsed");
            Assert.False(File.Exists(ErrorLog));
            WriteConfig("two");
            // "two" fails to parse as a number; the error is logged and the 2-hour schedule of
            // 7,200,000 ms stays.
            Run("timerFirst_Elapsed");
            Assert.Contains("Service::EPGBroker::EPGBroker", File.ReadAllText(ErrorLog));
            Assert.True(Timer("timerSecond").Enabled);
            Assert.Equal(7200000.0, Timer("timerSecond").Interval);
        }

        [Fact]
        public void UpdateSavesTheConfiguredHeadEndsChannels()
        {
            WriteConfig("5");
            Run("timerFirst_Elapsed");
            Run("timerSecond_Elapsed");
            // Minutes appears as a plain integer, and the channels keep the order the server sent
            // them.
            Assert.Equal("<EPG Country=\"US\" DeviceType=\"STB\" HeadEndId=\"LA002\">"
                + "<Channel Number=\"4\" Name=\"Movies\"><Program Start=\"2026-12-14T20:00:00\" Minutes=\"90\" Title=\"Late Film\" /></Channel>"
                + "<Channel Number=\"7\" Name=\"Kids\"><Program Start=\"2026-12-14T08:00:00\" Minutes=\"30\" Title=\"Cartoon Time\" /></Channel></EPG>",
                XElement.Load(EPGFile).ToString(SaveOptions.DisableFormatting));
        }

        [Theory]
        [InlineData("US", "XX999", "(404)")]
        [InlineData("", "LA002", "Invalid RoviSession.Country")]
        public void UpdateFailureIsLoggedAndSavesNoFile(string country, string headEndId, string error)
        {
            // An unknown headend gets a 404 from ListingsServer, while an empty country is
            // expected to be rejected with the logged message before any save.
            WriteConfig("5", country, headEndId);
            Run("timerFirst_Elapsed");
            Run("timerSecond_Elapsed");
            Assert.Contains(error, File.ReadAllText(ErrorLog));
            Assert.False(File.Exists(EPGFile));
        }
    }
}
