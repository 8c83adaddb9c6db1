/*
 * Checks the rules that the user-level tests rely on, each on a fresh device from AppTest: the
 * word forms for hours, minutes and days, how MyWidget.GetWeather chooses between its cached
 * report and a new fetch, the city form's failure messages, and how the editor keeps and restores
 * the saved layout in preferences. Several tests skip the UI to set up state, writing preferences
 * directly or setting private static fields through SetStatic. Every fetched report comes from the
 * loopback WeatherServer, where Paris reads +5°C and Atlantis is unknown.
 */
using System;
using System.Linq;
using Android.Host;
using Xunit;

namespace ClockMaker.Tests
{
    // The rules, branches and error paths that UserTests' paths rest on.
    public class RuleTests : AppTest
    {
        [Fact]
        public void WordsForHoursMinutesAndDays()
        {
            // Each pair is a count and a language index (0 English, 1 Russian, 2 German); hours
            // are padded to two digits, and Russian picks its form from the last digit, so 1 and
            // 21 give "час", 3 and 22 give "часа", and 11 gives "часов".
            Assert.Equal(new[] { "01 hour", "13 hours", "01 час", "03 часа", "11 часов", "21 час", "22 часа", "01 stunde", "13 stunden" },
                new[] { (1, 0), (13, 0), (1, 1), (3, 1), (11, 1), (21, 1), (22, 1), (1, 2), (13, 2) }.Select(h => MyWidget.GetStrFromHour(h.Item1, h.Item2)));
            Assert.Equal(new[] { "01 minute", "45 minutes", "01 минута", "12 минут", "42 минуты", "51 минута", "01 minute", "30 minuten" },
                new[] { (1, 0), (45, 0), (1, 1), (12, 1), (42, 1), (51, 1), (1, 2), (30, 2) }.Select(m => MyWidget.GetStrFromMin(m.Item1, m.Item2)));
            // Days are not padded. Russian looks at the last two digits, so 111 takes the teen
            // form "дней" while 121 gives "день".
            Assert.Equal(new[] { "1 day", "2 days", "15 дней", "111 дней", "121 день", "364 дня", "5 tag" },
                new[] { (1, 0), (2, 0), (15, 1), (111, 1), (121, 1), (364, 1), (5, 2) }.Select(d => MyWidget.GetStrFromDays(d.Item1, d.Item2)));
        }

        /// <summary>
        /// Stores a city and a minimal serialized report holding only that city and a temperature,
        /// as if a fetch had already succeeded; GetWeather formats its answer from these two
        /// preferences.
        /// </summary>
        static void CacheWeather(string city, string temp) =>
            Prefs.Edit().PutString(MyWidget.LocationString, city).PutString(MyWidget.DeviceLocation, ServiceStack.Text.JsonSerializer.SerializeToString(new WeatherClass
            {
                Query = new WeatherClass.QueryInfo { Results = new WeatherClass.ResultsInfo { Channel = new WeatherClass.ChannelInfo
                {
                    Location = new WeatherClass.LocationInfo { City = city },
                    Item = new WeatherClass.ItemInfo { Condition = new WeatherClass.ConditionInfo { Temp = temp } }
                } } }
            })).Commit();

        [Fact]
        public void TemperatureSign()
        {
            // A refresh time an hour ahead keeps GetWeather on the cache. The sign rule is then
            // visible: positive values gain "+", zero stays bare, and "+2" is not doubled.
            SetStatic(typeof(MyWidget), "_dtUpd", DateTime.Now.AddMinutes(60));
            Assert.Equal(new[] { "+5°C", "-3°C", "0°C", "+2°C" }, new[] { "5", "-3", "0", "+2" }.Select(t =>
            {
                CacheWeather("Paris", t);
                return MyWidget.GetWeather(Prefs);
            }));
        }

        [Fact]
        public void GetWeatherReadsHourlyOrWhenForced()
        {
            SetStatic(typeof(MyWidget), "_dtUpd", DateTime.Now.AddMinutes(60));
            CacheWeather("Paris", "9");
            Assert.Equal("+9°C", MyWidget.GetWeather(Prefs));
            // A forced call fetches Paris from the server (5) and caches it, so the next unforced
            // call shows +5 rather than the 9 written before.
            Assert.Equal("Update. Paris: +5°C", MyWidget.GetWeather(Prefs, true));
            Assert.Equal("+5°C", MyWidget.GetWeather(Prefs));
            CacheWeather("Atlantis", "9");
            // Atlantis gets no report, so the forced fetch fails and the cached 9 is left in
            // place.
            Assert.Equal("Can't connect to server, try again!", MyWidget.GetWeather(Prefs, true));
            SetStatic(typeof(MyWidget), "_dtUpd", DateTime.Now.AddMinutes(-1));
            // With the refresh time past, the unforced call fetches again; Atlantis still fails,
            // and the cached +9 is returned instead of an error.
            Assert.Equal("+9°C", MyWidget.GetWeather(Prefs));
        }

        [Fact]
        public void ACityIsAcceptedOnlyWithTodaysReport()
        {
            // The server dates its reports a year back, so the form refuses the city: no location
            // is stored and Set City stays disabled.
            Weather.Now = () => DateTime.Now.AddYears(-1);
            Assert.Contains("toast: \"Unable to process at this moment!!!\"", Do("add", "type Paris", "key enter"));
            Assert.Contains("\"Set City\" disabled", Do("screen"));
            Assert.Null(Prefs.GetString(MyWidget.LocationString, null));
        }

        [Fact]
        public void OfflineTheFormSaysSo()
        {
            // Placing, typing and pressing Enter each give a different offline toast; note the
            // differing counts of exclamation marks.
            Do("offline");
            Assert.Contains("toast: \"Please open internet connection!!!\"", Do("add"));
            Assert.Contains("toast: \"You have no internet connection!!!\"", Do("type Par"));
            Assert.Contains("toast: \"You have no internet connection!\"", Do("key enter"));
        }

        [Fact]
        public void TheEditorParksTheSavedLayoutUntilItLeaves()
        {
            PlaceWithCity();
            var layout = Prefs.GetString(MyWidget.WidgetText + 1, null);
            // Opening the editor moves the layout from WidgetText to WidgetText_old, and finishing
            // without saving moves it back.
            OpenEditor();
            Assert.Null(Prefs.GetString(MyWidget.WidgetText + 1, null));
            Assert.Equal(layout, Prefs.GetString(MyWidget.WidgetText_old + 1, null));
            Device.Run(() => Device.Top.Finish());
            Assert.Equal(layout, Prefs.GetString(MyWidget.WidgetText + 1, null));
            Assert.Null(Prefs.GetString(MyWidget.WidgetText_old + 1, null));
            OpenEditor();
            // Saving writes the new two-element layout (the time plus Days), while the parked copy
            // under WidgetText_old is left unchanged.
            Do("tap +", "tap Days", "tap ✔", "tap V", "tap Save");
            Assert.Equal(2, Saved().Count);
            Assert.Equal(layout, Prefs.GetString(MyWidget.WidgetText_old + 1, null));
        }

        [Fact]
        public void ANewElementTakesTheFirstFreeNumber()
        {
            PlaceWithCity();
            // Tags 0 and 2 are taken, so the new Days element (type 9) gets tag 1, the lowest
            // unused number.
            SaveLayout(new SaveSettings { Tag = 0 }, new SaveSettings { Tag = 2 });
            OpenEditor();
            Do("tap +", "tap Days");
            Assert.Equal(9, Element(1).Type);
        }

        [Fact]
        public void TheHelpOverlayIsShownOncePerWidget()
        {
            PlaceWithCity();
            Do("add");
            // Only widget 1's FAQ flag is set to seen, so widget 1 skips the overlay while widget
            // 2 still shows it.
            Prefs.Edit().PutBoolean("FAQ_1", false).Commit();
            Assert.DoesNotContain("Long press to change location", Do("tap-widget 1", "screen"));
            Assert.Contains("Long press to change location", Do("back", "dialog yes", "tap-widget 2", "screen"));
        }
    }
}
