/*
 * Runs as a Windows service driven by two shared static timers. The first timer periodically
 * rereads a configuration file through RoviUtility and decides whether the second timer runs and
 * with what interval. The second timer does the update: it checks the RoviSession settings, then
 * has ServerAccess run Start_Click, parse channel JSON and save an EPG XML file. OnStart runs the
 * configuration check once straight away, before the first timer's first interval passes. OnStop
 * sets the stopped flag, so an update that is still running does not restart the first timer.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Timers;
using System.Diagnostics;
using ROVIUtility;

namespace EPGBrokerService
{
    public class EPGBroker : ServiceBase
    {
        /// <summary>
        /// Fires every Constants.CONST_FIRSTTIMERINTERVAL milliseconds once started. The second
        /// timer keeps its default interval and stays idle until a configuration check gives it an
        /// interval and starts it.
        /// </summary>
        private static Timer timerFirst = new Timer(Constants.CONST_FIRSTTIMERINTERVAL);
        private static Timer timerSecond = new Timer();
        /// <summary>
        /// Written by OnStart and OnStop and read in the finally block of timerSecond_Elapsed, so a
        /// stopped service does not resume configuration checks.
        /// </summary>
        private static bool stopped;
        IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            // components is only disposed when something assigned it, because it starts as null.
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {  
            ServiceName = "EPGBrokerService";
        }

        public EPGBroker()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// This method contains main process of service . This method starts the service .
        /// </summary>
        public static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new EPGBroker()
            };
            // Run blocks for the life of the service process and dispatches start and stop
            // requests to OnStart and OnStop.
            ServiceBase.Run(ServicesToRun);
        }

        /// <summary>
        /// Process happens when the service starts.
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void OnStart(string[] args)
        {
            // Any exception during start-up is only logged, so the service still reports that it
            // started.
            try
            {
                stopped = false;
                Logs.WriteDebugLog("==================================================================================================", DebugLogType.Error);
                Logs.WriteDebugLog("Service::EPGBroker::OnStart", DebugLogType.Error);

                // The handler ignores its arguments, so passing null applies the configuration at
                // once instead of waiting a full first interval.
                timerFirst_Elapsed(null, null);

                timerFirst.Elapsed += new ElapsedEventHandler(timerFirst_Elapsed);
                timerFirst.Start();

                // The second timer is only subscribed here; timerFirst_Elapsed starts it when the
                // configured interval changes.
                timerSecond.Elapsed += new ElapsedEventHandler(timerSecond_Elapsed);
            }
            catch (Exception ex)
            {
                Logs.WriteErrorLog("Service::EPGBroker::OnStart " + ex.Message,ErrorLogType.Error);
            }
        }

        /// <summary>
        /// Reads the ServerAccess parameters from the EPGUIConfig.xml file and sets up the update timer.
        /// </summary>        
        private static void timerFirst_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Logs.WriteDebugLog("Service::EPGBroker::timerFirst_Elapsed", DebugLogType.Error);

                // With no configuration file, the method returns and leaves the second timer as it
                // was; the next tick of the first timer checks again.
                if (!System.IO.File.Exists(RoviUtility.GetConfigFilePath))
                {
                    Logs.WriteDebugLog("Service::EPGBroker::timerFirst_Elapsed::EPGUIConfig.xml file doesnt exist.",DebugLogType.Error);
                    return;
                }

                RoviUtility.ReadEPGConfigFile();
                Logs.WriteDebugLog("Service::EPGBroker::timerFirst_Elapsed::RoviSession.GetServerAccessInstance", DebugLogType.Error);
                ServerAccess serverAccess = RoviSession.GetServerAccessInstance;
                
                // Both values must be present; otherwise the second timer is left untouched and
                // only a log entry is written.
                if (RoviSession.UpdateInterval != null && RoviSession.FileLocationPath != null)
                {
                    Logs.WriteDebugLog("Service::EPGBroker::timerFirst_Elapsed::RoviUtility.SetTimerInterval()", DebugLogType.Error);                    
                    // Any "N" in the configured interval turns off scheduled updates by stopping
                    // the second timer. The first timer keeps running, so a later configuration
                    // can enable updates again.
                    if (RoviSession.UpdateInterval.Contains("N"))
                    {
                        Logs.WriteDebugLog("Service::EPGBroker::timerFirst_Elapsed:: Interval value is 'N'.", DebugLogType.Error);                        
                        timerSecond.Stop();
                    }
                    else
                    {
                        RoviUtility.SetTimerInterval();
                        Logs.WriteDebugLog("Service::EPGBroker::timerFirst_Elapsed::if (RoviSession.IsTimerChanged)"
                                                                            + "RoviSession.IsTimerChanged : -" + RoviSession.IsTimerChanged
                                                                            + "RoviSession.StartTime : -" + RoviSession.StartTime, DebugLogType.Error);
                        // The restart happens only on a change, so an unchanged schedule keeps its
                        // countdown instead of being reset on every tick of the first timer.
                        if (RoviSession.IsTimerChanged == true)
                        {
                            // Stopping, setting the interval and starting again makes the next
                            // update fire one full new interval from now.
                            timerSecond.Stop();                            
                            timerSecond.Interval = RoviSession.TimerInterval;
                            timerSecond.Start();
                        }
                    }
                }
                else
                {
                    Logs.WriteDebugLog("Service::EPGBroker::timerFirst_Elapsed::RoviSession.UpdateInterval or RoviSession.FileLocationPath is null", DebugLogType.Error);
                }
            }
            catch (Exception ex)
            {
                // On failure the second timer keeps its previous state and interval.
                Logs.WriteErrorLog("Service::EPGBroker::EPGBroker " + ex.Message,ErrorLogType.Error);
            }
            finally
            {                
                Logs.WriteDebugLog("==================================================================================================", DebugLogType.Error);
            }
        }

        /// <summary>
        /// Process happens when the service triggered.
        /// </summary>
        private static void timerSecond_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Logs.WriteDebugLog("==================================================================================================", DebugLogType.Error);

                // The interval is recomputed on each update, so the next tick of this timer
                // already uses any changed schedule.
                RoviUtility.SetTimerInterval();
                if (RoviSession.IsTimerChanged == true)
                    timerSecond.Interval = RoviSession.TimerInterval;

                Logs.WriteDebugLog("Service::EPGBroker::timerSecond_Elapsed", DebugLogType.Error);
                // timerFirst is stopped for the whole update so the config check cannot restart or
                // re-time timerSecond while a download is in progress; the finally block starts it
                // again, even when a check below throws, unless the service has stopped.
                timerFirst.Stop();                
                Logs.WriteDebugLog("Service::EPGBroker::timerSecond_Elapsed::RoviSession.GetServerAccessInstance", DebugLogType.Error);
                ServerAccess serverAccess = RoviSession.GetServerAccessInstance;
                
                //Need to check null value.
                if (string.IsNullOrEmpty(RoviSession.Country)) throw new Exception("Invalid RoviSession.Country");
                if (string.IsNullOrEmpty(RoviSession.DeviceType)) throw new Exception("Invalid RoviSession.DeviceType");
                if (string.IsNullOrEmpty(RoviSession.FileLocationPath)) throw new Exception("Invalid RoviSession.FileLocationPath");
                if (string.IsNullOrEmpty(RoviSession.HeadEndId)) throw new Exception("Invalid RoviSession.HeadEndId");

                Logs.WriteDebugLog("Service::EPGBroker::timerSecond_Elapsed::serverAccess.Start_Click()", DebugLogType.Error);
                // Reached only when all four settings above are non-empty. The three ServerAccess
                // calls run in this order, and an exception from any of them skips the later ones
                // and is logged by the catch; the next attempt waits for the next tick of this
                // timer.
                serverAccess.Start_Click();

                Logs.WriteDebugLog("Service::EPGBroker::timerSecond_Elapsed::serverAccess.CallJSONChannelParser()", DebugLogType.Error);
                serverAccess.CallJSONChannelParser();

                Logs.WriteDebugLog("Service::EPGBroker::timerSecond_Elapsed::serverAccess.SaveEPGXmlFile()", DebugLogType.Error);
                serverAccess.SaveEPGXmlFile();                

                Logs.WriteDebugLog("Service::EPGBroker::timerSecond_Elapsed::End", DebugLogType.Error);
            }
            catch (Exception ex)
            {
                Logs.WriteErrorLog("Service::EPGBroker::EPGBroker " + ex.Message, ErrorLogType.Error);
            }
            finally
            {
                Logs.WriteDebugLog("Service::EPGBroker::timerSecond_Elapsed::timerFirst.Start()", DebugLogType.Error);
                // Once OnStop has run, the first timer is left stopped.
                if (!stopped) timerFirst.Start();
                Logs.WriteDebugLog("==================================================================================================", DebugLogType.Error);
            }
        }

        /// <summary>
        /// Process happens when the service stopped.
        /// </summary>
        protected override void OnStop()
        {
            // The flag is set before the timers are stopped, so an update handler that is still
            // running sees it in its finally block and does not start the first timer again.
            stopped = true;
            timerFirst.Stop();
            timerSecond.Stop();
        }
    }
}
