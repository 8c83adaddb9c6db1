/*
 * Drives the app through launcher commands exactly as a user would, and checks what the launcher
 * printed, the screen dump, the preferences written and the texts drawn on the widget face. The
 * tests cover the city form, placing and redrawing the clock, each element type on the face, the
 * editor and its help overlay, adding, editing, dragging, saving and abandoning elements, changing
 * the city, locked widgets, temperature refresh and removing widgets. Weather values come from the
 * loopback WeatherServer: Paris +5, Moscow -3, Berlin 0, and Atlantis unknown. Time texts are
 * checked against both the current and the previous minute, in case the clock turns mid-test.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Host;
using Xunit;

namespace ClockMaker.Tests
{
    // One test for each thing a user does with the widget, run as a user runs it.
    public class UserTests : AppTest
    {
        [Fact]
        public void FirstPlacementOpensTheCityForm()
        {
            // A first placement with no city set opens the weather form rather than the editor.
            var screen = Do("add", "screen");
            Assert.Contains("\"Weather settings\"", screen);
            Assert.Contains("AutoCompleteTextView", screen);
            foreach (var label in new[] { "Location : ", "Region : ", "City : ", "Temperature : " })
                Assert.Contains($"\"{label}\"", screen);
            Assert.Contains("\"Set City\" disabled", screen);
            Assert.Contains("\"Cancel\"", screen);
        }

        [Fact]
        public void TypingShowsThePlacesSuggestions()
        {
            Assert.Contains("dropdown: 1. Paris, France  2. Parma, Italy", Do("add", "type Par", "screen"));
            // An adapter count of 1, against Par's two entries, shows that the suggestions follow
            // the latest lookup.
            Do("type Lon", "type ");
            Assert.Equal(1, ((Android.Widget.AutoCompleteTextView)Device.Top.CurrentFocus).Adapter.Count);
        }

        [Fact]
        public void CheckingTheCity()
        {
            // With nothing typed, tapping the disabled Set City does nothing and shows no toast.
            var output = Do("add", "tap Set City", "screen");
            Assert.Contains("nothing happens", output);
            Assert.DoesNotContain("toast", output);
            Assert.Contains("\"Set City\" disabled", output);
            // Atlantis returns a count of 0 from the server, so the check fails.
            Assert.Contains("toast: \"Unable to process at this moment!!!\"", Do("type Atlantis", "key enter"));
            using (var empty = new HttpListener())
            {
                // The weather service answers each request with an empty body: the tries run out.
                empty.Prefixes.Add(Weather.Url + "/v1/public/");
                // HttpListener sends each request to the longest matching prefix, so this listener
                // captures the weather requests and returns empty bodies until it is disposed;
                // requests then go back to the server.
                empty.Start();
                Task.Run(() => { while (empty.IsListening) try { empty.GetContext().Response.Close(); } catch (Exception) { } });
                Assert.Contains("toast: \"Unable to process at this moment!!!\"", Do("type Paris", "key enter"));
            }
            var screen = Do("type Par", "pick 1", "screen");
            Assert.Contains("\"Location : France\"", screen);
            Assert.Contains("\"Region : Ile-de-France\"", screen);
            Assert.Contains("\"City : Paris\"", screen);
            // The form shows the fetched temperature without a "+" and without a space after the
            // colon, unlike the widget face's "+5°C".
            Assert.Contains("\"Temperature :5°C\"", screen);
            Assert.DoesNotContain("disabled", screen);
        }

        [Fact]
        public void SetCityPlacesTheTime()
        {
            var output = Do("add", "type Paris", "key enter", "tap Set City", "widgets");
            Assert.Contains("ConfigActivity closed, result Ok", output);
            Assert.Contains("editable, click opens ConfigActivity", output);
            // The only text on the face is the current time, and the saved layout holds that
            // single element as type 3.
            Assert.Contains(Face().Single().Text, Now(t => t.ToString("HH:mm")));
            Assert.Contains("Paris", Prefs.GetString(MyWidget.DeviceLocation, null));
            Assert.Equal(3, Saved().Single().Type);

            Launcher.Boot();
            // Cancel on a first placement removes the widget it was opened for.
            output = Do("add", "tap Cancel");
            Assert.Contains("result Canceled", output);
            Assert.Contains("widget 1 removed", output);

            Launcher.Boot();
            // A failed check on Atlantis does not discard Paris, which was accepted just before,
            // so Set City still works and saves Paris.
            Do("add", "type Paris", "key enter", "type Atlantis", "key enter", "tap Set City");
            Assert.Contains("Paris", Prefs.GetString(MyWidget.DeviceLocation, null));
            Assert.Contains("\"≡\"", OpenEditor());
        }

        [Fact]
        public void TheFaceDrawsEachElementType()
        {
            PlaceWithCity();
            // One element of each type from 3 to 11; only the type 3 element carries the styling
            // fields.
            SaveLayout(
                new SaveSettings { Type = 3, Red = 10, Green = 20, Blue = 30, Alpha = 40, Size = 77, Bolt = true, PaintStyle = true, StrokeWidth = 3, XAngle = 190 },
                new SaveSettings { Type = 4, Lang = 1 }, new SaveSettings { Type = 5, Lang = 2 },
                new SaveSettings { Type = 6 }, new SaveSettings { Type = 7 }, new SaveSettings { Type = 8 },
                new SaveSettings { Type = 9, Lang = 2, TextOnPath = true, Radius = 30, Direction = true },
                new SaveSettings { Type = 10 }, new SaveSettings { Type = 11 });
            // Redrawing makes the face reflect the layout that was just written.
            Do("minute");
            var face = Face();
            var now = DateTime.Now;
            Assert.Contains(face[0].Text, Now(t => t.ToString("HH:mm")));
            // The colour is ARGB from Alpha, Red, Green and Blue: 40, 10, 20 and 30 in hex give
            // #280A141E.
            Assert.Equal("#280A141E", face[0].Color.ToString());
            Assert.Equal((77f, true, "stroke", 3f, 190f), (face[0].Size, face[0].Bold, face[0].Style, face[0].StrokeWidth, face[0].RotX));
            // Lang 1 gives Russian hour words and Lang 2 German minute words, matching the
            // GetStrFromHour and GetStrFromMin rules.
            Assert.Contains(face[1].Text, Now(t => MyWidget.GetStrFromHour(t.Hour, 1)));
            Assert.Contains(face[2].Text, Now(t => MyWidget.GetStrFromMin(t.Minute, 2)));
            Assert.Contains(face[3].Text, Now(t => t.ToString("HH")));
            Assert.Contains(face[4].Text, Now(t => t.ToString("mm")));
            // The date and the day of the year are each checked against one value only, so they
            // assume the day does not change during the test.
            Assert.Equal(now.ToString("dd.MM.yyyy"), face[5].Text);
            Assert.Equal(now.DayOfYear + " tag", face[6].Text);
            // The saved Radius of 30 is drawn as a circle of radius 70, and Direction true draws
            // it counter-clockwise.
            Assert.Equal((70f, "ccw"), (face[6].Circle.Radius, face[6].Circle.CircleDirection.Name));
            Assert.Equal("76%", face[7].Text);
            // The temperature element shows the cached Paris report.
            Assert.Equal("+5°C", face[8].Text);
        }

        [Fact]
        public void EveryMinuteTheWidgetsAreRedrawn()
        {
            PlaceWithCity();
            // Placing arms one alarm, and each minute redraw re-arms it rather than adding a
            // second.
            Assert.Single(Device.Alarms.Pending);
            Assert.Contains("widget 1 redrawn", Do("minute"));
            Assert.Single(Device.Alarms.Pending);
            Assert.Contains("widget 1 redrawn", Do("resize 1 300 100"));
            // A reboot drops the alarm; the update the system then sends sets it again.
            Device.Alarms.Pending.Clear();
            // The widget update broadcast the system sends after a reboot makes the app redraw the
            // widget and arm the alarm again.
            Device.Run(() => Device.SendBroadcast(new Intent(Device.AppContext, typeof(MyWidget))
                .SetAction("android.appwidget.action.APPWIDGET_UPDATE").PutExtra("appWidgetIds", new[] { 1 })));
            Assert.Contains("widget 1 redrawn", Do("widgets"));
            Assert.Single(Device.Alarms.Pending);
        }

        [Fact]
        public void TheEditorOpensOverTheWidget()
        {
            PlaceWithCity();
            var screen = Do("tap-widget 1", "screen");
            // The editor shows the widget picture framed at (0,300), 1081 by 361.
            Assert.Contains("ImageView (0,300 1081x361) [frame]", screen);
            Assert.Contains("\"0\"", screen);
            Assert.Contains("\"≡\"", screen);
            Assert.Contains("\"+\"", screen);
            Assert.Contains("\"Save\"", screen);
            Assert.Contains("[banner ad stand-in SMART_BANNER, not filled]", screen);
            Assert.Contains("\"Long press to change location\"", screen);
            // Tapping a hint moves the overlay on; the later hints are tapped by their number in
            // the screen's list.
            Do("tap Long press to change location", "tap Long press to make the widget not editable");
            Do("tap #" + (Visible("To resize a widget") + 1));
            Do("tap #" + (Visible("Don't forget") + 1));
            Assert.DoesNotContain("Don't forget", Do("screen"));
            // After the last hint, FAQ_1 is false, so the overlay is not shown again for widget 1.
            Assert.False(Prefs.GetBoolean("FAQ_1", true));
            Assert.DoesNotContain("Long press", Do("back", "dialog yes", "tap-widget 1", "screen"));
        }

        /// <summary>
        /// Skips the dump's two header lines and keeps the run of lines starting with "  #". It
        /// returns the 0-based index of the line holding the text, or -1; callers add 1 to form the
        /// tap number.
        /// </summary>
        static int Visible(string text) =>
            Do("screen").Split('\n').Skip(2).TakeWhile(l => l.StartsWith("  #")).ToList().FindIndex(l => l.Contains(text));

        [Fact]
        public void AddingAnElement()
        {
            PlaceWithCity();
            OpenEditor();
            // Element 0 is made bold first. The new Date element (type 8) then comes out bold and
            // becomes the selected element, with tag 1.
            Do("tap ≡", "tap 0", "tap Bold", "tap ✔", "tap V");
            var screen = Do("tap +", "tap Date", "screen");
            Assert.Contains("\"✔\"", screen);
            var added = Element(1);
            Assert.Equal((8, true), (added.Type, added.Bolt));
            Assert.Equal(1, ConfigActivity.SelectedTag);
        }

        [Fact]
        public void EditingAnElement()
        {
            PlaceWithCity();
            OpenEditor();
            // The hour element's button is labelled with the current hour's number, taken from the
            // English word form, followed by "h".
            Do("tap +", "tap " + MyWidget.GetStrFromHour(DateTime.Now.Hour, 0).Split(' ')[0] + "h", "tap ✔", "tap V", "tap ≡", "tap 1");
            // Seeking the first bar to 0 sets red to 0. Picking the second language stores Lang 1,
            // and circle turns on TextOnPath with radius 50.
            Do("tap RGB", "seek 1 0", "tap Ʌ", "tap Size", "seek 1 90", "tap Ʌ", "tap Bold", "tap Lang", "pick 2", "tap circle", "seek 1 50");
            var e = Element(1);
            Assert.Equal((0, 255, 255), (e.Red, e.Green, e.Blue));
            Assert.Equal((90, true, 1, true, 50), (e.Size, e.Bolt, e.Lang, e.TextOnPath, e.Radius));
            Assert.Contains(e.Text, Now(t => MyWidget.GetStrFromHour(t.Hour, 1)));
            // XYZ asks the system to open the market page of the pro app.
            Assert.Contains("system asked to open android.intent.action.VIEW market://details?id=com.evrezo.clockmaker.pro", Do("tap Ʌ", "tap XYZ"));
            // ✖ deletes the selected element from the panel.
            Do("tap ✖");
            Assert.DoesNotContain(Pannel().Settings, s => s.Tag == 1);
        }

        [Fact]
        public void DraggingMovesTheEditedElement()
        {
            PlaceWithCity();
            OpenEditor();
            // A drag does nothing until an element is selected for editing.
            Assert.Contains("nothing moves", Do("drag " + Element(0).Text + " 50 -40"));
            Do("tap ≡", "tap 0", "drag " + Element(0).Text + " 50 -40");
            // The drag of (50,-40) moves element 0 from (540,453) to (590,413) in editor
            // coordinates.
            Assert.Equal((590, 413), (Element(0).X, Element(0).Y));
            Do("tap ✔", "tap V", "tap Save");
            // Saved margins share X with the editor but sit 252 higher in Y: 413 - 252 = 161, just
            // as the default 201 matches 453.
            Assert.Equal((590, 161), (Saved()[0].LeftMargin, Saved()[0].TopMargin));
        }

        [Fact]
        public void SavingTheLayout()
        {
            PlaceWithCity();
            OpenEditor();
            var output = Do("tap Save");
            Assert.Contains("ConfigActivity closed, result Ok", output);
            Assert.Contains("widget 1 redrawn", output);
            Assert.Equal((540, 201), (Saved()[0].LeftMargin, Saved()[0].TopMargin));
            OpenEditor();
            // Deleting the only element and then saving stores nothing and says so.
            Assert.Contains("toast: \"Nothing to save\"", Do("tap ≡", "tap 0", "tap ✖", "tap Save"));
            Do("back");
            OpenEditor();
            // Holding Save saves and locks the widget. It is then no longer editable, so tapping
            // it closes ConfigActivity at once.
            Assert.Contains("locked", Do("hold Save", "widgets"));
            Assert.False(Prefs.GetBoolean(MyWidget.WidgetCanEdit + 1, true));
            Assert.Contains("ConfigActivity closed", Do("tap-widget 1"));
        }

        [Fact]
        public void LeavingWithoutSaving()
        {
            PlaceWithCity();
            var layout = Prefs.GetString(MyWidget.WidgetText + 1, null);
            OpenEditor();
            Do("tap +", "tap Days", "tap ✔", "tap V");
            // Back with unsaved changes asks first; No keeps the editor open, Yes cancels and
            // restores the parked layout.
            Assert.Contains("\"Exit Clock Maker without saving?\" [Yes] [No]", Do("back", "screen"));
            Assert.DoesNotContain("closed", Do("dialog no"));
            Assert.Contains("result Canceled", Do("back", "dialog yes"));
            Assert.Equal(layout, Prefs.GetString(MyWidget.WidgetText + 1, null));
            OpenEditor();
            // Back after only deleting the element closes at once without the question, and the
            // layout still comes back.
            Assert.Contains("result Canceled", Do("tap ≡", "tap 0", "tap ✖", "back"));
            Assert.Equal(layout, Prefs.GetString(MyWidget.WidgetText + 1, null));
        }

        [Fact]
        public void ChangingTheCityFromTheEditor()
        {
            PlaceWithCity();
            OpenEditor();
            // Holding ≡ opens the city form without Cancel, and Set City then returns to the
            // editor.
            var form = Do("hold ≡", "screen");
            Assert.Contains("\"Weather settings\"", form);
            Assert.DoesNotContain("Cancel", form);
            var screen = Do("type Mos", "pick 1", "tap Set City", "screen");
            Assert.Contains("Moscow", Prefs.GetString(MyWidget.DeviceLocation, null));
            Assert.Contains("\"≡\"", screen);
            Assert.Contains("\"Save\"", screen);
        }

        [Fact]
        public void TappingALockedWidget()
        {
            PlaceWithCity("Moscow");
            OpenEditor();
            // The temperature element's button shows Moscow's -3°C. Holding Save locks the widget,
            // so later taps only report the weather.
            Do("tap +", "tap -3°C", "tap ✔", "tap V", "hold Save");
            var output = Do("tap-widget 1");
            Assert.Contains("toast: \"Upd. Moscow -3°C\"", output);
            Assert.Contains("ConfigActivity closed, result Ok", output);
            Assert.DoesNotContain("Weather settings", output);
            // With ConfigActivity's refresh time past, a tap fetches and shows the long "Update."
            // toast. The next tap falls back to the short one because the fetch moved the refresh
            // time.
            SetStatic(typeof(ConfigActivity), "_dtUpd", DateTime.Now.AddMinutes(-1));
            Assert.Contains("toast: \"Update. Moscow: -3°C\"", Do("tap-widget 1"));
            Assert.Contains("toast: \"Upd. Moscow -3°C\"", Do("tap-widget 1"));
        }

        [Fact]
        public void TheTemperatureElementRefreshesHourly()
        {
            PlaceWithCity("Berlin");
            SaveLayout(new SaveSettings { Type = 11 });
            Do("minute");
            // Berlin's zero is drawn without a sign.
            Assert.Equal("0°C", Face().Single().Text);
            // An expired refresh time plus a new stored city makes the next redraw fetch Moscow.
            SetStatic(typeof(MyWidget), "_dtUpd", DateTime.Now.AddMinutes(-1));
            Prefs.Edit().PutString(MyWidget.LocationString, "Moscow").Commit();
            Do("minute");
            Assert.Equal("-3°C", Face().Single().Text);
            Prefs.Edit().Remove(MyWidget.DeviceLocation).Remove(MyWidget.LocationString).Commit();
            // With no city and no report, this element draws no text at all.
            SaveLayout(new SaveSettings { Type = 11, Addhw = 0 });
            Do("minute");
            Assert.Empty(Face());
        }

        [Fact]
        public void RemovingWidgets()
        {
            PlaceWithCity();
            Do("add");
            // Sets keys for widget 1 so that all keys ending in "_1" exist before it is removed.
            Prefs.Edit().PutBoolean("FAQ_1", false).PutString(MyWidget.WidgetText_old + 1, "[]").PutBoolean(MyWidget.WidgetCanEdit + 1, false).Commit();
            Do("remove 1");
            Assert.DoesNotContain(Prefs is SharedPreferences p ? p.Values.Keys : null, k => k.EndsWith("_1"));
            // Widget 2 remains, so the alarm and the weather cache are kept. Removing the last
            // widget cancels the alarm and clears the city and the report.
            Assert.Single(Device.Alarms.Pending);
            Assert.NotNull(Prefs.GetString(MyWidget.DeviceLocation, null));
            Do("remove 2");
            Assert.Empty(Device.Alarms.Pending);
            Assert.Null(Prefs.GetString(MyWidget.DeviceLocation, null));
            Assert.Null(Prefs.GetString(MyWidget.LocationString, null));
        }
    }
}
