// Stand-in for the guide-data web service, which can't be had here: it serves the channel
// lists of lineups.json on 127.0.0.1: a GET whose country, devicetype and headendid match a
// lineup gets its Channels, anything else 404.
// Usage: mono ListingsServer.exe <prefix> <lineups.json>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

public static class ListingsServer
{
    public static void Main(string[] args)
    {
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        List<Dictionary<string, object>> lineups = serializer.Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(args[1]));
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(args[0]);
        listener.Start();
        Console.WriteLine("ListingsServer listening on " + args[0]);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            var query = context.Request.QueryString;
            Dictionary<string, object> lineup = lineups.FirstOrDefault(l => (string)l["Country"] == query["country"]
                && (string)l["DeviceType"] == query["devicetype"] && (string)l["HeadEndId"] == query["headendid"]);
            byte[] body = Encoding.UTF8.GetBytes(lineup == null ? "Unknown lineup" : serializer.Serialize(lineup["Channels"]));
            context.Response.StatusCode = lineup == null ? 404 : 200;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
