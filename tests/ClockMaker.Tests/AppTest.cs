using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Widget;
using WeatherReplacement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClockMaker.Tests
{
    // Each test starts on a fresh phone with the app installed, driven through the launcher; the
    // weather and places replacement runs on a free loopback port and the app's settings point at it.
    public abstract class AppTest
    {
        protected static readonly WeatherServer Weather = StartWeather();

        static WeatherServer StartWeather()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new WeatherServer(port);
            server.Start();
            Environment.SetEnvironmentVariable("CLOCKMAKER_WEATHER_URL", server.Url);
            Environment.SetEnvironmentVariable("CLOCKMAKER_PLACES_URL", server.Url);
            return server;
        }

        protected AppTest()
        {
            Weather.Now = () => DateTime.Now;
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
            Launcher.Boot();
            ConfigActivity.ObjYahooWeatherClass = null;
            ConfigActivity.SelectedTag = -1;
        }

        // Launcher commands as a user types them; returns what the launcher printed.
        protected static string Do(params string[] lines)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                foreach (var line in lines) Launcher.Command(line);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.DoesNotContain("app error", output.ToString());
            Assert.DoesNotContain("nothing on screen shows", output.ToString());
            return output.ToString();
        }

        protected static ISharedPreferences Prefs => Device.AppContext.GetSharedPreferences(MyWidget.WidgetPref, 0);

        // A widget placed and its city set.
        protected static void PlaceWithCity(string city = "Paris") => Do("add", "type " + city, "key enter", "tap Set City");

        // The editor opened on widget 1, the help overlay already seen.
        protected static string OpenEditor()
        {
            Prefs.Edit().PutBoolean("FAQ_1", false).Commit();
            return Do("tap-widget 1", "screen");
        }

        protected static void SaveLayout(params SaveSettings[] items) =>
            Prefs.Edit().PutString(MyWidget.WidgetText + 1, ServiceStack.Text.JsonSerializer.SerializeToString(items.ToList())).Commit();

        protected static List<SaveSettings> Saved(string key = MyWidget.WidgetText) =>
            ServiceStack.Text.JsonSerializer.DeserializeFromString<List<SaveSettings>>(Prefs.GetString(key + 1, null));

        // The texts drawn on widget 1's picture.
        protected static List<Drawn> Face(int id = 1) =>
            ((ImageView)Device.Widgets.Widgets[id].Root.FindViewById(Resource.Id.iVBitmap1)).Bitmap.Drawn.Where(d => d.Kind == "text").ToList();

        // A value of now, or of the minute before when the clock turned meanwhile.
        protected static string[] Now(Func<DateTime, string> format) =>
            new[] { format(DateTime.Now), format(DateTime.Now.AddMinutes(-1)) };

        internal static Settings Element(int tag) => Pannel().Settings.Single(s => s.Tag == tag);

        internal static Pannel Pannel() =>
            (Pannel)typeof(ConfigActivity).GetField("_pannel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Device.Top);

        protected static void SetStatic(Type type, string field, object value) =>
            type.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, value);
    }
}
