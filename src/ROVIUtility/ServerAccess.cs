/*
 * Fetches one headend's guide data over HTTP and turns it into EPG.xml in three steps that must
 * run in order on the same instance. Start_Click stores the response body in jsonText,
 * CallJSONChannelParser turns that text into channels, and SaveEPGXmlFile writes channels out.
 * Each step reads only the field the step before it filled, and every setting comes from
 * RoviSession, so the config must be loaded before Start_Click.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace ROVIUtility
{
    /// <summary>
    /// Downloads the guide data for the configured headend, parses its channel list and saves EPG.xml.
    /// </summary>
    public class ServerAccess
    {
        private string jsonText;
        private List<Channel> channels;

        /// <summary>
        /// Downloads the channel list (JSON) of RoviSession's Country, DeviceType and HeadEndId;
        /// a failed request throws.
        /// </summary>
        public void Start_Click()
        {
            // Each value is percent-escaped so spaces or ampersands can't break the query; Country
            // "US", DeviceType "STB" and HeadEndId "LA002" give a URL ending in
            // ?country=US&devicetype=STB&headendid=LA002.
            string url = RoviSession.ServerUrl + "?country=" + Uri.EscapeDataString(RoviSession.Country)
                + "&devicetype=" + Uri.EscapeDataString(RoviSession.DeviceType)
                + "&headendid=" + Uri.EscapeDataString(RoviSession.HeadEndId);
            Logs.WriteDebugLog("ServerAccess::Start_Click::" + url, DebugLogType.Error);
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // A non-success status, such as 404 for an unknown lineup, throws WebException and
                // leaves jsonText as it was.
                jsonText = client.DownloadString(url);
            }
        }

        /// <summary>
        /// Parses the downloaded channel list.
        /// </summary>
        public void CallJSONChannelParser()
        {
            // JavaScriptSerializer fills Channel and Program by matching JSON property names to
            // their public properties.
            channels = new JavaScriptSerializer().Deserialize<List<Channel>>(jsonText);
            Logs.WriteDebugLog("ServerAccess::CallJSONChannelParser::Channels : -" + channels.Count, DebugLogType.Error);
        }

        /// <summary>
        /// Writes the parsed channels to EPG.xml under FileLocationPath (beside the exe when relative).
        /// </summary>
        public void SaveEPGXmlFile()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RoviSession.FileLocationPath);
            // CreateDirectory does nothing when the folder already exists, so a repeat save just
            // overwrites EPG.xml.
            Directory.CreateDirectory(folder);
            new XElement("EPG",
                new XAttribute("Country", RoviSession.Country),
                new XAttribute("DeviceType", RoviSession.DeviceType),
                new XAttribute("HeadEndId", RoviSession.HeadEndId),
                channels.Select(channel => new XElement("Channel",
                    new XAttribute("Number", channel.Number),
                    new XAttribute("Name", channel.Name),
                    channel.Programs.Select(program => new XElement("Program",
                        new XAttribute("Start", program.Start),
                        new XAttribute("Minutes", program.Minutes),
                        new XAttribute("Title", program.Title))))))
                .Save(Path.Combine(folder, "EPG.xml"));
            Logs.WriteDebugLog("ServerAccess::SaveEPGXmlFile::" + folder, DebugLogType.Error);
        }

        private class Channel
        {
            public string Number { get; set; }
            public string Name { get; set; }
            public List<Program> Programs { get; set; }
        }

        private class Program
        {
            public string Start { get; set; }
            public int Minutes { get; set; }
            public string Title { get; set; }
        }
    }
}
