/*
 * Runs the setup screen for one home-screen widget instance, identified by the widget id in the
 * launching intent. OnCreate takes one of three paths: widgets whose stored edit flag is false get
 * a weather refresh or a cached report and close at once; with no device location saved yet, the
 * location form opens; otherwise a Pannel is built for editing the layout. OnResume parks the
 * saved layout under the old-text key, and OnPause moves it back if nothing new was saved, so
 * leaving without saving keeps the previous look. The location form sends typed text to a places
 * autocomplete service for suggestions, then checks the chosen place with a weather query and
 * accepts it only when the report was built today; the parsed weather goes into a static field.
 * Saving writes a JSON list of SaveSettings under the widget's preference key and asks MyWidget to
 * redraw.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;
using Newtonsoft.Json;
using ServiceStack.Text;
using Android.Content.PM;
using Android.Text;
using Android.Views;
using JsonSerializer = ServiceStack.Text.JsonSerializer;


namespace ClockMaker
{
    /// <summary>
    /// The translucent theme lets the home screen show behind the editing panel, and the
    /// APPWIDGET_CONFIGURE filter lets the system open this activity as a widget configuration
    /// screen.
    /// </summary>
    [Activity(Theme = "@android:style/Theme.Translucent.NoTitleBar",ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_CONFIGURE" })]
    class ConfigActivity : Activity
    {
        const string LogTag = "myLogs";
        // Id of the widget being configured. It stays 0 when the intent has no appWidgetId extra,
        // and OnCreate then calls Finish.
        int _widgetId;
        // Carries appWidgetId back with every SetResult, so the host can tell which widget the
        // result belongs to.
        Intent _resultValue;

        // Screen size in pixels, measured in OnCreate; Height excludes the status bar. Both feed
        // Scale and every size in InitializeControl.
        public static int Height = 0;
        public static int Width = 0;
        public static float Scale;

        private RelativeLayout _rlroot;
        private TextView _lblTemp, _lblCity, _lblCountry, _lblRegion;
        private AutoCompleteTextView _txtLocation;
        private const string StrGoogleApiKey = "YOUR_GOOGLE_PLACES_API_KEY";
        // Raw JSON text of the last autocomplete response.
        private string _autoCompleteOptions;
        private ProgressDialog _progress;
        // Location text captured from the field before the field is cleared; LocationSelected
        // reads it.
        private string _strLocation;
        static readonly string StrAutoCompleteGoogleApi = (System.Environment.GetEnvironmentVariable("CLOCKMAKER_PLACES_URL") ?? "https://maps.googleapis.com") + "/maps/api/place/autocomplete/json?input=";
        // Last weather response LocationSelected accepted. Being static, it outlives this
        // activity instance, which lets a later InitializeControl prefill the labels.
        public static WeatherClass ObjYahooWeatherClass;
        private ArrayAdapter _adapter;
        private GoogleMapPlaceClass _objMapClass;
        // Descriptions from the last autocomplete response, in the order the service returned
        // them, shown in the dropdown.
        private string[] _strPredictiveText;
        private int _index = 0;

        // Set City button. It starts disabled, and LocationSelected enables it once a place passes
        // the date check.
        private Button _btnSetCity;

        // Layout editor. It stays null on the no-edit path and on the first-location path, which
        // is why the lifecycle handlers check it before use.
        Pannel _pannel = null;

        static readonly string StrYahooApi =
            (System.Environment.GetEnvironmentVariable("CLOCKMAKER_WEATHER_URL") ?? "https://query.yahooapis.com") + "/v1/public/yql?q=select * from weather.forecast where woeid in (select woeid from geo.places(1) where text='{0}') and u='c'&format=json";

        // Widget bounds on screen, taken from the intent's SourceBounds. That value may be null
        // and replaces this initial empty Rect. ok_Click uses Left and Top to turn screen
        // positions into widget-relative ones.
        private Rect _rect = new Rect();


        protected override void OnDestroy()
        {
            base.OnDestroy();

            WriteLog("OnDestroy!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
        }

        // Sets finalizers to run on exit and requests both a Java and a .NET garbage collection.
        public void freeMemory()
        {

            Runtime.RunFinalizersOnExit(true);
            Java.Lang.Runtime.GetRuntime().Gc();
            System.GC.Collect();
        }

        // Walks a view tree, detaching each background drawable's callback and then emptying the
        // containers. Only views whose exact type is RelativeLayout are descended and emptied;
        // other containers keep their children.
        private void unbindDrawables(View view)
        {
            if (view == null) return;

            if (view.Background != null)
            {
                view.Background.SetCallback(null);
            }
            if (view.GetType() == typeof (RelativeLayout))
            {
                for (int i = 0; i < ((RelativeLayout) view).ChildCount; i++)
                {

                    unbindDrawables(((RelativeLayout) view).GetChildAt(i));
                }

                ((RelativeLayout) view).RemoveAllViews();
            }
        }

        // Back with items on the panel asks for confirmation first. Back with an empty panel
        // writes the panel's text and flag back and closes. Back with no panel just cancels.
        public override void OnBackPressed()
        {
            WriteLog("OnBackPressed");
            if (_pannel != null)
            {
                // A non-empty Settings list means something is placed. "No" keeps the screen open
                // because its handler does nothing.
                if (_pannel.Settings.Count != 0)
                {
                    new AlertDialog.Builder(this)
                        .SetIcon(Resource.Drawable.alert_icon)
                        .SetTitle("Closing Clock Maker")
                        .SetMessage("Exit Clock Maker without saving?")
                        .SetPositiveButton("Yes", HandlePositiveButtonClick)
                        .SetNegativeButton("No", HandleNegativeButtonClick)
                        .Show();

                }
                else
                {
                    // Nothing is placed, so the panel's WidgetText and CanEdit are stored, the
                    // widget is redrawn, and the activity closes with Canceled.
                    ISharedPreferences sp = GetSharedPreferences(MyWidget.WidgetPref,
                        FileCreationMode.Private);
                    ISharedPreferencesEditor editor = sp.Edit();
                    editor.PutString(MyWidget.WidgetText + _widgetId, _pannel.WidgetText);
                    editor.PutBoolean(MyWidget.WidgetCanEdit + _widgetId, _pannel.CanEdit);
                    editor.Commit();

                    AppWidgetManager appWidgetMan = AppWidgetManager.GetInstance(this);
                    MyWidget.UpdateWidget(this, appWidgetMan, sp, _widgetId);
                    SetResult(Result.Canceled, _resultValue);
                    base.OnBackPressed();
                }
            }
            else
            {
                WriteLog("OnBackPressed Canceled");
                SetResult(Result.Canceled, _resultValue);
                base.OnBackPressed();
            }
        }

        // Confirmed exit. It stores the panel's WidgetText rather than the edited items, redraws,
        // and finishes with Canceled, so the edits on screen are not written.
        void HandlePositiveButtonClick(object sender, EventArgs e)
        {
            ISharedPreferences sp = GetSharedPreferences(MyWidget.WidgetPref, FileCreationMode.Private);
            ISharedPreferencesEditor editor = sp.Edit();

            editor.PutString(MyWidget.WidgetText + _widgetId, _pannel.WidgetText);
            editor.PutBoolean(MyWidget.WidgetCanEdit + _widgetId, _pannel.CanEdit);
            editor.Commit();

            AppWidgetManager appWidgetMan = AppWidgetManager.GetInstance(this);

            MyWidget.UpdateWidget(this, appWidgetMan, sp, _widgetId);
            SetResult(Result.Canceled, _resultValue);
            Finish();
        }

        // Leaves the dialog to close by itself; editing continues.
        void HandleNegativeButtonClick(object sender, EventArgs e)
        {
        }
    
        // Undoes OnResume's parking. If the text key is empty (no save happened), the layout is
        // copied back from the old key and the old key is removed. After a save, the text key
        // holds the new JSON, so the old key is left as it is.
        protected override void OnPause()
        {
            if (_pannel != null)
            {
                if (_pannel.BannerAd != null)
                    _pannel.BannerAd.Pause();

                ISharedPreferences sp = GetSharedPreferences(MyWidget.WidgetPref, FileCreationMode.Private);
           
                ISharedPreferencesEditor editor = sp.Edit();
                // Example: the text key is empty and the old key holds the previous layout JSON.
                // After this block, the text key holds that JSON again and the old key is gone.
                if (string.IsNullOrEmpty((sp.GetString(MyWidget.WidgetText + _widgetId, null))))
                {
                    editor.PutString(MyWidget.WidgetText + _widgetId,
                        sp.GetString(MyWidget.WidgetText_old + _widgetId, null));
                    editor.Remove(MyWidget.WidgetText_old + _widgetId);
                }
                editor.Commit();
                AppWidgetManager appWidgetMan = AppWidgetManager.GetInstance(this);
                MyWidget.UpdateWidget(this, appWidgetMan, sp, _widgetId);

                WriteLog("OnPause (_pannel != null)");

            }

            WriteLog("OnPause");
            base.OnPause();
        }

        // While the editor is in front, the saved layout is moved from the text key to the old
        // key. The widget is then redrawn, and ToShow is set on the panel.
        protected override void OnResume()
        {
           
            if (_pannel != null)
            {
                if (_pannel.BannerAd != null)
                    _pannel.BannerAd.Resume();

                _pannel.ToShow = true;
                ISharedPreferences sp = GetSharedPreferences(MyWidget.WidgetPref, FileCreationMode.Private);

                ISharedPreferencesEditor editor = sp.Edit();
                // The old key is filled only when it is empty, so a layout parked by an earlier
                // resume is not overwritten. Example: text key = layout JSON and old key empty;
                // afterwards old key = layout JSON and the text key is removed.
                if (
                    string.IsNullOrEmpty(
                        (sp.GetString(MyWidget.WidgetText_old + _widgetId, null))))
                {
                    editor.PutString(MyWidget.WidgetText_old + _widgetId,
                        sp.GetString(MyWidget.WidgetText + _widgetId, null));
                    editor.Remove(MyWidget.WidgetText + _widgetId);
                }

                editor.Commit();
                AppWidgetManager appWidgetMan = AppWidgetManager.GetInstance(this);

                // Passes null instead of the preferences, unlike the other UpdateWidget calls in
                // this class.
                MyWidget.UpdateWidget(this, appWidgetMan, null, _widgetId);
                WriteLog("OnResume  (_pannel != null)");
            }

            WriteLog("OnResume");
            base.OnResume();
        }

        // Reads the widget id and bounds, measures the screen, and presets a Canceled result. It
        // then branches three ways: the no-edit path, the first-location path, or the Pannel
        // editor.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            WriteLog("onCreate config ");
            var intent = Intent;
#pragma warning disable 618
            // SourceBounds is obsolete, hence the suppressed warning; it gives the widget's
            // rectangle in screen coordinates.
            _rect = intent.SourceBounds;
#pragma warning restore 618
            var extras = intent.Extras;
            if (extras != null)
            {
                _widgetId = extras.GetInt("appWidgetId", 0);
                WriteLog("widgetID = " + _widgetId);
            }

            if (_widgetId == 0)
            {
                WriteLog("Finish");
                Finish();
            }

            var outSize = new Point();
            WindowManager.DefaultDisplay.GetSize(outSize);
            Width = (outSize.X);
            Height = (outSize.Y) - MyWidget.GetStatusBarHeight(this);

            // Canceled is set before any other work, so backing out or finishing early reports no
            // success for this widget id. Only the save paths replace it with Ok.
            _resultValue = new Intent();
            _resultValue.PutExtra("appWidgetId", _widgetId);
            SetResult(Result.Canceled, _resultValue);

            ISharedPreferences prefs = GetSharedPreferences(MyWidget.WidgetPref, FileCreationMode.Private);
            var widgetcfg = prefs.GetString(MyWidget.WidgetText + _widgetId, null);
            // The default is true, so a widget with no stored flag opens the editor; false takes
            // the branch below, which never calls SetContentView.
            var canEdit = prefs.GetBoolean(MyWidget.WidgetCanEdit + _widgetId, true);
            if (!canEdit)
            {
                if (!string.IsNullOrEmpty(widgetcfg))
                {
                    List<SaveSettings> ssl =
                        JsonSerializer.DeserializeFromString<List<SaveSettings>>(widgetcfg);
                    // Refreshes only once _dtUpd has passed. Example: if _dtUpd is 10:00 and the
                    // screen is opened at 10:05, the weather is fetched and _dtUpd becomes 10:35.
                    // Opening again at 10:20 then shows the cached report instead.
                    if (DateTime.Compare(_dtUpd, DateTime.Now) <= 0)
                    {
                        WriteLog("WidgetCantEdit");

                        // Only items of Type 11 lead to a weather call. A call that returns empty
                        // text moves on to the next such item; the first one that returns text
                        // ends the loop.
                        foreach (SaveSettings item in ssl.Where(item => item.Type == 11))
                        {
                            string res = MyWidget.GetWeather(prefs, true);
                            if (!string.IsNullOrEmpty(res))
                            {
                                Toast.MakeText(this, res, ToastLength.Short)
                                    .Show();
                                // A connection failure breaks without moving _dtUpd, so the next
                                // opening tries again. Any other message pushes the next refresh
                                // 30 minutes ahead.
                                if (res.Equals("Can't connect to server, try again!"))
                                    break;
                                _dtUpd = DateTime.Now.AddMinutes(30);
                                MyWidget.UpdateWidget(this, AppWidgetManager.GetInstance(this), prefs, _widgetId);
                                break;
                            }
                        }

                    }
                    else
                    {
                        // получаем локацию
                        foreach (SaveSettings item in ssl.Where(item => item.Type == 11))
                        {
                            // Inside the waiting window, the city and temperature come from the
                            // cached device location. If no location is saved, the loop ends
                            // without a message.
                            var strLoc = prefs.GetString(MyWidget.DeviceLocation, null);
                            if (string.IsNullOrEmpty(strLoc))
                                break;

                            var temperatureNow =
                                    JsonSerializer.DeserializeFromString<WeatherClass>(strLoc)
                                    ;

                            Toast.MakeText(this, "Upd. " + temperatureNow.Query.Results.Channel.Location.City + " " +
                                                 temperatureNow.Query.Results.Channel.Item.Condition.Temp + "°C", ToastLength.Short)
                                    .Show();
                            break;
                        }
                    }

                }
                // Ok is reported whether or not anything was refreshed, and the activity closes
                // without showing a layout.
                SetResult(Result.Ok, _resultValue);
                _rlroot = FindViewById<RelativeLayout>(Resource.Id.rlRoot);
                Finish();
                return;
            }
            SetContentView(Resource.Layout.Config);
            // Averages the width and height ratios against 540 and 924. Example: 1080 wide and
            // 1848 high after the status bar gives (2.0 + 2.0) / 2 = 2.0.
            Scale = (Width / 540.0f + Height / 924.0f) / 2.0f;

            WriteLog("Scale = " + Scale);

            WriteLog("Width = " + Width);
            WriteLog("Height = " + Height);

            // With no device location saved yet, the location form opens in mode 2 (taller, with a
            // Cancel button) and no Pannel is created, so _pannel stays null.
            _rlroot = FindViewById<RelativeLayout>(Resource.Id.rlRoot);
            // проверка на выбор локации в настройках
            if (string.IsNullOrEmpty(prefs.GetString(MyWidget.DeviceLocation, null)))
            {
                WriteLog("GetDeviceLocation");
                _rlroot.SetBackgroundColor(Color.Argb(255, 137, 185, 208));
                LoadLocationSettings(2);
                return;
            }
            WriteLog("UpdateWidget");
            MyWidget.UpdateWidget(this, AppWidgetManager.GetInstance(this), null, _widgetId);
            WriteLog("_pannel");
            // The Pannel receives the widget rectangle and Scale, so it can place its items where
            // the widget sits on screen.
            _pannel = new Pannel(this, _rlroot, _widgetId, _rect, Scale);
            WriteLog("_pannel2");
            if (_pannel.BtnOk != null)
                _pannel.BtnOk.Click += ok_Click;

            // When the Pannel reports IsFirstStep, saving runs at once through ok_Click. That
            // finishes the activity if the panel already holds items; otherwise it only shows a
            // toast.
            if (_pannel.IsFirstStep)
            {

                WriteLog("BtnOk.PerformClick");
                _pannel.BtnOk.PerformClick();
            }
            // The long-click subscription below is the body of this if, despite the blank line. It
            // opens the location form in mode 0 over the panel and hides the panel's buttons until
            // Set City brings them back. It is ignored while _faq is set.
            if (_pannel.Ivmenu != null)

                _pannel.Ivmenu.LongClick += (sender, e) =>
                {

                    if (_pannel._faq)
                        return;
                    _rlroot.SetBackgroundColor(Color.Argb(255, 137, 185, 208));
                    _pannel.BtnOk.Visibility = ViewStates.Gone;
                    _pannel.Ivmenu.Visibility = ViewStates.Gone;
                    _pannel.Ivplus.Visibility = ViewStates.Gone;
                    LoadLocationSettings();
                };

        }

        // Saves the panel's items as the widget layout and closes with Ok. An empty panel only
        // gets a toast, and the screen stays open. Does nothing while _faq is set.
        private void ok_Click(object sender, EventArgs e)
        {
            if (_pannel._faq)
                return;
            if (_pannel.Settings.Count != 0)
            {
                // The interstitial is shown only if it has already finished loading; saving never
                // waits for it.
                if (_pannel.MInterstitialAd != null && _pannel.MInterstitialAd.IsLoaded)
                    _pannel.MInterstitialAd.Show();


                List<SaveSettings> ssl = new List<SaveSettings>();
                foreach (Settings item in _pannel.Settings)
                {
                    // Converts screen positions into widget-relative ones, adjusting the panel's
                    // own items in place. Example: rect Top 300, status bar 72, item Y 500 gives
                    // 500 - (300 - 72) = 272; rect Left 40 and X 100 give 60.
                    if (_rect != null)
                    {
                        WriteLog("Bar " + MyWidget.GetStatusBarHeight(this));
                        item.Y -= _rect.Top - MyWidget.GetStatusBarHeight(this);
                        item.X -= _rect.Left;
                    }
                    ssl.Add(new SaveSettings(item));
                    WriteLog("ssl.Add");
                }
                // Uses the ServiceStack serializer, the same one OnCreate's DeserializeFromString
                // reads this key with.
                var jsonString = JsonSerializer.SerializeToString(ssl);

                ISharedPreferences sp = GetSharedPreferences(MyWidget.WidgetPref, FileCreationMode.Private);

                ISharedPreferencesEditor editor = sp.Edit();
                editor.PutString(MyWidget.WidgetText + _widgetId, jsonString);

                editor.PutBoolean(MyWidget.WidgetCanEdit + _widgetId, _pannel.CanEdit);
                editor.Commit();
                AppWidgetManager appWidgetMan = AppWidgetManager.GetInstance(this);

                MyWidget.UpdateWidget(this, appWidgetMan, sp, _widgetId);
                SetResult(Result.Ok, _resultValue);
                Finish();
            }
            else
            {
                Toast.MakeText(this, "Nothing to save", ToastLength.Short).Show();
            }
        }

        #region Location and internet

        // Builds the location form, then wires typing to autocomplete and wires item clicks and
        // Enter to validating the place. Mode 2 is the first-run form, and 0 is the one opened
        // from the panel menu.
        private void LoadLocationSettings(int mode = 0)
        {
            InitializeControl(mode);
            //text change event of autocomplete control
            _txtLocation.TextChanged += async delegate
            {
                WriteLog("TextChanged");
                if (string.IsNullOrEmpty(_txtLocation.Text)) return;

                await AutoCompleteLocation();
            };

            _txtLocation.ItemClick += AutoCompleteOption_Click;

            _txtLocation.KeyPress += async (sender, e) =>
            {
                WriteLog("KeyPress");
                // Delete is left unhandled, so the field still removes characters.
                if (e.KeyCode == Keycode.Del)
                {
                    WriteLog("Del");
                    e.Handled = false;
                    return;
                }
                // Any other key hides the soft keyboard before the Enter check.
                InputMethodManager imm =
                    (InputMethodManager)GetSystemService(Context.InputMethodService);

                imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);
                // Acts on key-down only, so one Enter press triggers a single lookup.
                if (e.KeyCode == Keycode.Enter && e.Event.Action == KeyEventActions.Down)
                {
                    WriteLog("Enter or Down");
                    if (string.IsNullOrEmpty(_txtLocation.Text)) return;
                    _strLocation = _txtLocation.Text;
                    _txtLocation.Text = string.Empty;
                    _txtLocation.ClearFocus();
                    bool isValid = await LocationSelected();

                    if (isValid)
                        BindData();
                }
            };

        }

        // Adds a form panel under the root with rows 80*Scale high. The rows are: title (row 0),
        // location field (1), country (2), region (3), city (4), temperature (5), Set City (6),
        // and in mode 2, Cancel (7).
        private void InitializeControl(int mode = 0)
        {
            if (!IsConnected())
            {
                Toast.MakeText(this, "Please open internet connection!!!", ToastLength.Short).Show();
            }
            RelativeLayout rlForm = new RelativeLayout(this);

            // Mode 2 needs one extra row for the Cancel button.
            int rows = 7;
            if (mode == 2)
                rows = 8;
            // Example with Scale 2.0 and width 1080: the panel is 1040 wide and 7 × 160 = 1120
            // high, or 1280 in mode 2.
            RelativeLayout.LayoutParams lyForm = new RelativeLayout.LayoutParams(Width - Convert.ToInt32(20 * Scale),
                rows * Convert.ToInt32(80 * Scale));

            lyForm.TopMargin = Convert.ToInt32(10 * Scale);
            lyForm.LeftMargin = Convert.ToInt32(10 * Scale);
            _rlroot.AddView(rlForm, lyForm);
            rlForm.SetBackgroundColor(Color.Argb(255, 107, 155, 178));
            TextView lblWeatherSettings = new TextView(this);
            RelativeLayout.LayoutParams lyWeatherSettings = new RelativeLayout.LayoutParams(
               Width - Convert.ToInt32(40 * Scale), Convert.ToInt32(80 * Scale));
         lyWeatherSettings.TopMargin = 0;
            lyWeatherSettings.LeftMargin = Convert.ToInt32(10 * Scale);

            rlForm.AddView(lblWeatherSettings, lyWeatherSettings);
            lblWeatherSettings.Text = "Weather settings";
            lblWeatherSettings.SetTypeface(Typeface.DefaultBold, TypefaceStyle.Bold);
            lblWeatherSettings.TextSize = Convert.ToInt32(20*Scale);
            lblWeatherSettings.Gravity = GravityFlags.CenterVertical;
            lblWeatherSettings.SetTextColor(Color.Black);
            //Autocomplete control to select/enter location
            _txtLocation = new AutoCompleteTextView(this);
            _txtLocation.SetSingleLine(true);
            _txtLocation.InputType = InputTypes.ClassText;
            _txtLocation.ImeOptions = ImeAction.Search;

            _txtLocation.Hint = "Enter Location";

            RelativeLayout.LayoutParams lyTxtLocation = new RelativeLayout.LayoutParams(
                Width - Convert.ToInt32(40 * Scale), Convert.ToInt32(80 * Scale));
            lyTxtLocation.TopMargin = Convert.ToInt32(80 * Scale);
            lyTxtLocation.LeftMargin = Convert.ToInt32(10 * Scale);
            rlForm.AddView(_txtLocation, lyTxtLocation);



            _lblCountry = new TextView(this);

            RelativeLayout.LayoutParams lyLblCountry = new RelativeLayout.LayoutParams(
                Width - Convert.ToInt32(40 * Scale), Convert.ToInt32(80 * Scale));

            // The row height is rounded before multiplying, so rows stay exact multiples. Example:
            // with Scale 1.3, the row is 104 and this top margin is 208.
            lyLblCountry.TopMargin = 2 * Convert.ToInt32(80 * Scale);
            lyLblCountry.LeftMargin = Convert.ToInt32(10 * Scale);
            rlForm.AddView(_lblCountry, lyLblCountry);
            _lblCountry.TextSize = Convert.ToInt32(20 * Scale);
            _lblCountry.SetTextColor(Color.Black);
            _lblCountry.Gravity = GravityFlags.CenterVertical;
            _lblRegion = new TextView(this);
            RelativeLayout.LayoutParams lyLblRegion = new RelativeLayout.LayoutParams(
               Width - Convert.ToInt32(40 * Scale), Convert.ToInt32(80 * Scale));

            lyLblRegion.TopMargin = 3 * Convert.ToInt32(80 * Scale);
            lyLblRegion.LeftMargin = Convert.ToInt32(10 * Scale);
            rlForm.AddView(_lblRegion, lyLblRegion);
            _lblRegion.TextSize = Convert.ToInt32(20 * Scale);
            _lblRegion.SetTextColor(Color.Black);
            _lblRegion.Gravity = GravityFlags.CenterVertical;
            _lblCity = new TextView(this);
            RelativeLayout.LayoutParams lyLblCity = new RelativeLayout.LayoutParams(
                Width - Convert.ToInt32(40 * Scale), Convert.ToInt32(80 * Scale));

            lyLblCity.TopMargin = 4 * Convert.ToInt32(80 * Scale);
            lyLblCity.LeftMargin = Convert.ToInt32(10 * Scale);
            rlForm.AddView(_lblCity, lyLblCity);
            _lblCity.TextSize = Convert.ToInt32(20 * Scale);
            _lblCity.SetTextColor(Color.Black);
            _lblCity.Gravity = GravityFlags.CenterVertical;
            _lblTemp = new TextView(this);

            RelativeLayout.LayoutParams lyLblTemp = new RelativeLayout.LayoutParams(
                Width - Convert.ToInt32(40 * Scale), Convert.ToInt32(80 * Scale));

            lyLblTemp.TopMargin = 5 * Convert.ToInt32(80 * Scale);
            lyLblTemp.LeftMargin = Convert.ToInt32(10 * Scale);
            rlForm.AddView(_lblTemp, lyLblTemp);
            _lblTemp.TextSize = Convert.ToInt32(20 * Scale);
            _lblTemp.SetTextColor(Color.Black);
            _lblTemp.Gravity = GravityFlags.CenterVertical;

            // If an earlier lookup in this process was accepted, the labels show it at
            // once; otherwise they show only their captions.
            if (ObjYahooWeatherClass != null)
            {
                _lblCountry.Text = string.Format("Location : {0}",
                  ObjYahooWeatherClass.Query.Results.Channel.Location.Country);
                _lblRegion.Text = string.Format("Region : {0}",
                    ObjYahooWeatherClass.Query.Results.Channel.Location.Region);
                _lblCity.Text = string.Format("City : {0}",
                    ObjYahooWeatherClass.Query.Results.Channel.Location.City);
                _lblTemp.Text = string.Format("Temperature :{0}{1}{2}", ObjYahooWeatherClass.Query.Results.Channel.Item.Condition.Temp,
                    "°", ObjYahooWeatherClass.Query.Results.Channel.Units.Temperature);
            }
            else
            {
                _lblCountry.Text = "Location : ";
                _lblRegion.Text = "Region : ";
                _lblCity.Text = "City : ";
                _lblTemp.Text = "Temperature : ";
            }

            _btnSetCity = new Button(this)
            {
                Enabled = false
            };

            RelativeLayout.LayoutParams lyBtnSetCity = new RelativeLayout.LayoutParams(
                Width - Convert.ToInt32(40 * Scale), Convert.ToInt32(80 * Scale));
            lyBtnSetCity.TopMargin = 6 * Convert.ToInt32(80 * Scale);
            lyBtnSetCity.LeftMargin = Convert.ToInt32(10 * Scale);
            rlForm.AddView(_btnSetCity, lyBtnSetCity);
            _btnSetCity.Text = "Set City";
            _btnSetCity.SetTypeface(Typeface.DefaultBold, TypefaceStyle.Bold);
            // The editor is captured by the click handler, and its changes are committed at the
            // end of each successful click.
            ISharedPreferences sp = GetSharedPreferences(MyWidget.WidgetPref, FileCreationMode.Private);
            ISharedPreferencesEditor editor = sp.Edit();
            _btnSetCity.Click += (sender, e) =>
            {

                // LocationString is written by LocationSelected on success. Because it
                // persists between sessions, a value saved earlier also passes this check.
                if (string.IsNullOrEmpty(sp.GetString(MyWidget.LocationString, null)))
                {
                    Toast.MakeText(this, "Error! Check entered location!",
                        ToastLength.Short).Show();
                    return;
                }

                // Removes the form so the panel, or the closing activity, is no longer covered.
                unbindDrawables(rlForm);
                _rlroot.RemoveView(rlForm);
                if (mode == 2)
                {
                    // A default SaveSettings is turned into a Settings and back, giving a one-item
                    // list that becomes the widget's saved layout.
                    SaveSettings defaultSave = new SaveSettings();
                    Settings defaultSetting = new Settings(defaultSave);
                    List<SaveSettings> layout = new List<SaveSettings>();
                    layout.Add(new SaveSettings(defaultSetting));
                    editor.PutString(MyWidget.DeviceLocation,
                        JsonSerializer.SerializeToString(ObjYahooWeatherClass));

                    editor.PutString(MyWidget.WidgetText + _widgetId,
                        JsonSerializer.SerializeToString(layout));
                    editor.Commit();
                    AppWidgetManager appWidgetMan = AppWidgetManager.GetInstance(this);

                    MyWidget.UpdateWidget(this, appWidgetMan, sp, _widgetId);
                    SetResult(Result.Ok, _resultValue);
                    Finish();
                }
                else
                {
                    // Mode 0 stores only the device location and brings back the transparent
                    // background and panel buttons hidden by the long-click handler.
                    editor.PutString(MyWidget.DeviceLocation,
                        JsonSerializer.SerializeToString(ObjYahooWeatherClass));
                  
                    _rlroot.SetBackgroundColor(Color.Argb(0, 0, 0, 0));
                    _pannel.BtnOk.Visibility = ViewStates.Visible;
                    _pannel.Ivmenu.Visibility = ViewStates.Visible;
                    _pannel.Ivplus.Visibility = ViewStates.Visible;
                }
                // Runs for both branches; in mode 2 it was already committed before the redraw.
                editor.Commit();
            };
            // The extra Cancel row closes the first-run form and reports Canceled for this widget.
            if (mode == 2)
            {
                Button btnCancel = new Button(this);

                RelativeLayout.LayoutParams lyBtnCancel = new RelativeLayout.LayoutParams(
                    Width - Convert.ToInt32(40 * Scale), Convert.ToInt32(80 * Scale));
                lyBtnCancel.TopMargin = 7 * Convert.ToInt32(80 * Scale);
                lyBtnCancel.LeftMargin = Convert.ToInt32(10 * Scale);
                rlForm.AddView(btnCancel, lyBtnCancel);
                btnCancel.Text = "Cancel";


              

                btnCancel.Click +=
                    (sender, e) =>
                    {
                        unbindDrawables(rlForm);
                        _rlroot.RemoveView(rlForm);                   
                        SetResult(Result.Canceled, _resultValue);
                        Finish();
                    };

            }
           

        }

        // Fills the labels from ObjYahooWeatherClass. If any part of the response path throws, the
        // labels fall back to bare captions and an error toast appears.
        private void BindData()
        {
            try
            {
                _lblCountry.Text = string.Format("Location : {0}",
                    ObjYahooWeatherClass.Query.Results.Channel.Location.Country);
                _lblRegion.Text = string.Format("Region : {0}",
                    ObjYahooWeatherClass.Query.Results.Channel.Location.Region);
                _lblCity.Text = string.Format("City : {0}",
                    ObjYahooWeatherClass.Query.Results.Channel.Location.City);
                _lblTemp.Text = string.Format("Temperature :{0}{1}{2}", ObjYahooWeatherClass.Query.Results.Channel.Item.Condition.Temp,
                    "°", ObjYahooWeatherClass.Query.Results.Channel.Units.Temperature);
            }
            catch
            {
                _lblCountry.Text = "Location : ";
                _lblRegion.Text = "Region : ";
                _lblCity.Text = "City : ";
                _lblTemp.Text = "Temperature : ";
                Toast.MakeText(this, "Error! Check entered location!",
                    ToastLength.Short).Show();
            }
        }


        #region

        // Returns true only when an active network exists and reports itself connected. Any
        // exception counts as offline.
        private bool IsConnected()
        {
            try
            {
                var cm = (ConnectivityManager)GetSystemService(ConnectivityService);
                NetworkInfo netInfo = cm.ActiveNetworkInfo;
                if (netInfo != null && netInfo.IsConnected)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        // Fetches place predictions for the current text and installs a new dropdown adapter
        // holding their descriptions. It returns false only when offline or when the download
        // fails.
        private async Task<bool> AutoCompleteLocation()
        {
            if (!IsConnected())
            {
                Toast.MakeText(this, "You have no internet connection!!!", ToastLength.Short)
                    .Show();
                return false;
            }
            try
            {
                // The field text is appended to the query escaped, followed by the key parameter.
                _autoCompleteOptions =
                    await
                        FnDownloadString(StrAutoCompleteGoogleApi +
                                         System.Uri.EscapeDataString(_txtLocation.Text) + "&key=" +
                                         StrGoogleApiKey);

                Console.WriteLine(_autoCompleteOptions);
                // "Exception" is the failure value returned by FnDownloadString, which has already
                // shown an error toast by this point.
                if (_autoCompleteOptions == "Exception")
                {
                    return false;
                }
                _objMapClass = JsonConvert.DeserializeObject<GoogleMapPlaceClass>(_autoCompleteOptions);


                // The array is sized to the prediction count; an empty list gives an empty
                // dropdown.
                _strPredictiveText = new string[_objMapClass.Predictions.Count];
                _index = 0;
                foreach (Prediction res in _objMapClass.Predictions)
                {
                    _strPredictiveText[_index] = res.Description;
                    _index++;
                }

                _adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleDropDownItem1Line,
                    _strPredictiveText);
                _txtLocation.Adapter = _adapter;
            }
            catch
            {
                // A parse failure only dismisses any progress dialog. The method still returns
                // true, and its callers ignore the value.
                DismissActivityIndicator();
            }
            return true;
        }


        // Runs when a suggestion is picked. It validates that place, fills the labels on success,
        // and always hides the keyboard.
        private async void AutoCompleteOption_Click(object sender, AdapterView.ItemClickEventArgs e)
        {
            WriteLog("AutoComplete");
            if (string.IsNullOrEmpty(_txtLocation.Text)) return;
            // An item click has already put the chosen description into the field, so the field
            // text is read as the location.
            _strLocation = _txtLocation.Text;
            _txtLocation.Text = string.Empty;
            _txtLocation.ClearFocus();
            bool isValid = await LocationSelected();

            // если все хорошо, форматируем вывод информации с погодой.
            if (isValid)
            {
                WriteLog("isValid");
                BindData();
            }
            WriteLog("hide soft keyboard ");
            //Hiding soft keyboard
            InputMethodManager imm =
            (InputMethodManager)GetSystemService(InputMethodService);
            imm.HideSoftInputFromWindow(_txtLocation.WindowToken, HideSoftInputFlags.NotAlways);
        }

        // Queries the weather service for _strLocation and accepts the answer only if its build
        // date is today, retrying when it is not. Success stores the place and enables Set City.
        // Every failure shows a toast and returns false.
        private async Task<bool> LocationSelected()
        {
            // Commas are stripped before the text goes into the query; for example, "Paris,
            // France" becomes "Paris France".
            var location = _strLocation.Replace(",", "");

            if (!IsConnected())
            {
                RunOnUiThread(ShowNoConnection);
                return false;
            }
            try
            {
                var tries = 0;
                // Up to 50 downloads are tried while the report stays stale or the body parses to
                // nothing; a download failure stops at once.
                const int iMaxTry = 50;
                do
                {
                    // A progress dialog is shown for each try and dismissed right after its
                    // download.
                    RunOnUiThread(ShowProgress);

                    // Apostrophes are dropped and the rest escaped, so the text stays one quoted value.
                    var strUrl = string.Format(StrYahooApi, System.Uri.EscapeDataString(location.Replace("'", "")));
                    var strResponse = await FnDownloadString(strUrl);

                    DismissActivityIndicator();
                    if (strResponse != "Exception")
                    {
                        // The static field takes the response only once it passes the date
                        // check, so Set City never saves a failed lookup.
                        var weather = JsonConvert.DeserializeObject<WeatherClass>(strResponse);
                        if (weather != null)
                        {
                            // The build date is split on spaces: token 1 is the day number, token
                            // 2 the three-letter month, and token 3 the year.
                            var buildDate = weather.Query.Results.Channel.LastBuildDate.Split(' ');
                            var monthInt = 0;
                            switch (buildDate[2])
                            {
                                case "Jan":
                                    monthInt = 1;
                                    break;
                                case "Feb":
                                    monthInt = 2;
                                    break;
                                case "Mar":
                                    monthInt = 3;
                                    break;
                                case "Apr":
                                    monthInt = 4;
                                    break;
                                case "May":
                                    monthInt = 5;
                                    break;
                                case "Jun":
                                    monthInt = 6;
                                    break;
                                case "Jul":
                                    monthInt = 7;
                                    break;
                                case "Aug":
                                    monthInt = 8;
                                    break;
                                case "Sep":
                                    monthInt = 9;
                                    break;
                                case "Oct":
                                    monthInt = 10;
                                    break;
                                case "Nov":
                                    monthInt = 11;
                                    break;
                                case "Dec":
                                    monthInt = 12;
                                    break;
                            }
                            // Before 02:00, twoHoursAgo reaches back into the previous day.
                            var twoHoursAgo = new DateTime();
                            if (DateTime.Now.Hour < 2)
                            {
                                twoHoursAgo = DateTime.Now.AddMinutes(-120);
                                WriteLog("twoHoursAgo" + twoHoursAgo);
                            }
                            // Today's date passes. Before 02:00, a date not before twoHoursAgo's
                            // day, month and year also passes. Example: at 01:30, twoHoursAgo is 23:30
                            // of the previous day, so a report built that day is accepted.
                            if ((Convert.ToInt32(buildDate[1]) == DateTime.Now.Day &&
                                 monthInt == DateTime.Now.Month && Convert.ToInt32(buildDate[3]) == DateTime.Now.Year) ||
                                (DateTime.Now.Hour < 2 && Convert.ToInt32(buildDate[1]) >= twoHoursAgo.Day &&
                                 monthInt >= twoHoursAgo.Month && Convert.ToInt32(buildDate[3]) >= twoHoursAgo.Year))
                            {
                                ISharedPreferences sp = GetSharedPreferences(MyWidget.WidgetPref,
                                    FileCreationMode.Private);
                                ISharedPreferencesEditor editor = sp.Edit();
                                // Set City later checks this key, so a stored value is what lets
                                // the form close.
                                editor.PutString(MyWidget.LocationString, location);
                                editor.Commit();

                                ObjYahooWeatherClass = weather;
                                _btnSetCity.Enabled = true;
                                return true;
                            }
                            WriteLog("buildDate[1]" + buildDate[1]);
                            WriteLog("monthInt" + monthInt);
                            WriteLog("buildDate[3]" + buildDate[3]);
                            WriteLog("DateTime.Now.Day" + DateTime.Now.Day);
                            WriteLog(" DateTime.Now.Month" + DateTime.Now.Month);
                            WriteLog("DateTime.Now.Year" + DateTime.Now.Year);
                        }
                        // A stale report or an empty body counts as one try, and the loop
                        // downloads again.
                        tries++;
                    }
                    else
                    {
                        RunOnUiThread(ShowServerError);
                        return false;
                    }
                } while (tries < iMaxTry);
                // After 50 stale reports, the throw sends control to the catch below.
                throw new System.Exception();
            }
            catch
            {
                // Also catches a missing field or an unparsable number in the response, as happens
                // when the service knows no such place.
                RunOnUiThread(ShowProcessError);
                return false;
            }
        }

        // Downloads a URL as text with WebClient. On any error it dismisses the progress dialog,
        // shows a toast, and returns "Exception", which callers compare against.
        private async Task<string> FnDownloadString(string strUri)
        {
            string strDownloaded;
            using (var webClient = new WebClient())
                try
                {
                    strDownloaded = await webClient.DownloadStringTaskAsync(new System.Uri(strUri));
                }
                catch
                {
                    strDownloaded = "Exception";
                    DismissActivityIndicator();
                    RunOnUiThread(ShowConnectError);
                }

            return strDownloaded;
        }

        #endregion

        // Posted to the UI thread because it is also called after awaited downloads. The null
        // check makes repeated calls harmless, since a failed download dismisses twice.
        private void DismissActivityIndicator()
        {
            RunOnUiThread(() =>
            {
                if (_progress == null) return;

                _progress.Dismiss();
                _progress = null;
            });
        }

        private void WriteLog(string msg)
        {
        }

        void ShowNoConnection()
        {
            Toast.MakeText(this, "You have no internet connection!",
                ToastLength.Short).Show();
        }

        void ShowProgress()
        {
            // The dialog is kept in _progress so DismissActivityIndicator can close it later.
            _progress = ProgressDialog.Show(this, "", "Wait...");
        }

        void ShowServerError()
        {
            Toast.MakeText(this, "Unable to touch server at this moment!",
                ToastLength.Short).Show();
        }

        void ShowProcessError()
        {
            Toast.MakeText(this, "Unable to process at this moment!!!",
                ToastLength.Short).Show();
        }

        void ShowConnectError()
        {
            Toast.MakeText(this, "Unable to connect!",
                ToastLength.Short).Show();
        }
        #endregion

        // Set when the class is first used, so no refresh happens until 30 minutes have passed;
        // after that, OnCreate moves it forward after each refresh that returns a message other
        // than the connection error.
        static DateTime _dtUpd = DateTime.Now.AddMinutes(30);
        public static int SelectedTag = -1;
    }
}
