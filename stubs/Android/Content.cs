// Stand-in for Android.Content, Android.Content.Res, Android.App and Android.Appwidget (Mono.Android):
// contexts, intents, shared preferences, the activity lifecycle, dialogs, alarms, pending intents and
// app widgets, with the plain behaviour Android gives them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    // Edits are seen only after Commit; the last edit of a key wins, and a null string removes it.
    public class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public string GetString(string key, string defValue) => Values.TryGetValue(key, out var v) ? (string)v : defValue;
        public bool GetBoolean(string key, bool defValue) => Values.TryGetValue(key, out var v) ? (bool)v : defValue;
        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _prefs;
            readonly Dictionary<string, object> _edits = new Dictionary<string, object>();
            public Editor(SharedPreferences prefs) { _prefs = prefs; }
            public ISharedPreferencesEditor PutString(string key, string value) { _edits[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { _edits[key] = value; return this; }
            public ISharedPreferencesEditor Remove(string key) { _edits[key] = null; return this; }

            /// <summary>
            /// Unlike Android, which applies every removal in an editor before its puts, the last
            /// call on a key wins here: PutString followed by Remove drops the key, where Android
            /// keeps the put value.
            /// </summary>
            public bool Commit()
            {
                foreach (var e in _edits)
                {
                    if (e.Value == null) _prefs.Values.Remove(e.Key);
                    else _prefs.Values[e.Key] = e.Value;
                }
                _edits.Clear();
                return true;
            }
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// The package argument is dropped here; Android's ComponentName keeps it alongside the
        /// class name.
        /// </summary>
        public ComponentName(string pkg, string cls) { ClassName = cls; }
        public string ClassName { get; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }
        public string Action { get; }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        Bundle _extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { ComponentType = type; }
        public Intent(Intent other)
        {
            Action = other.Action; ComponentType = other.ComponentType; Data = other.Data; SourceBounds = other.SourceBounds;
            if (other._extras != null) _extras = new Bundle(other._extras);
        }

        public string Action { get; private set; }
        public Type ComponentType { get; }   // device: the app class the intent names
        public Android.Net.Uri Data { get; private set; }
        public Rect SourceBounds { get; set; }
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent PutExtra(string name, int value) { (_extras ??= new Bundle()).PutInt(name, value); return this; }
        public Intent PutExtra(string name, int[] value) { (_extras ??= new Bundle()).PutIntArray(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { (_extras ??= new Bundle()).PutBundle(name, value); return this; }
        public int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.GetInt(name, defaultValue);

        // Intent.filterEquals: same action, data and component; extras do not count.
        public bool FilterEquals(Intent other) =>
            Action == other.Action && ComponentType == other.ComponentType && Data?.ToString() == other.Data?.ToString();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";

        public string PackageName => Device.PackageName;
        public Resources Resources { get; } = new Resources();
        public AssetManager Assets => new AssetManager(System.IO.Path.Combine(Device.AppDir, "Assets"));

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            if (!Device.Preferences.TryGetValue(name, out var prefs))
                Device.Preferences[name] = prefs = new SharedPreferences();
            return prefs;
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case AlarmService: return Device.Alarms;
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                default: return null;
            }
        }

        // Only the sticky battery broadcast is asked for.
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            // The receiver is never kept, so it gets no later battery broadcasts, unlike Android,
            // which registers it as well as returning the sticky intent. Any other action gives
            // null without registering.
            if (filter.Action != Intent.ActionBatteryChanged) return null;
            return new Intent(Intent.ActionBatteryChanged).PutExtra("level", Device.Battery).PutExtra("scale", 100);
        }

        public virtual void StartActivity(Intent intent) => Device.StartActivity(intent);
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        const int StatusBarHeightId = 17104919;
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics { Density = Device.Density };
        /// <summary>
        /// Only status_bar_height resolves here; any other name gives 0, which Android returns only
        /// for names that do not exist.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            name == "status_bar_height" && defType == "dimen" && defPackage == "android" ? StatusBarHeightId : 0;
        /// <summary>
        /// Throws a plain Exception, where Android throws Resources.NotFoundException.
        /// </summary>
        public int GetDimensionPixelSize(int id) =>
            id == StatusBarHeightId ? Device.StatusBar : throw new Exception("Resources.NotFoundException " + id);
    }

    public class AssetManager : Java.Lang.Object
    {
        public AssetManager(string root) { Root = root; }
        public string Root { get; }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 134217728 }

    public enum AlarmType { Rtc = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
    }

    public static class Application
    {
        public static Context Context => Device.AppContext;
    }

    public class Activity : Context
    {
        class WindowManagerImpl : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay => new Display();
        }

        public Intent Intent { get; set; }
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();
        public View Content { get; private set; }            // device: the content view
        public Result ResultCode { get; private set; }       // device
        public Intent ResultData { get; private set; }       // device
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        internal bool Resumed;

        public View CurrentFocus => Device.FocusedField(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layoutResId) => Content = Device.Inflate(layoutResId, this);
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById(id) as T;
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public void RunOnUiThread(Action action)
        {
            if (Looper.IsMainThread) action();
            else Looper.Enqueue(action);
        }

        // Finishing goes through the main thread after the current work: OnPause, then OnDestroy.
        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Looper.Enqueue(() =>
            {
                if (Resumed) { Resumed = false; OnPause(); }
                OnDestroy();
                IsDestroyed = true;
            });
        }

        /// <summary>
        /// Runs OnCreate with null saved state and then OnResume. Android calls OnStart between
        /// them, and Finish here likewise runs OnPause and OnDestroy with no OnStop.
        /// </summary>
        internal void Create()
        {
            OnCreate(null);
            if (IsFinishing) return;
            Resumed = true;
            OnResume();
        }
    }

    public class Dialog : Java.Lang.Object
    {
        public bool Showing { get; protected set; }
        public void Dismiss() => Showing = false;
    }

    public class AlertDialog : Dialog
    {
        public string Title { get; protected set; }
        public string Message { get; protected set; }
        public string PositiveText { get; private set; }
        public string NegativeText { get; private set; }
        EventHandler<DialogClickEventArgs> _positive, _negative;

        // device: press a button; the dialog closes
        public void Press(bool positive)
        {
            Dismiss();
            (positive ? _positive : _negative)?.Invoke(this, new DialogClickEventArgs(positive ? -1 : -2));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog = new AlertDialog();
            public Builder(Context context) { }
            /// <summary>
            /// The icon is ignored, where Android shows it beside the dialog's title.
            /// </summary>
            public Builder SetIcon(int iconId) => this;
            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.PositiveText = text; _dialog._positive = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.NegativeText = text; _dialog._negative = handler; return this; }

            public AlertDialog Show()
            {
                _dialog.Showing = true;
                Device.Dialogs.Add(_dialog);
                return _dialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public static ProgressDialog Show(Context context, string title, string message)
        {
            var d = new ProgressDialog { Showing = true, Title = title, Message = message };
            Device.Dialogs.Add(d);
            return d;
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(bool activity, int requestCode, Intent intent) { IsActivity = activity; RequestCode = requestCode; Intent = new Intent(intent); }
        public bool IsActivity { get; }
        public int RequestCode { get; }
        public Intent Intent { get; }

        /// <summary>
        /// Flags are ignored, and each call builds a new object around a copy of the intent.
        /// Android hands back the existing token when the request code and filterEquals match and,
        /// with UpdateCurrent, replaces its extras; here SameAs does that matching when alarms are
        /// cancelled.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(false, requestCode, intent);
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(true, requestCode, intent);

        public bool SameAs(PendingIntent other) => IsActivity == other.IsActivity && RequestCode == other.RequestCode && Intent.FilterEquals(other.Intent);

        // device: start the activity, with the sender's bounds, or deliver the broadcast
        public void Send(Rect sourceBounds = null)
        {
            var intent = new Intent(Intent) { SourceBounds = sourceBounds };
            if (IsActivity) Device.StartActivity(intent);
            else Device.SendBroadcast(intent);
        }
    }

    public class AlarmManager : Java.Lang.Object
    {
        public class Alarm
        {
            public long Interval;
            public PendingIntent Operation;
        }

        public readonly List<Alarm> Pending = new List<Alarm>();   // device

        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(0, operation);
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => Set(intervalMillis, operation);
        public void Cancel(PendingIntent operation) => Pending.RemoveAll(a => a.Operation.SameAs(operation));

        // The device fires alarms when told to, whatever their time.
        void Set(long interval, PendingIntent operation)
        {
            Cancel(operation);
            Pending.Add(new Alarm { Interval = interval, Operation = operation });
        }

        // device: every pending alarm goes off; repeating ones stay
        public void Fire()
        {
            var due = Pending.ToList();
            Pending.RemoveAll(a => a.Interval == 0);
            foreach (var a in due) a.Operation.Send();
        }
    }
}

namespace Android.Appwidget
{
    public class AppWidgetProvider : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var extras = intent.Extras;
            var manager = AppWidgetManager.GetInstance(context);
            switch (intent.Action)
            {
                case AppWidgetManager.ActionAppwidgetUpdate:
                    var ids = extras?.GetIntArray("appWidgetIds");
                    if (ids != null && ids.Length > 0) OnUpdate(context, manager, ids);
                    break;
                case AppWidgetManager.ActionAppwidgetDeleted:
                    if (extras != null && extras.GetInt("appWidgetId", 0) != 0) OnDeleted(context, new[] { extras.GetInt("appWidgetId", 0) });
                    break;
                case AppWidgetManager.ActionAppwidgetOptionsChanged:
                    if (extras != null && extras.GetInt("appWidgetId", 0) != 0 && extras.GetBundle("appWidgetOptions") != null)
                        OnAppWidgetOptionsChanged(context, manager, extras.GetInt("appWidgetId", 0), extras.GetBundle("appWidgetOptions"));
                    break;
                case AppWidgetManager.ActionAppwidgetEnabled:
                    OnEnabled(context);
                    break;
                case AppWidgetManager.ActionAppwidgetDisabled:
                    OnDisabled(context);
                    break;
            }
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }
        public virtual void OnDeleted(Context context, int[] appWidgetIds) { }
        public virtual void OnEnabled(Context context) { }
        public virtual void OnDisabled(Context context) { }
        public virtual void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions) { }
    }

    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ActionAppwidgetDeleted = "android.appwidget.action.APPWIDGET_DELETED";
        public const string ActionAppwidgetEnabled = "android.appwidget.action.APPWIDGET_ENABLED";
        public const string ActionAppwidgetDisabled = "android.appwidget.action.APPWIDGET_DISABLED";
        public const string ActionAppwidgetOptionsChanged = "android.appwidget.action.APPWIDGET_UPDATE_OPTIONS";

        // device: one placed widget as the host keeps it
        public class Hosted
        {
            public int Id;
            public Type Provider;
            public Bundle Options = new Bundle();
            public View Root;          // the inflated layout, once the app updated it
            public bool Locked;        // last update was partial
        }

        public readonly SortedDictionary<int, Hosted> Widgets = new SortedDictionary<int, Hosted>();   // device
        int _nextId = 1;

        public static AppWidgetManager GetInstance(Context context) => Device.Widgets;

        public Hosted Allocate(Type provider)   // device
        {
            var w = new Hosted { Id = _nextId++, Provider = provider };
            Widgets[w.Id] = w;
            return w;
        }

        public int[] GetAppWidgetIds(ComponentName provider) =>
            Widgets.Values.Where(w => w.Provider.FullName == provider.ClassName).Select(w => w.Id).ToArray();

        public Bundle GetAppWidgetOptions(int appWidgetId) =>
            Widgets.TryGetValue(appWidgetId, out var w) ? new Bundle(w.Options) : new Bundle();

        public void UpdateAppWidget(int appWidgetId, Android.Widget.RemoteViews views)
        {
            if (!Widgets.TryGetValue(appWidgetId, out var w)) return;
            w.Root = Device.Inflate(views.LayoutId, Device.AppContext);
            views.Reapply(w.Root);
            w.Locked = false;
        }

        public void PartiallyUpdateAppWidget(int appWidgetId, Android.Widget.RemoteViews views)
        {
            if (!Widgets.TryGetValue(appWidgetId, out var w) || w.Root == null) return;
            views.Reapply(w.Root);
            w.Locked = true;
        }
    }
}
