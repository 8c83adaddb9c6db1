// The device side of the Android stand-in: the phone's state (screen, status bar, battery, network),
// the app's resources, and what the host (launcher, tests) uses to drive the app: start activities,
// send broadcasts, fire alarms, touch views and read what is shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    public static class Device
    {
        // set by Boot
        public static int ScreenWidth, ScreenHeight, StatusBar, Battery;
        public static float Density;
        public static bool Online;

        public static Assembly App { get; private set; }
        public static string AppDir { get; private set; }
        public static string PackageName { get; private set; }
        public static Context AppContext { get; private set; }
        public static Dictionary<string, SharedPreferences> Preferences { get; private set; }
        public static AlarmManager Alarms { get; private set; }
        public static AppWidgetManager Widgets { get; private set; }
        public static List<Activity> Activities { get; private set; }
        public static List<string> Toasts { get; private set; }
        public static List<AlertDialog> Dialogs { get; private set; }
        public static List<Intent> SystemIntents { get; private set; }   // intents for other apps
        public static Spinner OpenList;
        static Dictionary<string, Dictionary<string, int>> _resources;

        // A fresh phone with the app installed.
        public static void Boot(Assembly app)
        {
            App = app;
            AppDir = Path.GetDirectoryName(app.Location);
            PackageName = (string)XDocument.Load(Path.Combine(AppDir, "Properties", "AndroidManifest.xml")).Root.Attribute("package");
            var designer = app.GetType(app.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>().FullName);
            _resources = designer.GetNestedTypes().ToDictionary(t => t.Name,
                t => t.GetFields().Where(f => f.IsLiteral).ToDictionary(f => f.Name, f => (int)f.GetRawConstantValue()));
            ScreenWidth = 1080; ScreenHeight = 1920; StatusBar = 48; Battery = 76; Density = 2f; Online = true;
            AppContext = new Context();
            Preferences = new Dictionary<string, SharedPreferences>();
            Alarms = new AlarmManager();
            Widgets = new AppWidgetManager();
            Activities = new List<Activity>();
            Toasts = new List<string>();
            Dialogs = new List<AlertDialog>();
            SystemIntents = new List<Intent>();
            OpenList = null;
            Looper.Reset();
        }

        // Runs the action on the main thread and waits until the thread is idle.
        public static bool Run(Action action, int timeoutMs = 5000) => Looper.Run(action, timeoutMs);

        public static int ResourceId(string kind, string name) => _resources[kind][name];
        public static string ResourceName(string kind, int id) => _resources[kind].FirstOrDefault(kv => kv.Value == id).Key;

        public static Activity Top => Activities.LastOrDefault(a => !a.IsDestroyed);
        public static AlertDialog Dialog => Dialogs.LastOrDefault(d => d.Showing);

        // An activity of the app is created and run; any other intent goes to the system.
        public static void StartActivity(Intent intent)
        {
            if (intent.ComponentType == null || !typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                SystemIntents.Add(intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType, true);
            activity.Intent = intent;
            Activities.Add(activity);
            activity.Create();
        }

        public static void SendBroadcast(Intent intent)
        {
            var receiver = (BroadcastReceiver)Activator.CreateInstance(intent.ComponentType, true);
            receiver.OnReceive(AppContext, intent);
        }

        // Resources/layout/NAME.axml as views: element name → view type, android:id, visibility.
        public static View Inflate(int layoutId, Context context)
        {
            var name = ResourceName("Layout", layoutId) ?? throw new Exception("Resources.NotFoundException layout " + layoutId);
            return Build(XDocument.Load(Path.Combine(AppDir, "Resources", "layout", name + ".axml")).Root, context);
        }

        static View Build(XElement e, Context context)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var type = typeof(View).Assembly.GetType("Android.Widget." + e.Name.LocalName) ?? typeof(View).Assembly.GetType("Android.Views." + e.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)e.Attribute(android + "id");
            if (id != null) view.Id = ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
            view.Visibility = (string)e.Attribute(android + "visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
            int Size(string a) => (string)e.Attribute(android + a) == "wrap_content" ? ViewGroup.LayoutParams.WrapContent : ViewGroup.LayoutParams.MatchParent;
            view.LayoutParameters = new ViewGroup.MarginLayoutParams(Size("layout_width"), Size("layout_height"));
            foreach (var child in e.Elements())
                ((ViewGroup)view).AddView(Build(child, context));
            return view;
        }

        // The focused text field of an activity: the first visible one.
        public static View FocusedField(Activity activity) => Walk(activity.Content).OfType<EditText>().FirstOrDefault(IsShown);

        public static IEnumerable<View> Walk(View root)
        {
            if (root == null) yield break;
            yield return root;
            if (root is ViewGroup g)
                foreach (var c in g.Children.ToList())
                    foreach (var v in Walk(c)) yield return v;
        }

        public static bool IsShown(View v)
        {
            for (; v != null; v = v.Parent)
                if (v.Visibility != ViewStates.Visible) return false;
            return true;
        }

        // Where a view sits, in screen pixels (the content starts below the status bar).
        public static (int X, int Y) Position(View v)
        {
            if (v.Parent == null) return (0, StatusBar);
            var (x, y) = Position(v.Parent);
            if (v.LayoutParameters is ViewGroup.MarginLayoutParams m) { x += m.LeftMargin; y += m.TopMargin; }
            if (v.Parent is LinearLayout)
                x += v.Parent.Children.TakeWhile(c => c != v).Sum(c => c.Width);
            return (x, y);
        }

        // A finger put down on the middle of the view, moved by dx, dy and lifted.
        public static bool Drag(View v, int dx, int dy)
        {
            var (x, y) = Position(v);
            float lx = v.Width / 2f, ly = v.Height / 2f;
            var handled = v.DispatchTouch(new MotionEvent(MotionEventActions.Down, lx, ly, x + lx, y + ly));
            v.DispatchTouch(new MotionEvent(MotionEventActions.Move, lx + dx, ly + dy, x + lx + dx, y + ly + dy));
            v.DispatchTouch(new MotionEvent(MotionEventActions.Up, lx + dx, ly + dy, x + lx + dx, y + ly + dy));
            return handled;
        }

        // A key pressed and released in the text field; an unhandled delete removes a character.
        public static void Key(TextView field, Keycode code)
        {
            var handled = field.DispatchKey(new KeyEvent(KeyEventActions.Down, code));
            field.DispatchKey(new KeyEvent(KeyEventActions.Up, code));
            if (!handled && code == Keycode.Del && field.Text.Length > 0)
                field.Text = field.Text.Substring(0, field.Text.Length - 1);
        }
    }
}
