/*
 * Renders a home-screen app widget by drawing a list of saved text items (time in words, a numeric
 * date, day of year, battery level and weather) onto one bitmap for each widget instance. Each
 * instance's settings live in the "widget_pref" shared preferences as JSON, under keys made of a
 * prefix plus the widget id. A broadcast alarm with a custom action drives the refresh: OnEnabled
 * schedules it for the next whole minute, and OnReceive reschedules it on KitKat and later, then
 * redraws every instance through UpdateWidget. Weather is fetched over HTTP, cached as JSON in the
 * same preferences and read back from that cache. After a successful fetch, the static _dtUpd
 * timestamp holds off the next fetch for an hour.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Util;
using Newtonsoft.Json;

namespace ClockMaker
{
	/// <summary>
	/// Registers the provider for the standard widget update broadcast and links it to its widget
	/// metadata resource.
	/// </summary>
	[BroadcastReceiver (Label = "@string/widget_name_free")]
	[IntentFilter(new[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
	[MetaData("android.appwidget.provider", Resource="@xml/widget_metadata")]
	public class MyWidget : AppWidgetProvider
	{
		// Preference key where GetWeather stores the serialized weather response, while
		// LocationString holds the JSON-encoded place text that is used in the query.
		public const String DeviceLocation = "device_location";
		// Prefix keys: the widget id is appended, so "widget_text_" plus id 7 gives
		// "widget_text_7", and each instance keeps its own entries.
		public const String WidgetCanEdit = "widget_can_edit_";
		public const String WidgetPref = "widget_pref";
		public const String LocationString = "location_string";
		public const String WidgetText = "widget_text_";
		public const String WidgetText_old = "widget_text_old_";
		// URL template whose host can be overridden through an environment variable; String.Format
		// in GetWeather puts the escaped place text in {0}, and u='c' asks for Celsius.
		private static readonly String StrYahooApi = (System.Environment.GetEnvironmentVariable("CLOCKMAKER_WEATHER_URL") ?? "https://query.yahooapis.com") + "/v1/public/yql?q=select * from weather.forecast where woeid in (select woeid from geo.places(1) where text='{0}') and u='c'&format=json";
		// Custom alarm action. OnEnabled, OnReceive and OnDisabled each build the same intent with
		// request code 0, so they all resolve to one PendingIntent and Cancel finds the scheduled
		// alarm.
		private const String UpdateAllWidgets = "update_all_widgets";
		// Earliest time the next weather fetch may run. It starts at type load, so the first
		// GetWeather call in a process fetches, and it only moves forward after a successful
		// fetch.
		private static DateTime _dtUpd = DateTime.Now;

		private static void WriteLog(string msg)
		{
		}

		// The bitmap size comes from the widget's size options, so a resize redraws that one
		// instance to the new dimensions.
		public override void OnAppWidgetOptionsChanged (Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions)
		{
			WriteLog ("OnAppWidgetOptionsChanged");
			ISharedPreferences widgetSettings = context.GetSharedPreferences (WidgetPref, FileCreationMode.Private);
			UpdateWidget (context, appWidgetManager, widgetSettings, appWidgetId);
			base.OnAppWidgetOptionsChanged (context, appWidgetManager, appWidgetId, newOptions);
		}

		public override void OnEnabled (Context context)
		{
			// Starts the per-minute refresh alarm when the first instance of the widget is placed.
			var am = (AlarmManager)context.GetSystemService(Context.AlarmService);
			var intent = new Intent(context, typeof(MyWidget));
			intent.SetAction(UpdateAllWidgets);
			var pi = PendingIntent.GetBroadcast(context, 0, intent, 0);

			Calendar cal = Calendar.GetInstance (Locale.Default);
			// Moves the calendar to the start of the next minute. At 12:34:20.300, Seconds is 20,
			// so 40 seconds are added, giving 12:35:00.300.
			cal.Add (CalendarField.Second, 60 - cal.Time.Seconds);
			// SetExact fires only once, so on KitKat and later OnReceive has to set the next alarm
			// each time. Older versions use SetRepeating with trigger time 0, which is already
			// past, so it fires at once and then every 60000 ms.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
			{
				am.SetExact (AlarmType.Rtc, cal.TimeInMillis, pi);
				WriteLog ("SetExact");
			}
			else
			{
				WriteLog ("SetRepeating");
				am.SetRepeating (AlarmType.Rtc, 0, 60000, pi);
			}
			WriteLog ("OnEnabled ");
			base.OnEnabled (context);
		}

		// Asks both the Java runtime and the .NET runtime to collect garbage. It runs at the end
		// of every OnReceive, after the bitmaps for that round are released.
		public void freeMemory()
		{
			Java.Lang.Runtime.RunFinalizersOnExit(true);
			Java.Lang.Runtime.GetRuntime().Gc();
			GC.Collect();
		}

		// Redraws each requested instance from the shared settings, then re-arms the refresh alarm
		// through OnEnabled.
		public override void OnUpdate (Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
		{
			ISharedPreferences widgetSettings = context.GetSharedPreferences (WidgetPref, FileCreationMode.Private);
			foreach (int appWidgetId in appWidgetIds)
			{
				UpdateWidget (context, appWidgetManager, widgetSettings, appWidgetId);
			}
			WriteLog ("OnUpdate " + Arrays.ToString (appWidgetIds));
			// After a reboot the alarm is gone; the update the system sends then sets it again.
			OnEnabled (context);
			base.OnUpdate(context, appWidgetManager, appWidgetIds);
		}

		// Removes every per-instance key for the deleted ids and commits once, after the loop, so
		// each broadcast writes to storage a single time.
		public override void OnDeleted (Context context, int[] appWidgetIds)
		{
			ISharedPreferencesEditor prefs = context.GetSharedPreferences (WidgetPref, FileCreationMode.Private).Edit ();
			foreach (int appWidgetId in appWidgetIds)
			{
				prefs.Remove (WidgetText + appWidgetId);
				prefs.Remove (WidgetText_old + appWidgetId);
				prefs.Remove (WidgetCanEdit + appWidgetId);
				prefs.Remove ("FAQ_" + appWidgetId);
			}
			prefs.Commit();
			WriteLog ("OnDeleted " + Arrays.ToString (appWidgetIds));
			base.OnDeleted (context, appWidgetIds);
		}

		// Runs when the last instance is removed. It rebuilds the identical PendingIntent so that
		// Cancel matches the alarm, and it clears the location and cached weather that all
		// instances shared.
		public override void OnDisabled (Context context)
		{
			WriteLog ("OnDisabled");
			var intent = new Intent(context, typeof(MyWidget));
			intent.SetAction(UpdateAllWidgets);
			var pi = PendingIntent.GetBroadcast(context, 0, intent, 0);
			var am = (AlarmManager)context.GetSystemService(Context.AlarmService);
			am.Cancel(pi);
			ISharedPreferencesEditor prefs = context.GetSharedPreferences (WidgetPref, FileCreationMode.Private).Edit ();
			prefs.Remove (DeviceLocation);
			prefs.Remove (LocationString);
			prefs.Commit ();
			base.OnDisabled (context);
		}

		// Handles the custom alarm action itself by redrawing every instance of this provider;
		// base.OnReceive still dispatches the standard widget actions to OnUpdate, OnDeleted and
		// the other overrides.
		public override void OnReceive (Context context, Intent intent)
		{
			if (intent.Action.Equals(UpdateAllWidgets))
			{
				// Uses the Java class name of this receiver, so GetAppWidgetIds returns only the
				// ids that belong to this provider.
				ComponentName thisAppWidget = new ComponentName(context.PackageName, Class.Name);
				AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);
				int[] ids = appWidgetManager.GetAppWidgetIds(thisAppWidget);
				ISharedPreferences widgetSettings = context.GetSharedPreferences (WidgetPref, FileCreationMode.Private);
				if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
				{
					var am = (AlarmManager)context.GetSystemService(Context.AlarmService);
					// Reuses the received intent, which already carries the custom action, so the
					// new PendingIntent equals the old one and the next alarm replaces the current
					// one.
					intent.SetAction(UpdateAllWidgets);
					var pi = PendingIntent.GetBroadcast(context, 0, intent, 0);
					Calendar cal = Calendar.GetInstance (Locale.Default);
					cal.Add (CalendarField.Second, 60 - cal.Time.Seconds);
					am.SetExact (AlarmType.Rtc, cal.TimeInMillis, pi);
				}
				foreach (int appWidgetId in ids)
				{
					WriteLog ("OnReceive upd = " + appWidgetId);
					UpdateWidget (context, appWidgetManager, widgetSettings, appWidgetId);
				}
			}
			WriteLog ("OnReceive intent.Action = " + intent.Action);
			base.OnReceive (context, intent);
			freeMemory();
		}

		// Reads the instance's JSON list of SaveSettings and renders each item onto its own square
		// bitmap, applying the item's 3D rotation. It then composites that bitmap into a
		// widget-sized bitmap and pushes the result through RemoteViews. If nothing is saved for
		// the id, it returns before touching the widget. A null sp gives an empty list, which
		// produces a blank bitmap.
		public static void UpdateWidget (Context context, AppWidgetManager appWidgetManager, ISharedPreferences sp, int widgetId)
		{
			WriteLog ("updateWidget " + widgetId);
			List<SaveSettings> textToSet;

			bool canEdit = true;
			if (sp != null)
			{
				WriteLog ("sp != null");
				String jsonText = sp.GetString (WidgetText + widgetId, null);
				if (string.IsNullOrEmpty(jsonText))
				{
					return;
				}
				textToSet = ServiceStack.Text.JsonSerializer.DeserializeFromString<List<SaveSettings>> (jsonText);
				// Instances with no stored flag count as editable.
				canEdit = sp.GetBoolean (WidgetCanEdit + widgetId, true);
			}
			else
			{
				textToSet = new List<SaveSettings>();
			}
			WriteLog ("Setting screen ");
			RemoteViews views = new RemoteViews (context.PackageName, Resource.Layout.widget);
			views.SetViewVisibility(Resource.Id.tvPayFAQ, ViewStates.Gone);
			Bundle opts = appWidgetManager.GetAppWidgetOptions (widgetId);

			// The size options are in dp and are converted to pixels; width comes from the minimum
			// width and height from the maximum height. A 180 dp width at density 2.0 gives 360
			// px, and missing options fall back to 1 dp.
			int widthWidget = Convert.ToInt32(TypedValue.ApplyDimension (ComplexUnitType.Dip, opts.GetInt ("appWidgetMinWidth", 1), Android.App.Application.Context.Resources.DisplayMetrics));
			int heightWidget = Convert.ToInt32(TypedValue.ApplyDimension (ComplexUnitType.Dip, opts.GetInt ("appWidgetMaxHeight", 1), Android.App.Application.Context.Resources.DisplayMetrics));
			Bitmap bitmap = Bitmap.CreateBitmap (widthWidget, heightWidget, Bitmap.Config.Argb8888);
			WriteLog ("widthB " + widthWidget);
			WriteLog ("heightB " + heightWidget);
			if (widthWidget > 0 && textToSet != null)
			{
				foreach (SaveSettings save in textToSet)
				{
					// Every item gets a fresh Canvas over the same widget bitmap, so items are
					// painted in list order and later items cover earlier ones.
					using (Canvas canvas = new Canvas(bitmap))
					{
						Typeface typeface;
						// Font 0 means the system default. Any other number n tries the asset
						// "fonts/n.ttf", then "fonts/n.otf", and falls back to the default if
						// neither loads.
						switch (save.Font)
						{
						case 0:
							typeface = Typeface.Default;
							break;
						default: 
							try
							{
								typeface = Typeface.CreateFromAsset (context.Assets, "fonts/" + save.Font + ".ttf");
							}
							catch (Exception)
							{
								try
								{
									typeface = Typeface.CreateFromAsset (context.Assets, "fonts/" + save.Font + ".otf");
								}
								catch (Exception)
								{
									typeface = Typeface.Default;
								}
							}
							break;
						}

						// The colour is built from the item's four channel values. With centre
						// alignment, the x passed to DrawText is the horizontal middle of the
						// text.
						var paintText = new Paint
						{
							AntiAlias = true,
							SubpixelText = true,
							Color = new Color (save.Red, save.Green, save.Blue, save.Alpha),
							TextSize = save.Size,
							FakeBoldText = save.Bolt,
							TextAlign = Paint.Align.Center
						};
						paintText.SetTypeface (typeface);
						// PaintStyle false fills the glyphs; true draws only their outlines,
						// StrokeWidth pixels wide.
						if (!save.PaintStyle)
						{
							paintText.SetStyle (Paint.Style.Fill);
						}
						else
						{
							paintText.SetStyle (Paint.Style.Stroke);
							paintText.StrokeWidth = save.StrokeWidth;
						}

						String text = "";
						// Type selects the content. Any type not listed leaves text empty, and the
						// item is then skipped below unless Addhw or TextOnPath makes the side at
						// least 1.
						switch (save.Type)
						{
						case 3:
							// Each phrase begins with a two-digit number, so the first word is
							// that number alone. At 14:07 with Lang 0, "14 hours" and "07 minutes"
							// give "14:07".
							text = GetStrFromHour (DateTime.Now.Hour, save.Lang).Split (' ')[0] + ":" + GetStrFromMin (DateTime.Now.Minute, save.Lang).Split (' ')[0];
							break;
						case 4:
							text = GetStrFromHour (DateTime.Now.Hour, save.Lang);
							break;
						case 5:
							text = GetStrFromMin (DateTime.Now.Minute, save.Lang);
							break;
						case 6:
							text = GetStrFromHour (DateTime.Now.Hour, save.Lang).Split (' ')[0];
							break;
						case 7:
							text = GetStrFromMin (DateTime.Now.Minute, save.Lang).Split (' ')[0];
							break;
						case 8:
							// Pads day and month to two digits separately, so day 5 of month 3
							// starts with "05.03." and is followed by the four-digit year.
							if (DateTime.Now.Date.Day <= 9)
							{
								if (DateTime.Now.Date.Month <= 9)
								{
									text = "0" + DateTime.Now.Date.Day + ".0" + DateTime.Now.Date.Month + "." + DateTime.Now.Date.Year;
								}
								else
								{
									text = "0" + DateTime.Now.Date.Day + "." + DateTime.Now.Date.Month + "." + DateTime.Now.Date.Year;
								}
							}
							else
							{
								if (DateTime.Now.Date.Month <= 9)
								{
									text = DateTime.Now.Date.Day + ".0" + DateTime.Now.Date.Month + "." + DateTime.Now.Date.Year;
								}
								else
								{
									text = DateTime.Now.Date.Day + "." + DateTime.Now.Date.Month + "." + DateTime.Now.Date.Year;
								}
							}
							break;
						case 9:
							// Uses the day number within the year, from 1 to 366.
							text = GetStrFromDays (DateTime.Now.DayOfYear, save.Lang);
							break;
						case 10:
							// The percentage is truncated, not rounded, so 87.9 shows as "87%".
							text = (int)GetBatteryLevel (context) + "%";
							break;
						case 11:
                            text = GetWeather(sp);
							break;
						}
						// The item bitmap is a square whose side is the text width plus Addhw
						// padding. On a path, the side is 2*(Radius+40+Size), so Radius 60 with
						// Size 20 gives 240.
						float widthText = paintText.MeasureText (text) + save.Addhw;
						if (save.TextOnPath)
						{
							widthText = (save.Radius + 40 + save.Size) * 2; 
						}
						if (widthText < 1)
						{
							continue;
						}
						// A square canvas leaves room for the text when it is rotated away from
						// horizontal.
						Bitmap bitmapText = Bitmap.CreateBitmap ((int)widthText, (int)widthText, Bitmap.Config.Argb8888);
						using (Canvas canvasText = new Canvas(bitmapText))
						{
							// The camera turns its angles into a 3D rotation matrix. PreTranslate
							// moves the square's centre to the origin and PostTranslate moves it
							// back, so the rotation pivots on the centre rather than the top-left
							// corner.
							Matrix matrix = new Matrix ();
							Camera camera = new Camera ();
							camera.Rotate (save.XAngle, save.YAngle, save.ZAngle);
							camera.GetMatrix (matrix);
							matrix.PreTranslate (-widthText / 2, -widthText / 2);
							matrix.PostTranslate (widthText / 2, widthText / 2);
							canvasText.Concat (matrix);

							if (save.TextOnPath)
							{
								Path path = new Path ();
								path.Reset ();
								// The text follows a circle of radius Radius+40 centred in the
								// square. Direction true runs it counterclockwise, false
								// clockwise.
								if (save.Direction)
								{
									path.AddCircle (widthText / 2, widthText / 2, save.Radius + 40, Path.Direction.Ccw);
								}
								else
								{
									path.AddCircle (widthText / 2, widthText / 2, save.Radius + 40, Path.Direction.Cw);
								}
								canvasText.DrawTextOnPath (text, path, 0f, 0f, paintText);
							}
							else
							{
								// Centres the text vertically. Ascent is negative, so with a 100
								// px side, ascent -30 and descent 8, the baseline is 50 - (-22/2)
								// = 61.
								int yPos = (int)((widthText / 2) - ((paintText.Descent () + paintText.Ascent ()) / 2));
								canvasText.DrawText (text, widthText / 2, yPos, paintText);
							}

						}

						var bpText = new Paint ();
						// Offsetting by half the side places the centre of the item square at
						// (LeftMargin, TopMargin) in widget pixels.
						canvas.DrawBitmap (bitmapText, save.LeftMargin - widthText / 2, save.TopMargin - widthText / 2, bpText);
						// Releases each item's pixel memory at once, because a new bitmap is
						// created for every item on every refresh.
						bitmapText.Recycle ();
						bitmapText.Dispose ();
						bitmapText = null;
					}
				}
				WriteLog ("SetImageViewBitmap");
				// The image is set only when the width is positive and the list is not null;
				// otherwise the update carries only the hidden FAQ view.
				views.SetImageViewBitmap (Resource.Id.iVBitmap1, bitmap);

			}
			// Editable instances get a full update with a tap handler that opens ConfigActivity
			// for this id. Using the widget id as the request code keeps each instance's
			// PendingIntent distinct, so their extras do not overwrite one another. Other
			// instances get a partial update, which keeps whatever click handler an earlier full
			// update set.
			if (canEdit)
			{
				Intent configIntent = new Intent (context, typeof(ConfigActivity));
				configIntent.PutExtra ("appWidgetId", widgetId);
				PendingIntent pendingIntent = PendingIntent.GetActivity (context, widgetId, configIntent, PendingIntentFlags.UpdateCurrent);
				views.SetOnClickPendingIntent (Resource.Id.llMain, pendingIntent);
				appWidgetManager.UpdateAppWidget (widgetId, views);
			}
			else
			{
				appWidgetManager.PartiallyUpdateAppWidget (widgetId, views);
			}
			bitmap.Recycle ();
			bitmap.Dispose ();
			bitmap = null;
			views.Dispose ();

		}

        // Returns the temperature text for the widget, refreshing the cache first when _dtUpd has
        // passed or forceRead is set. Without a stored location it skips the fetch and reads only
        // the cache.
        public static string GetWeather(ISharedPreferences sp, bool forceRead = false)
        {
            String locationJson = sp.GetString(LocationString, null);
            bool connectFailed = false;
            if (!String.IsNullOrEmpty(locationJson))
            {
                if (DateTime.Compare(_dtUpd, DateTime.Now) <= 0 || forceRead)
                {
                    // The stored place is a JSON string. It is decoded to plain text, its single
                    // quotes are removed so it cannot end the quoted text in the query early, and
                    // it is URL-escaped before being put into the template.
                    locationJson = ServiceStack.Text.JsonSerializer.DeserializeFromString<String>(locationJson);
                    locationJson = Uri.EscapeDataString((locationJson ?? String.Empty).Replace("'", String.Empty));
                    using (var webClient = new WebClient())
                    {
                        try
                        {
                            var resJson = webClient.DownloadString(new Uri(String.Format(StrYahooApi, locationJson)));
                            WriteLog(new Uri(String.Format(StrYahooApi, locationJson)).ToString());
                            var res = JsonConvert.DeserializeObject<WeatherClass>(resJson);
                            WriteLog("date " + DateTime.Now.DayOfWeek);
                            WriteLog("res.Query " + res.Query.Results.Channel.LastBuildDate);
                            // The build date is split on spaces: word 1 is the day, word 2 the
                            // month abbreviation and word 3 the year.
                            var buildDate = res.Query.Results.Channel.LastBuildDate.Split(' ');
                            var month = 0;
                            switch (buildDate[2])
                            {
                                case "Jan":
                                    month = 1;
                                    break;
                                case "Feb":
                                    month = 2;
                                    break;
                                case "Mar":
                                    month = 3;
                                    break;
                                case "Apr":
                                    month = 4;
                                    break;
                                case "May":
                                    month = 5;
                                    break;
                                case "Jun":
                                    month = 6;
                                    break;
                                case "Jul":
                                    month = 7;
                                    break;
                                case "Aug":
                                    month = 8;
                                    break;
                                case "Sep":
                                    month = 9;
                                    break;
                                case "Oct":
                                    month = 10;
                                    break;
                                case "Nov":
                                    month = 11;
                                    break;
                                case "Dec":
                                    month = 12;
                                    break;
                            }

                            // The response is cached only if its build date is today. An
                            // unrecognised month leaves month at 0, so it never matches, and a
                            // mismatch throws into the catch below, which keeps the old cache.
                            if (Convert.ToInt32(buildDate[1]) == DateTime.Now.Day && month == DateTime.Now.Month &&
                                Convert.ToInt32(buildDate[3]) == DateTime.Now.Year)
                            {
                                var tempJson = ServiceStack.Text.JsonSerializer.SerializeToString<WeatherClass>(res);
                                // After a successful fetch, the next one waits an hour. A failure
                                // leaves _dtUpd unchanged, so the next call tries again.
                                _dtUpd = DateTime.Now.AddMinutes(60);
                                var prefs = sp.Edit();
                                prefs.PutString(DeviceLocation, tempJson);
                                prefs.Commit();
                            }
                            else
                            {
                                throw new Exception("Wrong date " + res.Query.Results.Channel.LastBuildDate);
                            }
                        }
                        catch (Exception e)
                        {
                            WriteLog("catch " + e);
                            // Errors reach the caller only for a forced read. A minute refresh
                            // silently falls back to the cached value.
                            if (forceRead)
                            {
                                connectFailed = true;
                            }
                        }
                    }
                    if (connectFailed && forceRead)
                    {
                        return "Can't connect to server, try again!";
                    }
                }
            }
            // With no cached weather, the item draws as empty text.
            var weatherJson = sp.GetString(DeviceLocation, null);
            if (string.IsNullOrEmpty(weatherJson))
            {
                return "";
            }
            var weather = ServiceStack.Text.JsonSerializer.DeserializeFromString<WeatherClass>(weatherJson);
            WriteLog("Update " + weather.Query.Results.Channel.Location.City + " " + weather.Query.Results.Channel.Item.Condition.Temp + "°C");
            // A forced read adds "Update. City: ". A temperature with no sign and other than "0"
            // gains a "+", so "12" gives "+12°C", while "-3" and "0" are kept unchanged.
            return (forceRead ? "Update. " + weather.Query.Results.Channel.Location.City + ": " : "") +

                   (!weather.Query.Results.Channel.Item.Condition.Temp.Contains("-")
                       ? (weather.Query.Results.Channel.Item.Condition.Temp.Contains("+")
                           ? weather.Query.Results.Channel.Item.Condition.Temp + "°C"
                           : (weather.Query.Results.Channel.Item.Condition.Temp == "0"
                               ? weather.Query.Results.Channel.Item.Condition.Temp + "°C"
                               : "+" + weather.Query.Results.Channel.Item.Condition.Temp + "°C"))
                       : weather.Query.Results.Channel.Item.Condition.Temp + "°C");
        }

        // Lang 0, 1 and 2 choose among three languages, and any other value returns "Null". Hours
        // under 10 are zero-padded, and every phrase starts with the number, which is what the
        // Split(' ')[0] calls in UpdateWidget rely on. The Lang 1 table lists only 0 to 23.
        public static string GetStrFromHour(int num, int lang)
		{
			switch (lang)
			{
				case 0:
					switch (num)
					{
						case 0:
							return "00 hours";
						case 1:
							return "01 hour";
						case 2:
							return "02 hours";
						case 3:
							return "03 hours";
						case 4:
							return "04 hours";
						case 5:
							return "05 hours";
						case 6:
							return "06 hours";
						case 7:
							return "07 hours";
						case 8:
							return "08 hours";
						case 9:
							return "09 hours";
						default:
							return num + " hours";
					}
				case 1:
					switch (num)
					{
						case 0:
							return "00 часов";
						case 1:
							return "01 час";
						case 2:
							return "02 часа";
						case 3:
							return "03 часа";
						case 4:
							return "04 часа";
						case 5:
							return "05 часов";
						case 6:
							return "06 часов";
						case 7:
							return "07 часов";
						case 8:
							return "08 часов";
						case 9:
							return "09 часов";
						case 10:
							return "10 часов";
						case 11:
							return "11 часов";
						case 12:
							return "12 часов";
						case 13:
							return "13 часов";
						case 14:
							return "14 часов";
						case 15:
							return "15 часов";
						case 16:
							return "16 часов";
						case 17:
							return "17 часов";
						case 18:
							return "18 часов";
						case 19:
							return "19 часов";
						case 20:
							return "20 часов";
						case 21:
							return "21 час";
						case 22:
							return "22 часа";
						case 23:
							return "23 часа";
						default:
							return "Нулл)";
					}
				case 2:
					switch (num)
					{
						case 0:
							return "00 stunden";
						case 1:
							return "01 stunde";
						case 2:
							return "02 stunden";
						case 3:
							return "03 stunden";
						case 4:
							return "04 stunden";
						case 5:
							return "05 stunden";
						case 6:
							return "06 stunden";
						case 7:
							return "07 stunden";
						case 8:
							return "08 stunden";
						case 9:
							return "09 stunden";
						default:
							return num + " stunden";
					}
			}
			return "Null";
		}

		// Follows the same pattern as GetStrFromHour for minutes; the Lang 1 table lists every
		// value from 0 to 59 with its word form.
		public static string GetStrFromMin(int num, int lang)
		{
			switch (lang)
			{
				case 0:
					switch (num)
					{
						case 0:
							return "00 minutes";
						case 1:
							return "01 minute";
						case 2:
							return "02 minutes";
						case 3:
							return "03 minutes";
						case 4:
							return "04 minutes";
						case 5:
							return "05 minutes";
						case 6:
							return "06 minutes";
						case 7:
							return "07 minutes";
						case 8:
							return "08 minutes";
						case 9:
							return "09 minutes";
						default:
							return num + " minutes";
					}
				case 1:
					switch (num)
					{
						case 0:
							return "00 минут";
						case 1:
							return "01 минута";
						case 2:
							return "02 минуты";
						case 3:
							return "03 минуты";
						case 4:
							return "04 минуты";
						case 5:
							return "05 минут";
						case 6:
							return "06 минут";
						case 7:
							return "07 минут";
						case 8:
							return "08 минут";
						case 9:
							return "09 минут";
						case 10:
							return "10 минут";
						case 11:
							return "11 минут";
						case 12:
							return "12 минут";
						case 13:
							return "13 минут";
						case 14:
							return "14 минут";
						case 15:
							return "15 минут";
						case 16:
							return "16 минут";
						case 17:
							return "17 минут";
						case 18:
							return "18 минут";
						case 19:
							return "19 минут";
						case 20:
							return "20 минут";
						case 21:
							return "21 минута";
						case 22:
							return "22 минуты";
						case 23:
							return "23 минуты";
						case 24:
							return "24 минуты";
						case 25:
							return "25 минут";
						case 26:
							return "26 минут";
						case 27:
							return "27 минут";
						case 28:
							return "28 минут";
						case 29:
							return "29 минут";
						case 30:
							return "30 минут";
						case 31:
							return "31 минута";
						case 32:
							return "32 минуты";
						case 33:
							return "33 минуты";
						case 34:
							return "34 минуты";
						case 35:
							return "35 минут";
						case 36:
							return "36 минут";
						case 37:
							return "37 минут";
						case 38:
							return "38 минут";
						case 39:
							return "39 минут";
						case 40:
							return "40 минут";
						case 41:
							return "41 минута";
						case 42:
							return "42 минуты";
						case 43:
							return "43 минуты";
						case 44:
							return "44 минуты";
						case 45:
							return "45 минут";
						case 46:
							return "46 минут";
						case 47:
							return "47 минут";
						case 48:
							return "48 минут";
						case 49:
							return "49 минут";
						case 50:
							return "50 минут";
						case 51:
							return "51 минута";
						case 52:
							return "52 минуты";
						case 53:
							return "53 минуты";
						case 54:
							return "54 минуты";
						case 55:
							return "55 минут";
						case 56:
							return "56 минут";
						case 57:
							return "57 минут";
						case 58:
							return "58 минут";
						case 59:
							return "59 минут";
						default:
							return "зеро!";
					}
				case 2:
					switch (num)
					{
						case 0:
							return "00 minuten";
						case 1:
							return "01 minute";
						case 2:
							return "02 minuten";
						case 3:
							return "03 minuten";
						case 4:
							return "04 minuten";
						case 5:
							return "05 minuten";
						case 6:
							return "06 minuten";
						case 7:
							return "07 minuten";
						case 8:
							return "08 minuten";
						case 9:
							return "09 minuten";
						default:
							return num + " minuten";
					}
			}
			return "Null";
		}

		// Days are not padded. For Lang 1 the word form follows the last digits: numbers ending in
		// 1, except 111, 211 and 311, take one form; those ending in 2 to 4, except 112 to 114 and
		// the like, take a second; all others, including 366, take the third.
		public static string GetStrFromDays(int num, int lang)
		{
			switch (lang)
			{
				case 0:
					if (num == 1)
					{
						return "1 day";
					}
					else
					{
						return num + " days";
					}
				case 1:
					switch (num)
					{
						case 1:
						case 21:
						case 31:
						case 41:
						case 51:
						case 61:
						case 71:
						case 81:
						case 91:
						case 101:
						case 121:
						case 131:
						case 141:
						case 151:
						case 161:
						case 171:
						case 181:
						case 191:
						case 201:
						case 221:
						case 231:
						case 241:
						case 251:
						case 261:
						case 271:
						case 281:
						case 291:
						case 301:
						case 321:
						case 331:
						case 341:
						case 351:
						case 361:
							return num + " день";
						case 2:
						case 3:
						case 4:
						case 22:
						case 23:
						case 24:
						case 32:
						case 33:
						case 34:
						case 42:
						case 43:
						case 44:
						case 52:
						case 53:
						case 54:
						case 62:
						case 63:
						case 64:
						case 72:
						case 73:
						case 74:
						case 82:
						case 83:
						case 84:
						case 92:
						case 93:
						case 94:
						case 102:
						case 103:
						case 104:
						case 122:
						case 123:
						case 124:
						case 132:
						case 133:
						case 134:
						case 142:
						case 143:
						case 144:
						case 152:
						case 153:
						case 154:
						case 162:
						case 163:
						case 164:
						case 172:
						case 173:
						case 174:
						case 182:
						case 183:
						case 184:
						case 192:
						case 193:
						case 194:
						case 202:
						case 203:
						case 204:
						case 222:
						case 223:
						case 224:
						case 232:
						case 233:
						case 234:
						case 242:
						case 243:
						case 244:
						case 252:
						case 253:
						case 254:
						case 262:
						case 263:
						case 264:
						case 272:
						case 273:
						case 274:
						case 282:
						case 283:
						case 284:
						case 292:
						case 293:
						case 294:
						case 302:
						case 303:
						case 304:
						case 322:
						case 323:
						case 324:
						case 332:
						case 333:
						case 334:
						case 342:
						case 343:
						case 344:
						case 352:
						case 353:
						case 354:
						case 362:
						case 363:
						case 364:
							return num + " дня";
						default:
							return num + " дней";
					}
				case 2:
					return num + " tag";
			}
			return "Null";
		}

		// Looks up the platform dimension resource named "status_bar_height" and returns its size
		// in pixels, or 0 if the resource is not found.
		public static int GetStatusBarHeight (Context context)
		{
			int result = 0;
			int resourceId = context.Resources.GetIdentifier ("status_bar_height", "dimen", "android");
			if (resourceId > 0)
			{
				result = context.Resources.GetDimensionPixelSize (resourceId);
			}
			return result;
		}

		// Registering a null receiver for the battery action returns the last sticky battery
		// intent. The level is level/scale*100, so 45 of 50 gives 90, and a missing value yields
		// 50.
		public static float GetBatteryLevel (Context context)
		{
			Intent batteryIntent = context.RegisterReceiver (null, new IntentFilter (Intent.ActionBatteryChanged));
			int level = batteryIntent.GetIntExtra ("level", -1);
			int scale = batteryIntent.GetIntExtra ("scale", -1);
			if (level == -1 || scale == -1)
			{
				return 50.0f;
			}
			return (level / (float)scale) * 100.0f;
		}

	}
}
