/*
 * Runs an on-screen editor for a clock widget's text elements inside a RelativeLayout. The
 * constructor loads the widget's saved element list from shared preferences, refreshes each
 * element's text from the clock, battery and weather, draws it over the widget's screen rectangle
 * and adds the button bar, banner and a first-run help overlay. A right column adds elements, a
 * left numbered column selects one, and selecting opens tool buttons plus three shared SeekBars
 * that rewrite the chosen Settings. ConfigActivity.SelectedTag links all of this: dragging, the
 * language spinner and every slider act only on the element whose Tag matches it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Gms.Ads;
using Android.Net;
using Android.Views;
using Android.Widget;
using Android.Locations;
// json
using ServiceStack.Text;
using Uri = Android.Net.Uri;

namespace ClockMaker
{
    /// <summary>
    /// Acts as the touch listener for every element image it shows, so OnTouch receives drags for
    /// all of them and filters by tag; deriving from Java.Lang.Object is what lets a C# class
    /// implement an Android listener interface.
    /// </summary>
    class Pannel : Java.Lang.Object, View.IOnTouchListener
    {
        /// <summary>
        /// Horizontal container for BannerAd, placed just above the bottom button bar. It is
        /// created only when saved widget text exists, so ToFront can only run after that path.
        /// </summary>
        LinearLayout layout;
        /// <summary>
        /// Left scroll column of numbered element buttons; DisplayNumbersPannel builds a new one
        /// each time the menu opens.
        /// </summary>
        ScrollView SwNumbers { get; set; }
        /// <summary>
        /// Right scroll column of add-element buttons, built once by DisplayElementsPannel and
        /// shown or hidden by Ivplus.
        /// </summary>
        ScrollView SwElements { get; set; }
        /// <summary>
        /// Root layout that every bar, button, element image and seek bar is added to; all margins
        /// in this class are measured inside it.
        /// </summary>
        readonly RelativeLayout _rlroot;
        readonly Context _context;
        /// <summary>
        /// Live editable elements. Each one's Tag identifies it for selection, dragging and its
        /// numbered button; new tags are chosen as the lowest unused number.
        /// </summary>
        public List<Settings> Settings;
        // private offsetting variables
        private int _x;
        /// <summary>
        /// Touch offset inside the dragged view, captured on ACTION_DOWN. _y also includes the
        /// status bar height, so subtracting it from RawY gives a margin inside the root.
        /// </summary>
        private int _y;
        /// <summary>
        /// Bottom-left button shown in place of Ivmenu while the numbers column is open; its
        /// handler, set in DisplayNumbersPannel, closes the menu or, during editing, collapses and
        /// restores the column.
        /// </summary>
        ImageView Ivdown { get; set; }
        public ImageView Ivmenu { get; set; }
        public ImageView Ivplus { get; set; }
        /// <summary>
        /// Side length of every round button in pixels: 80 before scaling, multiplied by Scale in
        /// the constructor, e.g. 120 at Scale 1.5.
        /// </summary>
        readonly int _imageHw = 80;
        /// <summary>
        /// Language picker kept at 1x1 pixel; its selection event rewrites the selected element's
        /// language.
        /// </summary>
        Spinner _spinner;
        /// <summary>
        /// Index of the device language among the spinner entries, or 3 when none matched. It also
        /// chooses the help overlay text and the language handed to new elements and sample texts.
        /// </summary>
        private int _posLang;
        /// <summary>
        /// Banner created whenever saved widget text exists; the interstitial below is only created
        /// when a weather location string is stored as well.
        /// </summary>
        public AdView BannerAd;
        public InterstitialAd MInterstitialAd;
        /// <summary>
        /// Starts true; a long press on BtnOk clears it before raising BtnOk's normal click.
        /// </summary>
        public bool CanEdit { get; set; }
        RelativeLayout Rlbuttons { get; set; }
        public ImageView BtnOk { get; set; }
        /// <summary>
        /// Weather JSON string read from shared preferences and deserialised as WeatherClass; null
        /// or empty disables the weather button, weather text and ad location targeting.
        /// </summary>
        public string Location;
        /// <summary>
        /// Formatted temperature used for weather elements; stays "-" when no location is stored.
        /// </summary>
        private string _strWeather = "-";
        /// <summary>
        /// Cleared by ivPro_Click when the store page is opened.
        /// </summary>
        public bool ToShow = true;
        /// <summary>
        /// True while the help overlay is on screen; its final step sets it back to false.
        /// </summary>
        public bool _faq;
        /// <summary>
        /// Element last confirmed with the editor's tick button; every add handler passes it to the
        /// new Settings.
        /// </summary>
        private Settings LastSetting { get; set; }
        /// <summary>
        /// Multiplier applied to every pixel size, margin and text size in this class; defaults to
        /// 1.
        /// </summary>
        private float Scale { get; set; }

        //When the user clicks the screen or drags the screen this function is called
        public bool OnTouch(View v, MotionEvent e)
        {
            // Only the element currently selected in the numbers column can be dragged; returning
            // false for any other view leaves the event unhandled.
            if ((int) v.Tag != ConfigActivity.SelectedTag)
                return false;
                
                
            // Places the view's top-left corner at the finger minus the offset grabbed on Down,
            // e.g. RawX 300 with a grab 20 pixels into the view gives LeftMargin 280. Right and
            // bottom margins are set to minus the view's width so RelativeLayout keeps the full
            // size near the right or bottom edge.
            var lParams = new RelativeLayout.LayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent)
                              {
                                  LeftMargin = (int) e.RawX - _x,
                                  RightMargin = -v.Width,
                                  TopMargin = (int) e.RawY - _y,
                                  BottomMargin = -v.Width
                              };


            // Masking drops the pointer-index bits; secondary-pointer down and up events match
            // none of the cases below and are simply consumed.
            switch (e.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    // Offsets are only read by later Move events; the lParams built above on a
                    // Down used the previous gesture's offsets and is never applied.
                    _x = (int) e.GetX();
                    _y = (int) e.GetY() + MyWidget.GetStatusBarHeight(_context);
                    break;

                case MotionEventActions.Move:
                    // Applying fresh params on each Move repositions the view live under the
                    // finger.
                    v.LayoutParameters = lParams;
                    break;

                case MotionEventActions.Up:
                    // выводим координаты.
                    foreach (var item in Settings.Where(subItem => subItem.Tag == ConfigActivity.SelectedTag))
                    {
                        // On release the stored position becomes the view's centre, not its
                        // corner: LeftMargin 280 with a width of 60 gives X 310.
                        var par = (RelativeLayout.LayoutParams) v.LayoutParameters;
                        item.X = par.LeftMargin + v.Width/2;
                        item.Y = par.TopMargin + v.Height/2;
                    }
                    break;
            }

            // Every event for the selected view is consumed so that Move and Up keep arriving for
            // it.
            return true;
        }

        public string WidgetText { get; set; }
        public int PosX { get; set; }
        public int PosY { get; set; }
        public bool IsFirstStep { get; set; }

        /// <summary>
        /// Needs ConfigActivity.Width and Height to be set already, since every bar and button is
        /// positioned from them. With saved text for widgetId it builds the whole editor; without
        /// it, only the bottom bar and hidden BtnOk are created and the object is left in
        /// first-step state with one default element.
        /// </summary>
        public Pannel(Context context, RelativeLayout rlroot, int widgetId, Rect rect, float scale = 1f)
        {
            WriteLog("start _pannel");
            
            CanEdit = true;
            Scale = scale;
            _rlroot = rlroot;
            _context = context;
            _posLang = 0;

            // A readonly field may be reassigned here because this is the constructor; every
            // button size below uses the scaled value.
            _imageHw = Convert.ToInt32(_imageHw*Scale);

            Rlbuttons = new RelativeLayout(_context) { };
            Rlbuttons.SetBackgroundColor(Android.Graphics.Color.Argb(255, 200, 200, 200));
            // Grey bottom bar 120*Scale tall pinned to the bottom of the screen, e.g. Height 1920
            // and Scale 1.5 give a 180 pixel bar starting at 1740.
            var par3 = new RelativeLayout.LayoutParams(ConfigActivity.Width, Convert.ToInt32(120*Scale))
                           {
                               TopMargin = ConfigActivity.Height - Convert.ToInt32(120*Scale),
                               LeftMargin = 0
                           };
            _rlroot.AddView(Rlbuttons, par3);

            // The save button starts hidden and is made visible only in the saved-text path.
            BtnOk = new ImageView(_context) {Visibility = ViewStates.Gone};
            // Horizontally centred, as 40*Scale is half the 80*Scale button; it sits 100*Scale
            // above the bottom, inside the grey bar.
            var par5 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                           {
                               TopMargin = ConfigActivity.Height - Convert.ToInt32(100*Scale),
                               LeftMargin = ConfigActivity.Width/2 - Convert.ToInt32(40*Scale)
                           };
            _rlroot.AddView(BtnOk, par5);
            // Must come after AddView, because SetIvBitmapCircleText sizes its bitmap from the
            // view's LayoutParameters.
            SetIvBitmapCircleText(BtnOk, "Save", 30);

            // A long press marks the widget as not editable and then raises the normal Click, so
            // any Click subscriber sees CanEdit already false.
            BtnOk.LongClick += (sender, e) =>
            {
                CanEdit = false;
                BtnOk.PerformClick();
            };

            // Per-widget keys are the base key with widgetId appended; the location key has no id
            // and is shared by all widgets.
            var sp = _context.GetSharedPreferences(MyWidget.WidgetPref, FileCreationMode.Private);
            WidgetText = sp.GetString(MyWidget.WidgetText + widgetId, null);
            Location = sp.GetString(MyWidget.DeviceLocation, null);
            
            WriteLog("1 _pannel");
            
            
            // No saved element JSON means a new widget, handled by the else branch at the end
            // instead of building the editor.
            if (WidgetText != null)
            {
                WriteLog("WidgetText != null");

                // The banner is built here but only receives a location-targeted request when both
                // coordinates below parse.
                BannerAd = AdWrapper.ConstructStandardBanner(_context, AdSize.SmartBanner,
                                                             "YOUR_BANNER_AD_UNIT_ID");

                if (!String.IsNullOrEmpty(Location))
                {
                    WriteLog("Location != null");

                    // Everything in this block reads the nested Query.Results.Channel.Item object
                    // of the deserialised weather data.
                    var w = JsonSerializer.DeserializeFromString<WeatherClass>(Location);

                    MInterstitialAd = new InterstitialAd(_context) {AdUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID"};

                    double lat;
                    double lng;

                    // Invariant culture makes a dot decimal separator parse even on devices whose
                    // locale uses commas; both coordinates must parse before the banner and
                    // interstitial are given a location.
                    if (double.TryParse(w.Query.Results.Channel.Item.Lat.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat) &&
                        double.TryParse(w.Query.Results.Channel.Item.Long.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
                    {
                        AdWrapper.CustomBuild(BannerAd, GetMockLocation(lat, lng));
                        RequestNewInterstitial(GetMockLocation(lat, lng));
                    }

                    // Temperatures that already carry a sign, or are exactly "0", are kept as they
                    // are; any other value gets a leading plus, e.g. "12" becomes "+12°C" while
                    // "-3" becomes "-3°C".
                    if (w.Query.Results.Channel.Item.Condition.Temp.Contains('-'))
                    {
                        _strWeather = w.Query.Results.Channel.Item.Condition.Temp + "°C";
                    }
                    else if (w.Query.Results.Channel.Item.Condition.Temp.Contains('+'))
                    {
                        _strWeather = w.Query.Results.Channel.Item.Condition.Temp + "°C";
                    }
                    else if (w.Query.Results.Channel.Item.Condition.Temp == "0")
                    {
                        _strWeather = w.Query.Results.Channel.Item.Condition.Temp + "°C";
                    }
                    else
                    {
                        _strWeather = "+" + w.Query.Results.Channel.Item.Condition.Temp + "°C";
                    }
                }

                
                WriteLog("2 _pannel");

                // The position of each name is the language number stored in Settings.Lang and
                // passed to the MyWidget text helpers, so the order must not change.
                String[] widgetLang = new string[] { "English", "Русский", "Deutsch" };
                var adapterSpinner = new ArrayAdapter<String>(_context, Android.Resource.Layout.SimpleSpinnerItem, widgetLang);
                adapterSpinner.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                _spinner = new Spinner(_context);
                // At 1x1 pixel in the top-left corner the spinner is practically invisible; it is
                // opened only from code by the Lang tool.
                var par0 = new RelativeLayout.LayoutParams(1, 1)
                               {
                                   TopMargin = 0,
                                   LeftMargin = 0
                               };
                _rlroot.AddView(_spinner, par0);
                _spinner.Adapter = adapterSpinner;

                var curLocale = Java.Util.Locale.Default;
                var lang = curLocale.DisplayLanguage;
                // now is captured once here, so hour and minute texts rebuilt by the spinner
                // handler use the time the editor opened, whereas type 9 reads DateTime.Now when
                // the event fires.
                var now = DateTime.Now;
                // Applies the chosen position as the language of the element whose tag is
                // selected, regenerates the text for the language-dependent types 4, 5 and 9, then
                // redraws it; other types only store the new Lang.
                _spinner.ItemSelected += (sender, e) =>
                {
                    WriteLog("_spinner Clicked");
                    foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                    {
                        WriteLog("_spinner subItem.Lang " + subItem.Lang);
                        WriteLog("_spinner subItem.Type " + subItem.Type);
                        subItem.Lang = e.Position;

                        switch (subItem.Type)
                        {
                            case 4:
                                subItem.Text = MyWidget.GetStrFromHour(now.Hour, subItem.Lang);
                                break;
                            case 5:
                                subItem.Text = MyWidget.GetStrFromMin(now.Minute, subItem.Lang);
                                break;
                            case 9:
                                subItem.Text = MyWidget.GetStrFromDays(DateTime.Now.DayOfYear, subItem.Lang);
                                break;
                        }


                        subItem.DisplayText(_context, _rlroot, subItem.Alpha, false);
                    }
                };
                
                // Finds the device language's position: each mismatch advances _posLang, so a
                // match on the second entry leaves it at 1 and selects that entry. Comparison
                // ignores case, so a lowercase display name still matches.
                foreach (var item in widgetLang)
                {
                    if (item.Equals(lang, StringComparison.CurrentCultureIgnoreCase))
                    {
                        _spinner.SetSelection(_posLang);
                        break;
                    }
                    else
                    {
                        ++_posLang;
                    }
                }

                WriteLog("3 _pannel");

                var ivFrame = new ImageView(_context);

                // Without a rect no frame is drawn and element margins stay as saved.
                if (rect != null)
                {
                    // The frame view is one pixel larger than the rect each way; the top margin
                    // subtracts the status bar height to turn the rect's screen coordinates into
                    // root coordinates, as OnTouch does.
                    var par1 = new RelativeLayout.LayoutParams(rect.Right - rect.Left + 1, rect.Bottom - rect.Top + 1)
                                   {
                                       TopMargin = rect.Top - MyWidget.GetStatusBarHeight(_context),
                                       LeftMargin = rect.Left
                                   };
                    _rlroot.AddView(ivFrame, par1);

                    // Draws a 1-pixel white outline inset by 2 and a black one inset by 1, e.g.
                    // for a 400 pixel wide rect the white sides are at 2 and 398 and the black
                    // sides at 1 and 399.
                    using (var bm = Android.Graphics.Bitmap.CreateBitmap(rect.Right - rect.Left, rect.Bottom - rect.Top,
                                                                         Bitmap.Config.Argb8888))
                    using (var c = new Canvas(bm))
                    {

                        var paint = new Paint { Color = Android.Graphics.Color.White };

                        paint.SetStyle(Paint.Style.Stroke);
                        paint.StrokeWidth = 1;

                        var r = new Android.Graphics.Rect { Left = 2, Top = 2, Right = rect.Right - rect.Left - 2, Bottom = rect.Bottom - rect.Top - 2 };
                        c.DrawRect(r, paint);

                        paint.Color = Android.Graphics.Color.Black;
                        var r1 = new Android.Graphics.Rect { Left = 1, Top = 1, Right = rect.Right - rect.Left - 1, Bottom = rect.Bottom - rect.Top - 1 };
                        c.DrawRect(r1, paint);
                        ivFrame.SetImageBitmap(bm);
                    }
                }

                WriteLog("4 _pannel");

                // Saved elements are SaveSettings records; their text is regenerated per type code
                // before each becomes a live Settings.
                var customSettings = JsonSerializer.DeserializeFromString<List<SaveSettings>>(WidgetText);

                Settings = new List<Settings>();

                foreach (var setting in customSettings)
                {
                    // Type codes match the add buttons: 3 hour:minute, 4 hour text, 5 minute text,
                    // 6 hour word, 7 minute word, 8 date, 9 days, 10 battery, 11 weather; any
                    // other type keeps its saved text.
                    switch (setting.Type)
                    {
                        case 3:
                            // Joins the first space-separated word of each helper's string with a
                            // colon.
                            setting.Text =
                                MyWidget.GetStrFromHour(DateTime.Now.Hour, setting.Lang).Split(' ')[0] +
                                ":" + MyWidget.GetStrFromMin(DateTime.Now.Minute, setting.Lang).Split(' ')[0];
                            break;

                        case 4:
                            setting.Text = MyWidget.GetStrFromHour(DateTime.Now.Hour, setting.Lang);
                            break;

                        case 5:
                            setting.Text = MyWidget.GetStrFromMin(DateTime.Now.Minute, setting.Lang);
                            break;

                        case 6:
                            setting.Text = MyWidget.GetStrFromHour(DateTime.Now.Hour, setting.Lang).Split(' ')[0];
                            break;

                        case 7:
                            setting.Text = MyWidget.GetStrFromMin(DateTime.Now.Minute, setting.Lang).Split(' ')[0];
                            break;

                        case 8:
                            // Pads day and month to two digits by hand: day 5 of month 3 gives
                            // "05.03." followed by the year, and day 12 of month 11 gives "12.11."
                            // followed by the year.
                            if (DateTime.Now.Date.Day <= 9)
                            {
                                if (DateTime.Now.Date.Month <= 9)
                                {
                                    setting.Text = "0" + DateTime.Now.Date.Day + ".0" + DateTime.Now.Date.Month + "." + DateTime.Now.Date.Year;
                                }
                                else
                                {
                                    setting.Text = "0" + DateTime.Now.Date.Day + "." + DateTime.Now.Date.Month + "." + DateTime.Now.Date.Year;
                                }
                            }
                            else
                            {
                                if (DateTime.Now.Date.Month <= 9)
                                {
                                    setting.Text = DateTime.Now.Date.Day + ".0" + DateTime.Now.Date.Month + "." + DateTime.Now.Date.Year;
                                }
                                else
                                {
                                    setting.Text = DateTime.Now.Date.Day + "." + DateTime.Now.Date.Month + "." + DateTime.Now.Date.Year;
                                }
                            }
                            break;

                        case 9:
                            setting.Text = MyWidget.GetStrFromDays(DateTime.Now.DayOfYear, setting.Lang);
                            break;

                        case 10:
                            // The battery level is truncated to an integer before the percent sign
                            // is added.
                            setting.Text = (int) MyWidget.GetBatteryLevel(_context) + "%";
                            break;

                        case 11:
                            setting.Text = _strWeather;
                            break;
                    }


                    // Saved margins are relative to the widget; adding the rect's left edge and
                    // its top minus the status bar moves them into root coordinates. This changes
                    // the SaveSettings itself before it is copied into a Settings.
                    if (rect != null)
                    {
                        setting.TopMargin += (rect.Top - MyWidget.GetStatusBarHeight(context));
                        setting.LeftMargin += rect.Left;

                    }

                    Settings.Add(new Settings(setting));

                }

                // Moves the saved text under the old key and deletes the current key, committing
                // synchronously; another editor opened for this widget afterwards finds no text
                // and takes the first-step path unless the key is written again.
                var spEdit = sp.Edit();
                spEdit.PutString(MyWidget.WidgetText_old + widgetId, sp.GetString(MyWidget.WidgetText + widgetId, null));
                spEdit.Remove(MyWidget.WidgetText + widgetId);
                spEdit.Commit();

                // Every element image gets this instance as its touch listener; OnTouch then
                // ignores all but the selected tag.
                foreach (var item in Settings)
                {
                    item.DisplayText(_context, rlroot, 355, true);
                    item.Image.SetOnTouchListener(this);
                }

                // Order matters: the plus handler uses Ivmenu and SwElements, and the add handlers
                // use both Ivplus and Ivmenu, so all three must exist before any of them is
                // clicked.
                DisplayMenuButton();
                DisplayPlusButton();
                DisplayElementsPannel();
                SwElements.Visibility = ViewStates.Gone;
                BtnOk.Visibility = ViewStates.Visible;
                BtnOk.BringToFront();

                // The banner row sits 30*Scale above the bottom bar: with Height 1920 and Scale 1
                // its top is 1920-120-84-30 = 1686, as Convert.ToInt32 rounds 84.375 to 84.
                layout = new LinearLayout(_context);
                var par4 = new RelativeLayout.LayoutParams(ConfigActivity.Width,
                                                           Convert.ToInt32(84.375*Scale))
                               {
                                   TopMargin =
                                       ConfigActivity.Height - Convert.ToInt32(120*Scale) -
                                       Convert.ToInt32(84.375*Scale) - Convert.ToInt32(30*Scale),
                                   LeftMargin = 0
                               };
                _rlroot.AddView(layout, par4);
                layout.AddView(BannerAd);

                WriteLog("10 _pannel");

                IsFirstStep = false;

                // The help overlay appears until its last step writes false to this per-widget
                // flag; a missing flag reads as true, so each widget shows it once.
                if(sp.GetBoolean("FAQ_" + widgetId, true))
                {
                WriteLog("Start mini FAQ");
                _faq = true;
                var rlFaQ = new RelativeLayout(_context);
                var par2 = new RelativeLayout.LayoutParams(ConfigActivity.Width, ConfigActivity.Height)
                               {
                                   TopMargin = 0,
                                   LeftMargin = 0
                               };
                _rlroot.AddView(rlFaQ, par2);
                // Translucent black layer over the whole root; each click on it advances numClicks
                // through the help steps.
                rlFaQ.SetBackgroundColor(Android.Graphics.Color.Argb(200, 0, 0, 0));
                var txtMenu = new TextView(_context);
                var ivFaqMenu = new ImageView(_context);
                // Step counter shared by every run of the click lambda below, so it persists
                // between clicks.
                int numClicks = 0;
                var ivFaqSave = new ImageView(_context);
                var txtSave = new TextView(_context);
                var txtResize = new TextView(_context);
                // Steps: 0 menu hint with a copy of the menu icon, 1 save hint with a copy of the
                // save icon, 2 resizing text, 3 rating text, 4 hide and remember. Each step hides
                // the previous step's views; case 4 does not advance numClicks.
                rlFaQ.Click += (sender, e) =>
                {
                    switch (numClicks)
                    {
                        case 0:
                            txtMenu.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
                            txtMenu.TextSize = 30;
                            txtMenu.Gravity = GravityFlags.Center;
                            txtMenu.SetTextColor(Color.White);
                            // _posLang 1 is the second spinner entry; every other value, including
                            // 3 for no match, gets the English text.
                            if (_posLang == 1)
                            {
                                txtMenu.Text = "Длительное нажатие для настройки погоды";
                            }
                            else
                            {
                                txtMenu.Text = "Long press to change location";
                            }
                            // The text box is two thirds of the width and as tall as the screen is
                            // wide, ending where the bottom buttons begin: Width 1080, Height 1920
                            // and Scale 1 give top 740 and bottom 1820 = 1920-100.
                            var parTxtMenu = new RelativeLayout.LayoutParams(ConfigActivity.Width * 2 / 3,
                                                                         ConfigActivity.Width)
                                           {
                                               TopMargin = ConfigActivity.Height - Convert.ToInt32(100 * Scale) - ConfigActivity.Width,
                                               BottomMargin = Convert.ToInt32(100 * Scale),
                                               LeftMargin = 0
                                           };

                            rlFaQ.AddView(txtMenu, parTxtMenu);
                            // Same place as Ivmenu so the hint sits over the real button; faq true
                            // paints a black disc with white text.
                            var par7 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                            {
                                TopMargin = ConfigActivity.Height - Convert.ToInt32(100*Scale),
                                LeftMargin = Convert.ToInt32(10*Scale)
                            };
                            rlFaQ.AddView(ivFaqMenu, par7);
                            SetIvBitmapCircleText(ivFaqMenu, "≡", 50, false, false, true);
                            numClicks++;
                            break;

                        case 1:
                            txtMenu.Visibility = ViewStates.Gone;
                            ivFaqMenu.Visibility = ViewStates.Gone;
                            txtSave.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
                            txtSave.TextSize = 30;
                            txtSave.Gravity = GravityFlags.Center;
                            txtSave.SetTextColor(Color.White);
                            if (_posLang == 1)
                            {
                                txtSave.Text = "Длительное нажатие, чтобы сделать виждет нередактируемым";
                            }
                            else
                            {
                                txtSave.Text = "Long press to make the widget not editable";
                            }
                            // A left margin of Width/3/2 centres the two-thirds-wide box, e.g. 180
                            // on each side for Width 1080.
                            var parTxtSave = new RelativeLayout.LayoutParams(ConfigActivity.Width * 2 / 3,
                                                                         ConfigActivity.Width)
                                           {
                                               TopMargin = ConfigActivity.Height - Convert.ToInt32(100 * Scale) - ConfigActivity.Width,
                                               BottomMargin = Convert.ToInt32(100 * Scale),
                                               LeftMargin = ConfigActivity.Width / 3 / 2
                                           };

                            rlFaQ.AddView(txtSave, parTxtSave);

                            // Same position as BtnOk, so the hint covers the real save button.
                            var par8 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                            {
                                TopMargin = ConfigActivity.Height - Convert.ToInt32(100*Scale),
                                LeftMargin = ConfigActivity.Width/2 - Convert.ToInt32(40*Scale)
                            };
                            rlFaQ.AddView(ivFaqSave, par8);
                            SetIvBitmapCircleText(ivFaqSave, "Save", 30, false, false, true);

                            numClicks++;
                            break;

                        case 2:
                            txtSave.Visibility = ViewStates.Gone;
                            ivFaqSave.Visibility = ViewStates.Gone;
                            // Loads the font asset again on each step; CreateFromAsset throws if
                            // the asset path is not in the package.
                            txtResize.SetTypeface(Typeface.CreateFromAsset(_context.Assets, "fonts/9.otf"), TypefaceStyle.Normal);
                            txtResize.TextSize = 25;
                            txtResize.Gravity = GravityFlags.Center;
                            txtResize.SetTextColor(Color.White);
                            if(_posLang == 1)
                            {
                                txtResize.Text = "Чтобы изменить размеры виджета нужно выбрать виджет на экране длинным нажатием по нему, а затем изменить его размеры, потянув за край. Элементы выходящие за прямоуголную рамку, отображаться не будут." +
                                    Environment.NewLine + "Свойства последнего выбранного элемента наследуются новым элементом.";
                            } else
                            {
                                txtResize.Text = "To resize a widget, select the widget on the screen long press on it, and then resize it by dragging the edge. Elements beyond the rectangular frame will not be displayed." + 
                                    Environment.NewLine + "The properties of the last selected element inherited by the new element.";
                            }
                            var par23 = new RelativeLayout.LayoutParams(ConfigActivity.Width - Convert.ToInt32(20 * Scale),
                                                                         ConfigActivity.Height)
                            {
                                TopMargin = 0,
                                LeftMargin = Convert.ToInt32(10 * Scale)
                            };
                            rlFaQ.AddView(txtResize, par23);
                            numClicks++;
                            break;

                        case 3:
                            txtResize.Visibility = ViewStates.Gone;

                            
                            var txtRating = new TextView(_context);
                            
                            txtRating.SetTypeface(Typeface.CreateFromAsset(_context.Assets, "fonts/9.otf"), TypefaceStyle.Normal);
                            txtRating.TextSize = 35;
                            txtRating.Gravity = GravityFlags.Center;
                            txtRating.SetTextColor(Color.White);
                            if(_posLang == 1)
                            {
                                txtRating.Text = "Не забудьте оценить приложение! Для меня это важно!" + Environment.NewLine + "Благодарю!)))";
                            } else
                            {
                                txtRating.Text = "Don't forget to leave your rating! It's important for me!" + Environment.NewLine + "Thank you!)))";
                            }
                            var par9 = new RelativeLayout.LayoutParams(ConfigActivity.Width - Convert.ToInt32(20 * Scale),
                                                                         ConfigActivity.Height)
                            {
                                TopMargin = 0, LeftMargin = Convert.ToInt32(10 * Scale)
                            };
                            rlFaQ.AddView(txtRating, par9);

                            numClicks++;
                            break;
                        case 4:
                            // Final step hides the overlay, clears _faq and stores false for this
                            // widget so the overlay is skipped next time.
                            rlFaQ.Visibility = ViewStates.Gone;
                            _faq = false;
                            var faqEdit = sp.Edit();
                            faqEdit.PutBoolean("FAQ_" + widgetId, false);
                            faqEdit.Commit();
                            break;

                    }
                };
                // Runs step 0 at once so the first hint appears without a tap.
                rlFaQ.PerformClick();
                }
            }
            else
            {
                
                // First-step state: one default element and no editor views, banner or overlay, so
                // ToFront and the panel methods cannot be used.
                IsFirstStep = true;
                Settings = new List<Settings>();
                Settings.Add(new Settings(new SaveSettings()));
            }
        }


        /// <summary>
        /// Builds a Location carrying the "gps" provider name and only latitude and longitude, used
        /// just to target ad requests.
        /// </summary>
        static Android.Locations.Location GetMockLocation(double latitude, double longitude)
        {
            return new Android.Locations.Location("gps") {Latitude = latitude, Longitude = longitude};
        }

        /// <summary>
        /// Requires MInterstitialAd to exist; the constructor creates it immediately before the
        /// only call.
        /// </summary>
        private void RequestNewInterstitial(Android.Locations.Location location)
        {
            var adRequest = new AdRequest.Builder().SetLocation(location).Build();
            MInterstitialAd.LoadAd(adRequest);
        }

        /// <summary>
        /// Raises the banner row, numbers column and bottom buttons above element images that were
        /// just redrawn. Needs layout, SwNumbers and Ivdown to exist, i.e. the saved-text path and
        /// an opened numbers menu.
        /// </summary>
        public void ToFront()
        {
            layout.BringToFront();
            SwNumbers.BringToFront();
            Ivmenu.BringToFront();
            Ivdown.BringToFront();
            Ivplus.BringToFront();
            BtnOk.BringToFront();
        }

        /// <summary>
        /// Builds the right-hand column of add buttons, one per element type, each 84*Scale below
        /// the previous one. Sample texts are read once here, so new elements start with the time
        /// and battery level from when this panel was built.
        /// </summary>
        public void DisplayElementsPannel()
        {
            try
            {
                var ivWeather = new ImageView(_context);

                SwElements = new ScrollView(_context);
                SwElements.SetBackgroundColor(Android.Graphics.Color.Argb(150, 224, 224, 224));
                // The column is 100*Scale wide against the right edge and stops at the top of the
                // bottom bar.
                var par6 = new RelativeLayout.LayoutParams(Convert.ToInt32(100 * Scale),
                                                           ConfigActivity.Height - Convert.ToInt32(120*Scale))
                               {
                                   TopMargin = 0,
                                   LeftMargin = ConfigActivity.Width - Convert.ToInt32(100 * Scale)
                               };
                _rlroot.AddView(SwElements, par6);
                SwElements.Visibility = ViewStates.Gone;
                var rlpannel1 = new RelativeLayout(_context);

                var par1 = new RelativeLayout.LayoutParams(Convert.ToInt32(100 * Scale),
                                                           ViewGroup.LayoutParams.WrapContent);
                SwElements.AddView(rlpannel1, par1);

                var strHour = MyWidget.GetStrFromHour(DateTime.Now.Hour, _posLang);
                var strMinute = MyWidget.GetStrFromMin(DateTime.Now.Minute, _posLang);
                var strBattery = ((int) MyWidget.GetBatteryLevel(_context)).ToString();
                int numElements = 0;

                var ivDisplayTimeInDigit = new ImageView(_context);
                // numElements++ uses the current slot and then advances: slot 0 lands at 10*Scale
                // and slot 2 at (10+168)*Scale, i.e. 178 at Scale 1.
                var par11 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                {
                                    TopMargin = Convert.ToInt32((10 + numElements++ * 84) * Scale),
                                    LeftMargin = Convert.ToInt32(10 * Scale)
                                };
                rlpannel1.AddView(ivDisplayTimeInDigit, par11);
                SetIvBitmapCircleText(ivDisplayTimeInDigit,
                                      strHour.Split(' ')[0] + ":" + strMinute.Split(' ')[0], 30);

                var ivDisplayHoursInDigit = new ImageView(_context);
                var par2 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                               {
                                   TopMargin = Convert.ToInt32((10 + numElements++ * 84) * Scale),
                                   LeftMargin = Convert.ToInt32(10 * Scale)
                               };
                rlpannel1.AddView(ivDisplayHoursInDigit, par2);
                SetIvBitmapCircleText(ivDisplayHoursInDigit, strHour.Split(' ')[0] + "h", 35);

                var ivDisplayMinutesInDigit = new ImageView(_context);
                var par3 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                               {
                                   TopMargin = Convert.ToInt32((10 + numElements++ * 84) * Scale),
                                   LeftMargin = Convert.ToInt32(10 * Scale)
                               };
                rlpannel1.AddView(ivDisplayMinutesInDigit, par3);
                SetIvBitmapCircleText(ivDisplayMinutesInDigit, strMinute.Split(' ')[0] + "m", 35);

                var ivDisplayHoursInText = new ImageView(_context);
                var par4 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                               {
                                   TopMargin = Convert.ToInt32((10 + numElements++ * 84) * Scale),
                                   LeftMargin = Convert.ToInt32(10 * Scale)
                               };
                rlpannel1.AddView(ivDisplayHoursInText, par4);
                SetIvBitmapCircleText(ivDisplayHoursInText, strHour.Split(' ')[0], 35);

                var ivDisplayMinutesInText = new ImageView(_context);
                var par5 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                               {
                                   TopMargin = Convert.ToInt32((10 + numElements++ * 84) * Scale),
                                   LeftMargin = Convert.ToInt32(10 * Scale)
                               };
                rlpannel1.AddView(ivDisplayMinutesInText, par5);
                SetIvBitmapCircleText(ivDisplayMinutesInText, strMinute.Split(' ')[0], 35);

                var ivDisplayDateInDigit = new ImageView(_context);
                var par6a = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                               {
                                   TopMargin = Convert.ToInt32((10 + numElements++ * 84) * Scale),
                                   LeftMargin = Convert.ToInt32(10 * Scale)
                               };
                rlpannel1.AddView(ivDisplayDateInDigit, par6a);
                SetIvBitmapCircleText(ivDisplayDateInDigit, "Date", 30);

                var ivDisplayDaysPassed = new ImageView(_context);
                var par7 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                               {
                                   TopMargin = Convert.ToInt32((10 + numElements++ * 84) * Scale),
                                   LeftMargin = Convert.ToInt32(10 * Scale)
                               };
                rlpannel1.AddView(ivDisplayDaysPassed, par7);
                SetIvBitmapCircleText(ivDisplayDaysPassed, "Days", 30);

                var ivBatteryLevel = new ImageView(_context);
                var par8 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                               {
                                   TopMargin = Convert.ToInt32((10 + numElements++ * 84) * Scale),
                                   LeftMargin = Convert.ToInt32(10 * Scale)
                               };
                rlpannel1.AddView(ivBatteryLevel, par8);
                SetIvBitmapCircleText(ivBatteryLevel, strBattery + "%", 30);

                // The weather button takes the next slot without advancing because it is last; the
                // button and its handler exist only when a location is stored.
                if (!String.IsNullOrEmpty(Location))
                {
                    var par9 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                    {
                        TopMargin = Convert.ToInt32((10 + numElements*84)*Scale),
                        LeftMargin = Convert.ToInt32(10*Scale)
                    };
                    rlpannel1.AddView(ivWeather, par9);
                    SetIvBitmapCircleText(ivWeather, _strWeather, 30);
                }

                // Each add handler picks the lowest tag not in use, creates the element of its
                // type inheriting LastSetting, then closes this column through Ivplus and opens
                // the numbers column through Ivmenu.
                ivDisplayTimeInDigit.Click += (sender, e) =>
                {
                    var iL = new List<int>();
                    int tag = 0;
                    foreach (var item in Settings)
                    {
                        iL.Add(item.Tag);
                    }
                    // Scans 0..Count-1 for the first unused tag; when all are taken tag ends at
                    // Count. Tags {0,1,3} give 2, tags {0,1,2} give 3, tags {1,2} give 0.
                    for (var i = 0; i < Settings.Count; i++)
                    {
                        if (!iL.Contains(i))
                        {
                            tag = i;
                            break;
                        }
                        else
                        {
                            tag++;
                        }
                    }
                    // Type 3 starts with the combined hour:minute text.
                    var item1 = new Settings(_context, _rlroot, strHour.Split(' ')[0] + ":" + strMinute.Split(' ')[0],
                                             tag, 3, _posLang, LastSetting);
                    item1.Image.SetOnTouchListener(this);
                    Settings.Add(item1);
                    // The plus toggle is in its open state here, so this click hides SwElements
                    // and restores Ivmenu and BtnOk; Ivmenu's click then opens the numbers column,
                    // where the new element's editor opens.
                    Ivplus.PerformClick();
                    Ivmenu.PerformClick();
                };

                ivDisplayHoursInDigit.Click += (sender, e) =>
                {
                    var iL = new List<int>();
                    var tag = 0;
                    foreach (var item in Settings)
                    {
                        iL.Add(item.Tag);
                    }
                    for (var i = 0; i < Settings.Count; i++)
                    {
                        if (!iL.Contains(i))
                        {
                            tag = i;
                            break;
                        }
                        else
                        {
                            tag++;
                        }
                    }
                    // Type 4 keeps the whole hour phrase, which depends on the language.
                    var item1 = new Settings(_context, _rlroot, strHour, tag, 4, _posLang, LastSetting);
                    item1.Image.SetOnTouchListener(this); 
                    
                    Settings.Add(item1);
                    Ivplus.PerformClick();
                    Ivmenu.PerformClick();
                };

                ivDisplayMinutesInDigit.Click += (sender, e) =>
                {
                    var iL = new List<int>();
                    int tag = 0;
                    foreach (var item in Settings)
                    {
                        iL.Add(item.Tag);
                    }
                    for (var i = 0; i < Settings.Count; i++)
                    {
                        if (!iL.Contains(i))
                        {
                            tag = i;
                            break;
                        }
                        else
                        {
                            tag++;
                        }
                    }
                    var item1 = new Settings(_context, _rlroot, strMinute, tag, 5, _posLang, LastSetting);
                    item1.Image.SetOnTouchListener(this); 
                    
                    Settings.Add(item1);
                    Ivplus.PerformClick();
                    Ivmenu.PerformClick();
                };

                ivDisplayHoursInText.Click += (sender, e) =>
                {
                    var iL = new List<int>();
                    var tag = 0;
                    foreach (var item in Settings)
                    {
                        iL.Add(item.Tag);
                    }
                    for (var i = 0; i < Settings.Count; i++)
                    {
                        if (!iL.Contains(i))
                        {
                            tag = i;
                            break;
                        }
                        else
                        {
                            tag++;
                        }
                    }
                    // Types 6 and 7 use only the first word of the phrase.
                    var item1 = new Settings(_context, _rlroot, strHour.Split(' ')[0], tag, 6, _posLang, LastSetting);
                    item1.Image.SetOnTouchListener(this); 

                    Settings.Add(item1);
                    Ivplus.PerformClick();
                    Ivmenu.PerformClick();
                };

                ivDisplayMinutesInText.Click += (sender, e) =>
                {
                    var iL = new List<int>();
                    int tag = 0;
                    foreach (var item in Settings)
                    {
                        iL.Add(item.Tag);
                    }
                    for (var i = 0; i < Settings.Count; i++)
                    {
                        if (!iL.Contains(i))
                        {
                            tag = i;
                            break;
                        }
                        else
                        {
                            tag++;
                        }
                    }
                    var item1 = new Settings(_context, _rlroot, strMinute.Split(' ')[0], tag, 7, _posLang, LastSetting);
                    item1.Image.SetOnTouchListener(this); 

                    Settings.Add(item1);
                    Ivplus.PerformClick();
                    Ivmenu.PerformClick();
                };

                ivDisplayDateInDigit.Click += (sender, e) =>
                {
                    var iL = new List<int>();
                    int tag = 0;
                    foreach (var item in Settings)
                    {
                        iL.Add(item.Tag);
                    }
                    for (var i = 0; i < Settings.Count; i++)
                    {
                        if (!iL.Contains(i))
                        {
                            tag = i;
                            break;
                        }
                        else
                        {
                            tag++;
                        }
                    }
                    // Date text here is day.month.year without padding, e.g. day 5 of month 3
                    // gives 5.3 followed by the year.
                    var item1 = new Settings(_context, _rlroot,
                                             DateTime.Now.Date.Day + "." + DateTime.Now.Date.Month + "." +
                                             DateTime.Now.Date.Year, tag, 8, _posLang, LastSetting);
                    item1.Image.SetOnTouchListener(this);

                    Settings.Add(item1);
                    Ivplus.PerformClick();
                    Ivmenu.PerformClick();
                };

                ivDisplayDaysPassed.Click += (sender, e) =>
                {
                    var iL = new List<int>();
                    int tag = 0;
                    foreach (var item in Settings)
                    {
                        iL.Add(item.Tag);
                    }
                    for (var i = 0; i < Settings.Count; i++)
                    {
                        if (!iL.Contains(i))
                        {
                            tag = i;
                            break;
                        }
                        else
                        {
                            tag++;
                        }
                    }
                    // The days text is requested in the device language, _posLang.
                    var item1 = new Settings(_context, _rlroot, MyWidget.GetStrFromDays(DateTime.Now.DayOfYear, _posLang),
                                             tag, 9, _posLang, LastSetting);
                    item1.Image.SetOnTouchListener(this); 

                    Settings.Add(item1);
                    Ivplus.PerformClick();
                    Ivmenu.PerformClick();
                };

                ivBatteryLevel.Click += (sender, e) =>
                {
                    var iL = new List<int>();
                    int tag = 0;
                    foreach (var item in Settings)
                    {
                        iL.Add(item.Tag);
                    }
                    for (var i = 0; i < Settings.Count; i++)
                    {
                        if (!iL.Contains(i))
                        {
                            tag = i;
                            break;
                        }
                        else
                        {
                            tag++;
                        }
                    }
                    var item1 = new Settings(_context, _rlroot, strBattery + "%", tag, 10, _posLang, LastSetting);
                    item1.Image.SetOnTouchListener(this); 

                    Settings.Add(item1);
                    Ivplus.PerformClick();
                    Ivmenu.PerformClick();
                };

                if (!String.IsNullOrEmpty(Location))
                {
                    ivWeather.Click += (sender, e) =>
                    {
                        var iL = new List<int>();
                        int tag = 0;
                        foreach (var item in Settings)
                        {
                            iL.Add(item.Tag);
                        }
                        for (var i = 0; i < Settings.Count; i++)
                        {
                            if (!iL.Contains(i))
                            {
                                tag = i;
                                break;
                            }
                            else
                            {
                                ++tag;
                            }
                        }
                        // A weather element copies _strWeather as formatted in the constructor.
                        var item1 = new Settings(_context, _rlroot,_strWeather, tag, 11, _posLang, LastSetting);
                        item1.Image.SetOnTouchListener(this); 

                        Settings.Add(item1);
                        Ivplus.PerformClick();
                        Ivmenu.PerformClick();
                    };
                }
            }
            catch (PackageManager.NameNotFoundException e)
            {
                WriteLog("Error Package name not found " + e);

            }

        }

        /// <summary>
        /// Creates the bottom-right plus button that toggles the add column. clicked starts true,
        /// so the first tap opens the column and the next one closes it.
        /// </summary>
        public void DisplayPlusButton()
        {
            try
            {
                Ivplus = new ImageView(_context);
                var par9 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                               {
                                   TopMargin = ConfigActivity.Height - Convert.ToInt32(100 * Scale),
                                   LeftMargin = ConfigActivity.Width - Convert.ToInt32(90 * Scale)
                               };
                _rlroot.AddView(Ivplus, par9);
                SetIvBitmapCircleText(Ivplus, "+", 50);
                var clicked = true;

                Ivplus.Click += (sender, e) =>
                {
                    if (clicked)
                    {
                        // When Ivmenu is hidden, the numbers column is open, and Ivdown's click
                        // runs first to close or collapse it.
                        if (Ivmenu.Visibility == ViewStates.Gone)
                        {
                            Ivdown.PerformClick();
                        }
                        Ivmenu.Visibility = ViewStates.Gone;
                        // The icon shows V while the column is open and + while it is closed.
                        SetIvBitmapCircleText(Ivplus, "V", 50);
                        SwElements.Visibility = ViewStates.Visible;
                        BtnOk.Visibility = ViewStates.Gone;
                        SwElements.BringToFront();
                    }
                    else
                    {
                        Ivmenu.Visibility = ViewStates.Visible;
                        SetIvBitmapCircleText(Ivplus, "+", 50);
                        SwElements.Visibility = ViewStates.Gone;
                        BtnOk.Visibility = ViewStates.Visible;
                    }
                    clicked = !clicked;
                };
            }
            catch (PackageManager.NameNotFoundException e)
            {
                WriteLog("Error Package name not found " + e);

            }
        }

        /// <summary>
        /// Builds the left column with one numbered button per element plus the Ivdown toggle; it
        /// runs on every menu open, after the previous contents were cleared. Tapping a number
        /// starts an editing session for that element which lasts until the tick button; block,
        /// shared by all closures here, stops a second session starting meanwhile.
        /// </summary>
        private void DisplayNumbersPannel()
        {
            try
            {
                var block = false;
                SwNumbers = new ScrollView(_context);
                SwNumbers.SetBackgroundColor(Android.Graphics.Color.Argb(150, 224, 224, 224));
                var par4 = new RelativeLayout.LayoutParams(Convert.ToInt32(100 * Scale),
                                                           ConfigActivity.Height - Convert.ToInt32(120*Scale))
                               {
                                   TopMargin = 0,
                                   LeftMargin = 0
                               };
                _rlroot.AddView(SwNumbers, par4);

                Ivdown = new ImageView(_context);
                var par3 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                               {
                                   TopMargin = ConfigActivity.Height - Convert.ToInt32(100 * Scale),
                                   LeftMargin = Convert.ToInt32(10 * Scale)
                               };
                _rlroot.AddView(Ivdown, par3);
                SetIvBitmapCircleText(Ivdown, "V", 40);
                var clicked = false;
                Ivdown.Visibility = ViewStates.Gone;
                // Three cases: clicked true re-shows a collapsed column; otherwise, with no editor
                // open, it closes the menu through Ivmenu; during editing it collapses the column
                // and hides Ivmenu. In the middle case clicked is flipped twice and so stays
                // false.
                Ivdown.Click += (sender, e) =>
                {
                    if (clicked)
                    {
                        SetIvBitmapCircleText(Ivdown, "V", 40);
                        SwNumbers.Visibility = ViewStates.Visible;
                    }
                    else if (!block)
                    {
                        Ivmenu.PerformClick();
                        Ivmenu.Visibility = ViewStates.Visible;
                        clicked = !clicked;
                    }
                    else
                    {
                        SetIvBitmapCircleText(Ivdown, "Ʌ", 40);
                        SwNumbers.Visibility = ViewStates.Gone;
                        Ivmenu.Visibility = ViewStates.Gone;
                    }
                    clicked = !clicked;
                };
                var rlpannel1 = new RelativeLayout(_context);
    
                var par1 = new RelativeLayout.LayoutParams(Convert.ToInt32(100 * Scale),
                                                           ViewGroup.LayoutParams.WrapContent);
                SwNumbers.AddView(rlpannel1, par1);
                var listIvNumbers = new List<ImageView>();

                foreach (var item in Settings)
                {
                    var iv = new ImageView(_context);
                    listIvNumbers.Add(iv);
                    // Buttons are placed by tag, not list order, so tag 2 sits at (10+168)*Scale
                    // even when tag 1 has been deleted.
                    var par2 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                   {
                                       TopMargin = Convert.ToInt32((10 + item.Tag * 84) * Scale),
                                       LeftMargin = Convert.ToInt32(10 * Scale)
                                   };
                    rlpannel1.AddView(iv, par2);

                    SetIvBitmapCircleText(iv, item.Tag.ToString(), 50);

                    iv.Click += (sender, e) =>
                    {
                        if (block)
                        {
                            return;
                        }
                        block = true;

                        // These three TextViews are looked up in the root by resource id and act
                        // as readouts for whichever sliders are active; they show 0 until a tool
                        // loads values.
                        var tv5 = (TextView)_rlroot.FindViewById(Resource.Id.tv5);
                        var tv6 = (TextView)_rlroot.FindViewById(Resource.Id.tv6);
                        var tv7 = (TextView)_rlroot.FindViewById(Resource.Id.tv7);
                        tv5.Visibility = ViewStates.Visible;
                        tv6.Visibility = ViewStates.Visible;
                        tv7.Visibility = ViewStates.Visible;
                        tv5.Text = "0";
                        tv6.Text = "0";
                        tv7.Text = "0";

                        // Number buttons are hidden so the tool buttons can use the same column.
                        foreach (var item2 in listIvNumbers)
                        {
                            item2.Visibility = ViewStates.Gone;
                        }

                        // From here on OnTouch, the spinner and every slider act on this element
                        // only.
                        ConfigActivity.SelectedTag = item.Tag;

                        // The selected element is redrawn with false and all others with true;
                        // ToFront after each keeps the panels above the redrawn images.
                        foreach (var numItem in Settings)
                        {
                            if (numItem.Tag != item.Tag)
                                numItem.DisplayText(_context, _rlroot, numItem.Alpha, true);
                            else
                                numItem.DisplayText(_context, _rlroot, numItem.Alpha, false);

                            ToFront();
                        }

                        var ivlist = new List<ImageView>();
                        var ivok = new ImageView(_context);

                        var ivAlpha = new ImageView(_context){Tag = "Alpha"};
                        var ivRgb = new ImageView(_context){Tag = "RGB"};
                        var ivSize = new ImageView(_context){Tag = "Size"};
                        var ivXyz = new ImageView(_context){Tag = "XYZ"};
                        var ivFont = new ImageView(_context){Tag = "Font"};

                        var ivSetBold = new ImageView(_context){Tag = "Bold"};
                        ImageView ivLanguage = null;
                        // Only types 4, 5 and 9 have language-dependent text, so only they get a
                        // Lang button; ivLanguage stays null otherwise and every later use is
                        // behind the same check.
                        if (item.Type == 4 | item.Type == 5 | item.Type == 9)
                        {
                            ivLanguage = new ImageView(_context){Tag = "Lang"};
                        }
                        var ivStyle = new ImageView(_context){Tag = "F&S"};
                        var ivDrawTextOnPath = new ImageView(_context){Tag = "circle"};
                        var ivX = new ImageView(_context){Tag = "✖"};

                        // ivlist holds the tool buttons, without the tick, so ivX can repaint
                        // their labels and ivok can remove them all.
                        ivlist.Add(ivAlpha);
                        ivlist.Add(ivRgb);
                        ivlist.Add(ivSize);
                        ivlist.Add(ivXyz);
                        ivlist.Add(ivFont);

                        ivlist.Add(ivSetBold);

                        if (item.Type == 4 | item.Type == 5 | item.Type == 9)
                        {
                            ivlist.Add(ivLanguage);
                        }

                        ivlist.Add(ivStyle);
                        ivlist.Add(ivDrawTextOnPath);
                        ivlist.Add(ivX);

                        // Three sliders shared by all tools, stacked above the bottom: sb2 at
                        // 160*Scale from the bottom, sb1 at 110, sb at 60, each Width-140*Scale
                        // wide from 120*Scale. They start hidden and ivok removes them from the
                        // root.
                        var sb = new SeekBar(_context);
                        var par14 = new RelativeLayout.LayoutParams(ConfigActivity.Width - Convert.ToInt32(140 * Scale), Convert.ToInt32(40 * Scale))
                                        {
                                            TopMargin = ConfigActivity.Height - Convert.ToInt32(60 * Scale),
                                            LeftMargin = Convert.ToInt32(120 * Scale)
                                        };
                        _rlroot.AddView(sb, par14);

                        var sb1 = new SeekBar(_context);
                        var par15 = new RelativeLayout.LayoutParams(ConfigActivity.Width - Convert.ToInt32(140 * Scale), Convert.ToInt32(40 * Scale))
                                        {
                                            TopMargin = ConfigActivity.Height - Convert.ToInt32(110 * Scale),
                                            LeftMargin = Convert.ToInt32(120 * Scale)
                                        };
                        _rlroot.AddView(sb1, par15);

                        var sb2 = new SeekBar(_context);
                        var par16 = new RelativeLayout.LayoutParams(ConfigActivity.Width - Convert.ToInt32(140 * Scale), Convert.ToInt32(40 * Scale))
                                        {
                                            TopMargin = ConfigActivity.Height - Convert.ToInt32(160 * Scale),
                                            LeftMargin = Convert.ToInt32(120 * Scale)
                                        };
                        _rlroot.AddView(sb2, par16);

                        sb.Visibility = ViewStates.Gone;
                        sb1.Visibility = ViewStates.Gone;
                        sb2.Visibility = ViewStates.Gone;

                        // event procedures

                        var alphaDelegateSeted = false;
                        // Each flag records whether that tool's handlers are subscribed to the
                        // sliders, so Delegate_Del can remove exactly those before another tool
                        // subscribes its own.
                        var rgbDelegateSeted = false;
                        var sizeDelegateSeted = false;
                        var xyzDelegateSeted = false;
                        var fontDelegateSeted = false;
                        var styleDelegateSeted = false;
                        var textOnPathDelegateSeted = false;

                        // Each handler copies one slider into one property of the selected
                        // element, redraws it and updates a readout. Colour readouts are integer
                        // percentages of 255: Red 128 shows 12800/255 = 50%.
                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetRed = (param0, param1) =>
                        {
                            // RedSeekBarValueChange
                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.Red = sb2.Progress;
                                subItem.DisplayText(_context, _rlroot, subItem.Alpha,false);
                                tv5.Text = (subItem.Red * 100 / 255) + "%";
                            }
                            sb2.BringToFront();
                        };
                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetGreen = (param0, param1) =>
                        {
                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.Green = sb1.Progress;
                                subItem.DisplayText(_context, _rlroot, subItem.Alpha,false);
                                tv6.Text = (subItem.Green * 100 / 255) + "%";
                            }
                            sb1.BringToFront();
                        };
                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetBlue = (param0, param1) =>
                        {
                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.Blue = sb.Progress;
                                subItem.DisplayText(_context, _rlroot, subItem.Alpha,false);
                                tv7.Text = (subItem.Blue * 100 / 255) + "%";
                            }
                            sb.BringToFront();
                        };

                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetAlpha = (param0, param1) =>
                        {
                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.Alpha = sb1.Progress;
                                subItem.DisplayText(_context, _rlroot, subItem.Alpha,false);

                                tv5.Text = (subItem.Alpha * 100 / 255) + "%";
                            }
                            sb1.BringToFront();
                        };
                        // The size readout is a percentage of the slider maximum 100*Scale: Size
                        // 75 at Scale 1.5 shows 7500/150 = 50%.
                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetSize = (param0, param1) =>
                        {
                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.Size = sb1.Progress;
                                subItem.DisplayText(_context, _rlroot, subItem.Alpha,false);
                                tv5.Text = (subItem.Size*100/Convert.ToInt32(100*Scale)) + "%";
                            }
                            sb1.BringToFront();


                        };

                        // Angles are written to the element and shown in degrees as the slider
                        // gives them.
                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetX = (param0, param1) =>
                        {
                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.XAngle = sb2.Progress;
                                subItem.DisplayText(_context, _rlroot, subItem.Alpha,false);
                                tv5.Text = subItem.XAngle + "°";
                            }
                            sb2.BringToFront();
                        };
                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetY = (param0, param1) =>
                        {
                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.YAngle = sb1.Progress;
                                subItem.DisplayText(_context, _rlroot, subItem.Alpha,false);
                                tv6.Text = subItem.YAngle + "°";
                            }
                            sb1.BringToFront();
                        };
                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetZ = (param0, param1) =>
                        {
                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.ZAngle = sb.Progress;
                                subItem.DisplayText(_context, _rlroot, subItem.Alpha,false);
                                tv7.Text = subItem.ZAngle + "°";
                            }
                            sb.BringToFront();
                        };
                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetFont = (param0, param1) =>
                        {
                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.Font = sb1.Progress;
                                if (sb1.Progress == 5)
                                {
                                    subItem.Addhw = 50;
                                }
                                subItem.DisplayText(_context, _rlroot, subItem.Alpha,false);
                                tv5.Text = subItem.Font.ToString();
                            }
                            sb1.BringToFront();
                        };
                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetStyle = (param0, param1) =>
                        {
                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.StrokeWidth = sb1.Progress;
                                subItem.DisplayText(_context, _rlroot, subItem.Alpha,false);
                                tv5.Text = subItem.StrokeWidth.ToString();
                            }
                            sb1.BringToFront();
                        };
                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetRadius = (param0, param1) =>
                        {
                           foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.Radius = sb1.Progress;
                                subItem.DisplayText(_context, _rlroot, subItem.Alpha, false);
                                tv5.Text = subItem.Radius.ToString();
                            }
                            sb1.BringToFront();
                        };
                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSethOffset = (param0, param1) => { };
                        // Slider value 0 or 1 becomes Direction, and each change turns the text
                        // 180 degrees while staying within 0..360: with Direction true, ZAngle 270
                        // becomes 90 and 90 becomes 270; with false, 90 becomes 270 and 270
                        // becomes 90.
                        EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetDirection = (param0, param1) =>
                        {
                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.Direction = Convert.ToBoolean(sb.Progress);
                                if (subItem.Direction)
                                {
                                    if (subItem.ZAngle + 180 > 360)
                                    {
                                        subItem.ZAngle -= 180;
                                    }
                                    else
                                    {
                                        subItem.ZAngle += 180;
                                    }
                                }
                                else
                                {
                                    if (subItem.ZAngle - 180 < 0)
                                    {
                                        subItem.ZAngle += 180;
                                    }
                                    else
                                    {
                                        subItem.ZAngle -= 180;
                                    }
                                }

                                subItem.DisplayText(_context, _rlroot, subItem.Alpha,false);
                            }
                            sb.BringToFront();
                        };

                        // buttons of the element editor
                        var buttonIndex = 1;

                        // Tool buttons start at slot 1, leaving slot 0 at 10*Scale for the tick
                        // button.
                        var par17 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                        {
                                            TopMargin = Convert.ToInt32((10 + buttonIndex++ * 84) * Scale),
                                            LeftMargin = Convert.ToInt32(10 * Scale)
                                        };
                        rlpannel1.AddView(ivAlpha, par17);
                        // pro true adds the red Pro label; this button and the XYZ, Font and F&S
                        // buttons call ivPro_Click instead of opening a tool.
                        SetIvBitmapCircleText(ivAlpha, "Alpha", 30, false, true);

                        var par18 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                        {
                                            TopMargin = Convert.ToInt32((10 + buttonIndex++ * 84) * Scale),
                                            LeftMargin = Convert.ToInt32(10 * Scale)
                                        };
                        rlpannel1.AddView(ivRgb, par18);
                        SetIvBitmapCircleText(ivRgb, "RGB", 30);

                        var par19 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                        {
                                            TopMargin = Convert.ToInt32((10 + buttonIndex++ * 84) * Scale),
                                            LeftMargin = Convert.ToInt32(10 * Scale)
                                        };
                        rlpannel1.AddView(ivSize, par19);
                        SetIvBitmapCircleText(ivSize, "Size", 30);

                        var par20 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                        {
                                            TopMargin = Convert.ToInt32((10 + buttonIndex++ * 84) * Scale),
                                            LeftMargin = Convert.ToInt32(10 * Scale)
                                        };
                        rlpannel1.AddView(ivXyz, par20);
                        SetIvBitmapCircleText(ivXyz, "XYZ", 30, false, true);

                        var par21 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                        {
                                            TopMargin = Convert.ToInt32((10 + buttonIndex++ * 84) * Scale),
                                            LeftMargin = Convert.ToInt32(10 * Scale)
                                        };
                        rlpannel1.AddView(ivFont, par21);
                        SetIvBitmapCircleText(ivFont, "Font", 30, false, true);

                        var par22 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                        {
                                            TopMargin = Convert.ToInt32((10 + buttonIndex++ * 84) * Scale),
                                            LeftMargin = Convert.ToInt32(10 * Scale)
                                        };
                        rlpannel1.AddView(ivSetBold, par22);
                        var bold = false;
                        // Reads the selected element's Bolt so the Bold button starts in its
                        // current state; btnContinue draws the label bold when it is on.
                        foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                        {
                            bold = subItem.Bolt;
                        }
                        SetIvBitmapCircleText(ivSetBold, "Bold", 30, bold);

                        if (item.Type == 4 | item.Type == 5 | item.Type == 9)
                        {
                            var par23 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                            {
                                                TopMargin = Convert.ToInt32((10 + buttonIndex++ * 84) * Scale),
                                                LeftMargin = Convert.ToInt32(10 * Scale)
                                            };
                            rlpannel1.AddView(ivLanguage, par23);
                            SetIvBitmapCircleText(ivLanguage, "Lang", 30);
                        }

                        var par24 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                        {
                                            TopMargin = Convert.ToInt32((10 + buttonIndex++ * 84) * Scale),
                                            LeftMargin = Convert.ToInt32(10 * Scale)
                                        };
                        rlpannel1.AddView(ivStyle, par24);
                        var paintStyle = false;
                        foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                        {
                            paintStyle = subItem.PaintStyle;
                        }
                        // The tag text is the label; passing paintStyle as btnContinue also turns
                        // off the outlined F&S look when the style is set.
                        SetIvBitmapCircleText(ivStyle, (string) ivStyle.Tag, 30, paintStyle, true);

                        var par25 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                        {
                                            TopMargin = Convert.ToInt32((10 + buttonIndex++ * 84) * Scale),
                                            LeftMargin = Convert.ToInt32(10 * Scale)
                                        };
                        rlpannel1.AddView(ivDrawTextOnPath, par25);
                        // Local copy of the element's flag for this session; the button label
                        // names what the next tap does.
                        var textOnPath = item.TextOnPath;
                        if (textOnPath)
                        {
                            SetIvBitmapCircleText(ivDrawTextOnPath, "Off circle", 25);
                        }
                        else
                        {
                            SetIvBitmapCircleText(ivDrawTextOnPath, "On circle", 25);
                        }

                        // ivX reuses the last buttonIndex without advancing it.
                        var par26 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                        {
                                            TopMargin = Convert.ToInt32((10 + buttonIndex * 84) * Scale),
                                            LeftMargin = Convert.ToInt32(10 * Scale)
                                        };
                        rlpannel1.AddView(ivX, par26);
                        SetIvBitmapCircleText(ivX, "✖", 30);

                        var par27 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                                        {
                                            TopMargin = Convert.ToInt32(10 * Scale),
                                            LeftMargin = Convert.ToInt32(10 * Scale)
                                        };
                        rlpannel1.AddView(ivok, par27);
                        SetIvBitmapCircleText(ivok, "✔", 30);

                        ivAlpha.Click += ivPro_Click;
                        ivXyz.Click += ivPro_Click;
                        ivFont.Click += ivPro_Click;
                        ivStyle.Click += ivPro_Click;

                        // Order matters: old handlers are removed first, ranges are reset, values
                        // are loaded into the sliders and only then are the colour handlers
                        // attached, so loading values does not write into the element through
                        // another tool's handlers.
                        ivRgb.Click += (sender1, e1) =>
                        {
                            Delegate_Del(sb, sb1, sb2, ref textOnPathDelegateSeted, ref alphaDelegateSeted,
                                         ref rgbDelegateSeted, ref sizeDelegateSeted, ref xyzDelegateSeted,
                                         ref fontDelegateSeted, ref styleDelegateSeted, delegateSetRadius,
                                         delegateSethOffset, delegateSetDirection, delegateSetRed, delegateSetGreen,
                                         delegateSetBlue, delegateSetAlpha, delegateSetSize, delegateSetX,
                                         delegateSetY, delegateSetZ, delegateSetFont, delegateSetStyle);
                            sb.Visibility = ViewStates.Visible;
                            sb1.Visibility = ViewStates.Visible;
                            sb2.Visibility = ViewStates.Visible;
                            tv5.Visibility = ViewStates.Visible;
                            tv6.Visibility = ViewStates.Visible;
                            tv7.Visibility = ViewStates.Visible;
                            // Setting Max to 0 first clamps each slider's progress to 0 before the
                            // real 0..255 range is set.
                            sb.Max = 0;
                            sb.Max = 255;
                            sb1.Max = 0;
                            sb1.Max = 255;
                            sb2.Max = 0;
                            sb2.Max = 255;

                            // With the editor open this takes Ivdown's block branch, collapsing or
                            // re-showing the numbers column so the sliders are reachable.
                            Ivdown.PerformClick();
                            // Листаем и находим тот который мы выбрали.

                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                sb2.Progress = subItem.Red;
                                sb1.Progress = subItem.Green;
                                sb.Progress = subItem.Blue;
                                tv5.Text = (subItem.Red * 100 / 255) + "%";
                                tv6.Text = (subItem.Green * 100 / 255) + "%";
                                tv7.Text = (subItem.Blue * 100 / 255) + "%";
                            }
                            if (rgbDelegateSeted)
                            {
                                return;
                            }
                            sb.ProgressChanged += delegateSetBlue;
                            sb1.ProgressChanged += delegateSetGreen;
                            sb2.ProgressChanged += delegateSetRed;

                            rgbDelegateSeted = true;
                        };
                        // Size uses only sb1 and tv5, with a range of 0 to 100*Scale.
                        ivSize.Click += (sender1, e1) =>
                        {
                            Delegate_Del(sb, sb1, sb2, ref textOnPathDelegateSeted, ref alphaDelegateSeted,
                                         ref rgbDelegateSeted, ref sizeDelegateSeted, ref xyzDelegateSeted,
                                         ref fontDelegateSeted, ref styleDelegateSeted, delegateSetRadius,
                                         delegateSethOffset, delegateSetDirection, delegateSetRed, delegateSetGreen,
                                         delegateSetBlue, delegateSetAlpha, delegateSetSize, delegateSetX,
                                         delegateSetY, delegateSetZ, delegateSetFont, delegateSetStyle);
                            sb1.Visibility = ViewStates.Visible;
                            sb.Visibility = ViewStates.Gone;
                            sb2.Visibility = ViewStates.Gone;
                            tv5.Visibility = ViewStates.Visible;
                            tv6.Visibility = ViewStates.Gone;
                            tv7.Visibility = ViewStates.Gone;
                            sb1.Max = 1;
                            sb1.Max = Convert.ToInt32(100*Scale);

                            Ivdown.PerformClick();
                            // Листаем и находим тот который мы выбрали.

                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                sb1.Progress = subItem.Size;
                                tv5.Text = (subItem.Size*100/Convert.ToInt32(100*Scale)) + "%";
                            }
                            if (sizeDelegateSeted)
                            {
                                return;
                            }
                            sb1.ProgressChanged += delegateSetSize;
                            sizeDelegateSeted = true;
                        };
                        // Bold applies at once without sliders: it flips the local state, repaints
                        // the button and writes Bolt on the selected element.
                        ivSetBold.Click += (sender1, e1) =>
                        {
                            Delegate_Del(sb, sb1, sb2, ref textOnPathDelegateSeted, ref alphaDelegateSeted,
                                         ref rgbDelegateSeted, ref sizeDelegateSeted, ref xyzDelegateSeted,
                                         ref fontDelegateSeted, ref styleDelegateSeted, delegateSetRadius,
                                         delegateSethOffset, delegateSetDirection, delegateSetRed, delegateSetGreen,
                                         delegateSetBlue, delegateSetAlpha, delegateSetSize, delegateSetX,
                                         delegateSetY, delegateSetZ, delegateSetFont, delegateSetStyle);
                            sb.Visibility = ViewStates.Gone;
                            sb1.Visibility = ViewStates.Gone;
                            sb2.Visibility = ViewStates.Gone;
                            tv5.Visibility = ViewStates.Gone;
                            tv6.Visibility = ViewStates.Gone;
                            tv7.Visibility = ViewStates.Gone;

                            bold = !bold;
                            SetIvBitmapCircleText(ivSetBold, (string) ivSetBold.Tag, 30, bold);

                            foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                subItem.Bolt = bold;
                                subItem.DisplayText(_context, _rlroot, subItem.Alpha,false);
                            }
                        };
                        if (item.Type == 4 | item.Type == 5 | item.Type == 9)
                        {
                            // Moves the spinner to the element's language and opens it; choosing
                            // an entry runs the ItemSelected handler set up in the constructor.
                            ivLanguage.Click += (sender1, e1) =>
                            {
                                Delegate_Del(sb, sb1, sb2, ref textOnPathDelegateSeted, ref alphaDelegateSeted,
                                             ref rgbDelegateSeted, ref sizeDelegateSeted, ref xyzDelegateSeted,
                                             ref fontDelegateSeted, ref styleDelegateSeted, delegateSetRadius,
                                             delegateSethOffset, delegateSetDirection, delegateSetRed, delegateSetGreen,
                                             delegateSetBlue, delegateSetAlpha, delegateSetSize, delegateSetX,
                                             delegateSetY, delegateSetZ, delegateSetFont, delegateSetStyle);
                                sb.Visibility = ViewStates.Gone;
                                sb1.Visibility = ViewStates.Gone;
                                sb2.Visibility = ViewStates.Gone;
                                tv5.Visibility = ViewStates.Gone;
                                tv6.Visibility = ViewStates.Gone;
                                tv7.Visibility = ViewStates.Gone;

                                foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                                {
                                    WriteLog("subItem Tag " + subItem.Tag);
                                    WriteLog("subItem Lang " + subItem.Lang);
                                    WriteLog("subItem SelectedTag " + ConfigActivity.SelectedTag);
                                    _spinner.SetSelection(subItem.Lang);
                                    _spinner.PerformClick();
                                }
                            };
                        }
                        // Flips the session flag first, then either switches circle text on,
                        // showing sb as a 0..1 direction switch and sb1 as the radius up to two
                        // thirds of the width, e.g. 720 for Width 1080, or switches it off and
                        // hides all sliders.
                        ivDrawTextOnPath.Click += (sender1, e1) =>
                        {
                            textOnPath = !textOnPath;
                            Delegate_Del(sb, sb1, sb2, ref textOnPathDelegateSeted, ref alphaDelegateSeted,
                                         ref rgbDelegateSeted, ref sizeDelegateSeted, ref xyzDelegateSeted,
                                         ref fontDelegateSeted, ref styleDelegateSeted, delegateSetRadius,
                                         delegateSethOffset, delegateSetDirection, delegateSetRed, delegateSetGreen,
                                         delegateSetBlue, delegateSetAlpha, delegateSetSize, delegateSetX,
                                         delegateSetY, delegateSetZ, delegateSetFont, delegateSetStyle);
                            if(textOnPath)
                            {
                                sb.Visibility = ViewStates.Visible;
                                sb2.Visibility = ViewStates.Gone;
                                sb1.Visibility = ViewStates.Visible;
                                tv5.Visibility = ViewStates.Visible;
                                tv6.Visibility = ViewStates.Gone;
                                tv7.Visibility = ViewStates.Gone;
                                sb1.Max = 0;
                                sb1.Max = ConfigActivity.Width*2/3;
                                sb.Max = 0;
                                sb.Max = 1;
                                Ivdown.PerformClick();
                                foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                                {
                                    sb1.Progress = subItem.Radius;
                                    sb.Progress = Convert.ToInt32(subItem.Direction);
                                    tv5.Text = subItem.Radius.ToString();
                                    // Entering circle mode subtracts 90 degrees from ZAngle, and
                                    // only when the element was not already on the circle; leaving
                                    // adds the 90 back below.
                                    if (!subItem.TextOnPath)
                                    {
                                        subItem.ZAngle -= 90;
                                    }
                                    subItem.TextOnPath = textOnPath;
                                    subItem.DisplayText(_context, _rlroot, subItem.Alpha, false);
                                }
                                if (textOnPathDelegateSeted)
                                {
                                    return;
                                }
                                sb1.ProgressChanged += delegateSetRadius;
                                sb.ProgressChanged += delegateSetDirection;
                                SetIvBitmapCircleText(ivDrawTextOnPath, "Off circle", 25);
                                textOnPathDelegateSeted = true;
                            } else
                            {
                                foreach (var subItem in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                                {
                                    subItem.TextOnPath = textOnPath;
                                    subItem.ZAngle += 90;
                                    // Leaving circle mode also undoes a reversed direction by
                                    // turning 180 degrees within 0..360, then clears Direction.
                                    if (subItem.Direction)
                                    {
                                        if (subItem.ZAngle - 180 < 0)
                                        {
                                            subItem.ZAngle += 180;
                                        }
                                        else
                                        {
                                            subItem.ZAngle -= 180;
                                        }
                                    }

                                    subItem.Direction = false;
                                    subItem.DisplayText(_context, _rlroot, subItem.Alpha, false);
                                }
                                sb.Visibility = ViewStates.Gone;
                                sb1.Visibility = ViewStates.Gone;
                                sb2.Visibility = ViewStates.Gone;
                                tv5.Visibility = ViewStates.Gone;
                                tv6.Visibility = ViewStates.Gone;
                                tv7.Visibility = ViewStates.Gone;
                                textOnPathDelegateSeted = false;
                                SetIvBitmapCircleText(ivDrawTextOnPath, "On circle", 25);
                            }
                        };
                        // ivok, ivX
                        ivX.Click += (sender1, e1) =>
                        {
                            // Deleting starts by repainting every tool label from its tag and
                            // detaching all slider handlers before the element is found and
                            // disposed.
                            foreach (var iV in ivlist)
                            {
                                SetIvBitmapCircleText(iV, (string) iV.Tag, 30);
                            }
                            Delegate_Del(sb, sb1, sb2, ref textOnPathDelegateSeted, ref alphaDelegateSeted,
                                         ref rgbDelegateSeted, ref sizeDelegateSeted, ref xyzDelegateSeted,
                                         ref fontDelegateSeted, ref styleDelegateSeted, delegateSetRadius,
                                         delegateSethOffset, delegateSetDirection, delegateSetRed, delegateSetGreen,
                                         delegateSetBlue, delegateSetAlpha, delegateSetSize, delegateSetX,
                                         delegateSetY, delegateSetZ, delegateSetFont, delegateSetStyle);

                            var check = 0;
                            var del = false;
                            // The index is counted during the loop and RemoveAt runs afterwards,
                            // because a List cannot be changed while foreach walks it.
                            foreach (var settings in Settings)
                            {
                                if (ConfigActivity.SelectedTag == settings.Tag)
                                {
                                    settings.Image.SetImageBitmap(null);
                                    rlpannel1.RemoveView(settings.Image);
                                    settings.Dispose();
                                    del = true;
                                    break;
                                }
                                else
                                    check++;
                            }
                            if(del)
                                Settings.RemoveAt(check);
                            // Closes the editor through ivok, then runs Ivdown's click with block
                            // already cleared, whose effect depends on whether the numbers column
                            // was collapsed.
                            ivok.PerformClick();
                            Ivdown.PerformClick();
                        };
                        // Ends the session: the selected element becomes LastSetting for the next
                        // added element, handlers are detached, tool buttons and sliders leave the
                        // layout, number buttons come back and every element is redrawn.
                        ivok.Click += (Object sender1, EventArgs e1) =>
                        {
                            foreach (var settings in Settings.Where(subItem => ConfigActivity.SelectedTag == subItem.Tag))
                            {
                                LastSetting = settings;
                            }
                            Delegate_Del(sb, sb1, sb2, ref textOnPathDelegateSeted, ref alphaDelegateSeted,
                                         ref rgbDelegateSeted, ref sizeDelegateSeted, ref xyzDelegateSeted,
                                         ref fontDelegateSeted, ref styleDelegateSeted, delegateSetRadius,
                                         delegateSethOffset, delegateSetDirection, delegateSetRed, delegateSetGreen,
                                         delegateSetBlue, delegateSetAlpha, delegateSetSize, delegateSetX,
                                         delegateSetY, delegateSetZ, delegateSetFont, delegateSetStyle);

                            block = false;

                            foreach (var iV in ivlist)
                            {
                                rlpannel1.RemoveView(iV);
                            }

                            rlpannel1.RemoveView(ivok);

                            tv5.Visibility = ViewStates.Gone;
                            tv6.Visibility = ViewStates.Gone;
                            tv7.Visibility = ViewStates.Gone;
                            _rlroot.RemoveView(sb);
                            _rlroot.RemoveView(sb1);
                            _rlroot.RemoveView(sb2);

                            foreach (var iV in listIvNumbers)
                            {
                                iV.Visibility = ViewStates.Visible;
                            }


                            foreach (var item3 in Settings)
                            {
                                item3.DisplayText(_context, _rlroot, 355, true);
                            }

                            // -1 matches no tag, since tags are assigned from 0 upwards, so
                            // OnTouch rejects every drag until another number is tapped.
                            ConfigActivity.SelectedTag = -1;
                        };
                    };

                    // A freshly added element opens its editor straight away, which is how the add
                    // handlers end in editing mode.
                    if (item.Is_new())
                    {
                        iv.PerformClick();
                    }
                }
            }

            catch (PackageManager.NameNotFoundException e)
            {
                WriteLog("Error Package name not found " + e);
            }
        }

        /// <summary>
        /// Creates the bottom-left menu button that toggles the numbers column. Opening builds a
        /// fresh column and swaps Ivplus, Ivmenu and BtnOk for Ivdown; closing clears the column,
        /// removes Ivdown from the root, redraws all elements and restores the buttons. While open
        /// Ivmenu is hidden, so closing comes from Ivdown or PerformClick calls.
        /// </summary>
        public void DisplayMenuButton()
        {
            try
            {
                Ivmenu = new ImageView(_context);
                var par7 = new RelativeLayout.LayoutParams(_imageHw, _imageHw)
                               {
                                   TopMargin = ConfigActivity.Height - Convert.ToInt32(100 * Scale),
                                   LeftMargin = Convert.ToInt32(10*Scale)
                               };
                _rlroot.AddView(Ivmenu, par7);
                SetIvBitmapCircleText(Ivmenu, "≡", 50);
                var clicked = false;

                Ivmenu.Click += (sender, e) =>
                {
                    if (clicked)
                    {
                        SwNumbers.RemoveAllViews();
                        _rlroot.RemoveView(Ivdown);

                        foreach (var item in Settings)
                        {
                            item.DisplayText(_context, _rlroot, 355, true);
                        }
                        Ivmenu.Visibility = ViewStates.Visible;
                        Ivdown.Visibility = ViewStates.Gone;
                        SwNumbers.Visibility = ViewStates.Gone;
                        Ivplus.Visibility = ViewStates.Visible;
                        BtnOk.Visibility = ViewStates.Visible;

                    }
                    else
                    {
                        DisplayNumbersPannel();
                        Ivplus.Visibility = ViewStates.Gone;
                        Ivmenu.Visibility = ViewStates.Gone;
                        Ivdown.Visibility = ViewStates.Visible;
                        SwNumbers.Visibility = ViewStates.Visible;
                        BtnOk.Visibility = ViewStates.Gone;
                    }
                    clicked = !clicked;
                };
            }
            catch (PackageManager.NameNotFoundException e)
            {
                WriteLog("Error Package name not found " + e);

            }
        }

        /// <summary>
        /// Paints a round button into a new bitmap sized from the view's layout params, so the view
        /// must already have LayoutParameters; centre and radius use _imageHw, matching the square
        /// buttons used here. By default the disc is coloured with white text and ring; faq draws a
        /// black disc with text and ring in Red, Green, Blue.
        /// </summary>
        public void SetIvBitmapCircleText(ImageView image, String text, int textsize,
                                          bool btnContinue = false, bool pro = false,
                                          bool faq = false, int Red = 255, int Green = 255, int Blue = 255)
        {
            using (Bitmap bm = Bitmap.CreateBitmap(image.LayoutParameters.Width,
                                                   image.LayoutParameters.Height, Bitmap.Config.Argb8888))
            {
                using (var canvas = new Canvas(bm))
                {
                    var p = new Paint {SubpixelText = true, AntiAlias = true, Color = Color.Black};
                    if(!faq) p.Color = new Color(0, 137, 123, 255);
                    canvas.DrawCircle(_imageHw/2, _imageHw/2, _imageHw/2, p);

                    // btnContinue marks an on state and draws the label in fake bold.
                    if (text == "✔" || btnContinue)
                    {
                        p.FakeBoldText = true;
                    }

                    p.Color = Color.White;
                    
                    if(faq)
                    {
                        p.FakeBoldText = true;
                        p.Color = new Color(Red,Green,Blue,255);
                    }

                    p.TextSize = textsize*Scale;
                    p.TextAlign = Paint.Align.Center;

                    // The F&S label is drawn as outlined text unless its toggle is on.
                    if (text == "F&S" & !btnContinue)
                    {
                        p.FakeBoldText = true;
                        p.SetStyle(Paint.Style.Stroke);
                        p.StrokeWidth = 1;
                    }


                    // Circle buttons write the word circle along the rim, then keep only On or Off
                    // as the centre label.
                    if (text == "On circle" || text == "Off circle")
                    {
                        var path = new Path();
                        path.Reset();
                        path.AddCircle(_imageHw/2, _imageHw/2, _imageHw/2 - 4, Path.Direction.Ccw);
                        var p2 = new Paint();
                        p2.AntiAlias = true;
                        p2.SubpixelText = true;
                        p2.TextSize = (textsize - 5) * Scale;
                        p2.SetStyle(Paint.Style.Fill);
                        p2.Color = Color.White;
                        p2.FakeBoldText = true;
                        canvas.DrawTextOnPath("circle", path, 2 * _imageHw, 0, p2);
                        text = text.Split(' ')[0];
                    }

                    // Centres the text vertically; ascent is negative, so height 80, ascent -22
                    // and descent 6 give 40 + 8 = 48 as the baseline.
                    var yPos = (int) (image.LayoutParameters.Height/2 - (p.Descent() + p.Ascent())/2);
                    canvas.DrawText(text, image.LayoutParameters.Width/2, yPos, p);

                    p.SetStyle(Paint.Style.Stroke);
                    p.StrokeWidth = 2;
                    p.Color = new Color(255, 255, 255, 255);

                    if(faq)
                    {
                        p.Color = new Color(Red,Green,Blue,255);
                    }
                    if (text == "✔")
                    {
                        p.FakeBoldText = true;
                        p.StrokeWidth = 5;
                        p.Color = Color.Green;
                    }

                    if (text == "✖")
                    {
                        p.FakeBoldText = true;
                        p.StrokeWidth = 5;
                        p.Color = Color.Red;
                    }

                    // The ring radius shrinks with the stroke: with _imageHw 80 the normal 2-pixel
                    // ring has radius 40 and the 5-pixel tick or cross ring has 37.
                    canvas.DrawCircle(_imageHw/2, _imageHw/2, _imageHw/2 - p.StrokeWidth + 2, p);

                    // pro adds a red Pro label along the rim.
                    if (pro)
                    {
                        var path = new Path();
                        path.Reset();
                        path.AddCircle(_imageHw/2, _imageHw/2, _imageHw/2 - 3, Path.Direction.Ccw);
                        var p2 = new Paint();
                        p2.AntiAlias = true;
                        p2.SubpixelText = true;
                        p2.TextSize = 22 * Scale;
                        p2.SetStyle(Paint.Style.Fill);
                        p2.Color = Color.Red;
                        p2.FakeBoldText = true;
                        p2.StrokeWidth = 4;
                        canvas.DrawTextOnPath("Pro", path, 140 * Scale, 1, p2);
                    }

                    image.SetImageBitmap(null);
                    image.SetImageBitmap(bm);
                }
            }
        }

        /// <summary>
        /// Clears ToShow, then opens a market details URI with ACTION_VIEW from the stored context.
        /// </summary>
        void ivPro_Click(object sender, EventArgs e)
        {
            ToShow = false;
            var i = new Intent(Intent.ActionView);
            i.SetData(Uri.Parse("market://details?id=com.evrezo.clockmaker.pro")); 
            _context.StartActivity(i);
        }

        /// <summary>
        /// Unsubscribes each handler group whose flag is set, from the same slider it was attached
        /// to, and clears the flag; the flags are ref so the caller's captured locals change too.
        /// Called at the start of every tool click and when an element is deleted or the editor
        /// closes.
        /// </summary>
        private static void Delegate_Del(SeekBar sb, SeekBar sb1, SeekBar sb2,
                                         ref bool textOnPathDelegateSeted,
                                         ref bool alphaDelegateSeted, ref bool rgbDelegateSeted,
                                         ref bool sizeDelegateSeted, ref bool xyzDelegateSeted,
                                         ref bool fontDelegateSeted, ref bool styleDelegateSeted,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetRadius,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSethOffset,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetDirection,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetRed,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetGreen,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetBlue,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetAlpha,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetSize,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetX,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetY,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetZ,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetFont,
                                         EventHandler<SeekBar.ProgressChangedEventArgs> delegateSetStyle)
        {
            if (xyzDelegateSeted)
            {
                sb.ProgressChanged -= delegateSetZ;
                sb1.ProgressChanged -= delegateSetY;
                sb2.ProgressChanged -= delegateSetX;
                xyzDelegateSeted = false;
            }
            
            if (rgbDelegateSeted)
            {
                sb.ProgressChanged -= delegateSetBlue;
                sb1.ProgressChanged -= delegateSetGreen;
                sb2.ProgressChanged -= delegateSetRed;
                rgbDelegateSeted = false;
            }
            
            if (alphaDelegateSeted)
            {
                sb1.ProgressChanged -= delegateSetAlpha;
                alphaDelegateSeted = false;
            }
            
            if (sizeDelegateSeted)
            {
                sb1.ProgressChanged -= delegateSetSize;
                sizeDelegateSeted = false;
            }
            
            if (fontDelegateSeted)
            {
                sb1.ProgressChanged -= delegateSetFont;
                fontDelegateSeted = false;
            }
            
            if (styleDelegateSeted)
            {
                sb1.ProgressChanged -= delegateSetStyle;
                styleDelegateSeted = false;
            }

            if(textOnPathDelegateSeted)
            {

                sb.ProgressChanged -= delegateSetDirection;
                sb1.ProgressChanged -= delegateSetRadius;
                textOnPathDelegateSeted = false;
            }
        }
        
        void WriteLog(String msg)
        {
        }

        void BtnOk_LongClick(object sender, View.LongClickEventArgs e)
        {
            CanEdit = false;
            BtnOk.PerformClick();
        }
    }
}
