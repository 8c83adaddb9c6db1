// Replacement for the two web services ClockMaker calls: the YQL weather query and the places
// autocomplete. A small HTTP server on 127.0.0.1 answering from places.csv beside it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WeatherReplacement
{
    public class WeatherServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly List<string[]> _places;

        // The time the reports are built at.
        public Func<DateTime> Now = () => DateTime.Now;

        public WeatherServer(int port, string dataFile = null)
        {
            _places = File.ReadAllLines(dataFile ?? Path.Combine(AppContext.BaseDirectory, "places.csv"))
                .Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Split(',')).ToList();
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
        }

        public string Url { get; }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    Answer(context);
                }
            });
        }

        void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            var query = context.Request.QueryString;
            string body;
            if (path == "/v1/public/yql") body = Weather(query["q"] ?? "");
            else if (path == "/maps/api/place/autocomplete/json") body = Predictions(query["input"] ?? "");
            else
            {
                context.Response.StatusCode = 404;
                body = "{}";
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static string Words(string text) => Regex.Replace(text.Replace(",", " ").Trim().ToLowerInvariant(), @"\s+", " ");

        // "select * from weather.forecast where woeid in (select woeid from geo.places(1) where text='PLACE') and u='c'"
        public string Weather(string q)
        {
            // Only the text='…' value and u='c' are read from the query, and a place matches only
            // when that text equals its city, city and country, or city, region and country,
            // ignoring case, commas and extra spaces; YQL evaluates the whole statement.
            var text = Words(Regex.Match(q, @"text='([^']*)'").Groups[1].Value);
            var celsius = Regex.IsMatch(q, @"u='c'", RegexOptions.IgnoreCase);
            var p = _places.FirstOrDefault(r => text == Words(r[0]) || text == Words(r[0] + " " + r[2]) || text == Words(r[0] + " " + r[1] + " " + r[2]));
            var now = Now();
            object results = null;
            if (p != null)
            {
                var temp = int.Parse(p[5], CultureInfo.InvariantCulture);
                results = new
                {
                    channel = new
                    {
                        units = new { temperature = celsius ? "C" : "F" },
                        lastBuildDate = now.ToString("ddd, dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture) + " " + Zone(now),
                        location = new { city = p[0], country = p[2], region = p[1] },
                        item = new { lat = p[3], @long = p[4], condition = new { temp = (celsius ? temp : temp * 9 / 5 + 32).ToString(CultureInfo.InvariantCulture) } }
                    }
                };
            }
            return JsonSerializer.Serialize(new
            {
                query = new { count = p == null ? 0 : 1, created = now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture), lang = "en-US", results }
            });
        }

        static string Zone(DateTime now)
        {
            var offset = TimeZoneInfo.Local.GetUtcOffset(now);
            return offset == TimeSpan.Zero ? "UTC" : "UTC" + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm");
        }

        /// <summary>
        /// Suggestions here are plain prefix matches on the city name, each carrying only a
        /// description, and every parameter but input is ignored, whereas Google's autocomplete
        /// service needs a key and returns further fields such as place_id.
        /// </summary>
        public string Predictions(string input)
        {
            var found = input.Length == 0 ? new List<string[]>()
                : _places.Where(r => r[0].StartsWith(input, StringComparison.OrdinalIgnoreCase)).ToList();
            return JsonSerializer.Serialize(new
            {
                predictions = found.Select(r => new { description = r[0] + ", " + r[2] }),
                status = found.Count == 0 ? "ZERO_RESULTS" : "OK"
            });
        }

        public void Dispose() => _listener.Close();

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            using (var server = new WeatherServer(port, args.Length > 1 ? args[1] : null))
            {
                server.Start();
                Console.WriteLine("weather and places replacement on " + server.Url);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
