// The host's part: a text-mode phone home screen that places ClockMaker's widget, sends it the
// broadcasts Android sends, opens its screens and passes on the user's touches, on the Android
// stand-in. One command a line from standard input; see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Gms.Ads;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

/// <summary>
/// Keeps one simulated session. Boot finds the widget provider and its configure activity in the
/// app. Main feeds each input line to Command, which runs Execute on the device's main thread and
/// then prints what changed through Report. Boot must run before any command, since Execute reads
/// the provider type and default size it sets.
/// </summary>
public static class Launcher
{
    /// <summary>
    /// Set by Boot from the app's attributes. Broadcast addresses every widget broadcast to
    /// _provider, and add opens _configure.
    /// </summary>
    static Type _provider, _configure;
    /// <summary>
    /// Default widget size in dp, read from the provider XML; each new widget starts at this size
    /// until resized.
    /// </summary>
    static int _minWidth, _minHeight;
    /// <summary>
    /// The configure activity opened by the latest add, and the widget it was opened for. Report
    /// removes that widget if this activity closes canceled. A second add before the first one
    /// closes replaces both, so only the newest placement is watched.
    /// </summary>
    static Activity _placing;
    static int _placingId;
    /// <summary>
    /// Destroyed activities already printed, so each one gets a single closed line.
    /// </summary>
    static readonly HashSet<Activity> Reported = new HashSet<Activity>();
    /// <summary>
    /// The last bitmap seen for each widget id; Report compares against it by reference to decide
    /// whether to print redrawn.
    /// </summary>
    static readonly Dictionary<int, Bitmap> Shown = new Dictionary<int, Bitmap>();

    static void Main()
    {
        Boot();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped, so scripts can carry notes.
            if (line.Length > 0 && !line.StartsWith("#")) Command(line);
        }
    }

    // A fresh phone with the app installed.
    public static void Boot()
    {
        var app = Assembly.Load("ClockMaker");
        Device.Boot(app);
        // Clearing these lets a later Boot start a fresh phone with no stale reports, pictures or
        // pending placement.
        Reported.Clear();
        Shown.Clear();
        _placing = null;
        // What Android reads from the manifest Xamarin makes of the app's attributes.
        bool Filters(Type t, string action) => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action));
        // First throws if no receiver filters the update action or no type filters the configure
        // action, so the app must declare both.
        _provider = app.GetTypes().First(t => t.GetCustomAttribute<BroadcastReceiverAttribute>() != null && Filters(t, AppWidgetManager.ActionAppwidgetUpdate));
        _configure = app.GetTypes().First(t => Filters(t, "android.appwidget.action.APPWIDGET_CONFIGURE"));
        var meta = _provider.GetCustomAttributes<MetaDataAttribute>().First(m => m.Name == "android.appwidget.provider").Resource;
        // Only the part after the first slash names the file, so a value such as @xml/name reads
        // Resources/xml/name.xml under the app directory.
        var xml = XDocument.Load(System.IO.Path.Combine(Device.AppDir, "Resources", "xml", meta.Substring(meta.IndexOf('/') + 1) + ".xml")).Root;
        XNamespace android = "http://schemas.android.com/apk/res/android";
        // Only plain dp values parse: "110dp" gives 110, while "40dip" or "40px" makes int.Parse
        // throw.
        _minWidth = int.Parse(((string)xml.Attribute(android + "minWidth")).Replace("dp", ""));
        _minHeight = int.Parse(((string)xml.Attribute(android + "minHeight")).Replace("dp", ""));
        Console.WriteLine($"home screen {Device.ScreenWidth}x{Device.ScreenHeight}, widget {_provider.Name} {_minWidth}x{_minHeight} dp, configure {_configure.Name}");
    }

    // One command: run on the main thread until idle, then what changed.
    public static void Command(string line)
    {
        Console.WriteLine("> " + line);
        try
        {
            // Usage errors the launcher throws (an unknown widget, no focused field, no matching
            // view) are ArgumentExceptions and print as a plain message. Anything else, including
            // a missing or non-numeric argument, prints as an app error with its stack.
            Device.Run(() => Execute(line));
        }
        catch (ArgumentException e)
        {
            Console.WriteLine(e.Message);
        }
        catch (Exception e)
        {
            Console.WriteLine("app error: " + e);
        }
        // Runs even after an error, so toasts, closed screens and redraws caused before the
        // failure still show.
        Report();
    }

    static void Broadcast(string action, Action<Intent> extras = null)
    {
        // The intent names the provider class, so only the app's widget receiver gets it; extras
        // is called before sending to attach ids or options.
        var intent = new Intent(Device.AppContext, _provider).SetAction(action);
        extras?.Invoke(intent);
        Device.SendBroadcast(intent);
    }

    static int[] Ids => Device.Widgets.Widgets.Keys.ToArray();

    static void Remove(int id)
    {
        // The host forgets the widget before telling the app. It then sends DELETED with the id
        // and, once no widget is left, DISABLED.
        Device.Widgets.Widgets.Remove(id);
        Console.WriteLine($"widget {id} removed");
        Shown.Remove(id);
        Broadcast(AppWidgetManager.ActionAppwidgetDeleted, i => i.PutExtra("appWidgetId", id));
        if (Ids.Length == 0) Broadcast(AppWidgetManager.ActionAppwidgetDisabled);
    }

    static void Resize(AppWidgetManager.Hosted w, int width, int height)
    {
        // Min and max get the same value, so the app sees one exact size; Bounds and PrintWidget
        // read the min width and the max height.
        w.Options.PutInt("appWidgetMinWidth", width);
        w.Options.PutInt("appWidgetMaxWidth", width);
        w.Options.PutInt("appWidgetMinHeight", height);
        w.Options.PutInt("appWidgetMaxHeight", height);
    }

    // Widgets stand one under another from y = 300 px.
    static Rect Bounds(int id)
    {
        var top = 300;
        foreach (var w in Device.Widgets.Widgets.Values)
        {
            int width = (int)(w.Options.GetInt("appWidgetMinWidth") * Device.Density), height = (int)(w.Options.GetInt("appWidgetMaxHeight") * Device.Density);
            if (w.Id == id) return new Rect(0, top, width, top + height);
            // Widgets stack in ascending id order, each dp size scaled by Device.Density, with a
            // 20 px gap. With density 2 and two 110x40 dp widgets, widget 1 gets (0,300)-(220,380)
            // and widget 2 starts at 300+80+20 = 400.
            top += height + 20;
        }
        // An id that is not on the home screen gives null.
        return null;
    }

    static void Execute(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // rest is the whole text after the command word, with inner spaces kept; it is used for
        // view labels and typed text.
        var rest = line.Substring(words[0].Length).Trim();
        // The activity on top before the command runs; null means the home screen is showing.
        var top = Device.Top;
        switch (words[0])
        {
            case "add":
                // Placing runs in this order: allocate and size the widget, send ENABLED only when
                // it is the first one, send UPDATE for just this id, then open the configure
                // screen with the widget id.
                var w = Device.Widgets.Allocate(_provider);
                Resize(w, _minWidth, _minHeight);
                Console.WriteLine($"widget {w.Id} placed");
                if (Ids.Length == 1) Broadcast(AppWidgetManager.ActionAppwidgetEnabled);
                Broadcast(AppWidgetManager.ActionAppwidgetUpdate, i => i.PutExtra("appWidgetIds", new[] { w.Id }));
                var configure = new Intent(Device.AppContext, _configure).SetAction("android.appwidget.action.APPWIDGET_CONFIGURE").PutExtra("appWidgetId", w.Id);
                Device.StartActivity(configure);
                // Taken to be the activity StartActivity just added, since it is last in the list.
                _placing = Device.Activities.Last();
                _placingId = w.Id;
                break;
            case "remove":
                Remove(Widget(words[1]).Id);
                break;
            case "resize":
                var r = Widget(words[1]);
                Resize(r, int.Parse(words[2]), int.Parse(words[3]));
                // The options travel as a copy, so a later resize does not change the bundle the
                // app already received.
                Broadcast(AppWidgetManager.ActionAppwidgetOptionsChanged, i => i.PutExtra("appWidgetId", r.Id).PutExtra("appWidgetOptions", new Bundle(r.Options)));
                break;
            case "tap-widget":
                var t = Widget(words[1]);
                // The first view in walk order that carries a click intent answers the tap; the
                // intent is sent with the widget's screen rectangle as source bounds.
                var click = Device.Walk(t.Root).FirstOrDefault(v => v.ClickIntent != null);
                if (click == null) Console.WriteLine("nothing happens");
                else click.ClickIntent.Send(Bounds(t.Id));
                break;
            case "widgets":
                foreach (var h in Device.Widgets.Widgets.Values) PrintWidget(h);
                break;
            case "screen":
                PrintScreen(top);
                break;
            case "tap":
            case "hold":
                // Starting at the touched view and going up through its parents, the first view
                // that handles the gesture takes it: for tap, a click handler or a Spinner; for
                // hold, a long-click handler.
                var view = Find(top, rest);
                for (var v = view; v != null; v = v.Parent)
                {
                    if (words[0] == "tap" ? v.HasClick || v is Spinner : v.HasLongClick)
                    {
                        // As on a phone, a disabled view ignores the finger.
                        if (!v.Enabled) break;
                        if (words[0] == "tap") v.PerformClick(); else v.PerformLongClick();
                        // Returning skips the nothing happens line below; a disabled handler
                        // breaks out instead and so prints it.
                        return;
                    }
                }
                Console.WriteLine("nothing happens");
                break;
            case "drag":
                var d = Find(top, words[1]);
                if (!Device.Drag(d, int.Parse(words[2]), int.Parse(words[3]))) Console.WriteLine("nothing moves");
                break;
            case "type":
                // Replaces the focused field's whole text with rest; a focused view that is not a
                // TextView makes the cast throw.
                Field(top).Text = rest;
                break;
            case "key":
                // Only enter gives Enter; any other word sends Del.
                Device.Key(Field(top), words[1] == "enter" ? Keycode.Enter : Keycode.Del);
                break;
            case "pick":
                // Numbers are typed from 1. An open spinner list takes the pick first and is then
                // closed; otherwise the focused autocomplete's dropdown gets it.
                var n = int.Parse(words[1]) - 1;
                if (Device.OpenList != null)
                {
                    Device.OpenList.SetSelection(n);
                    Device.OpenList = null;
                }
                else if (Field(top) is AutoCompleteTextView ac && ac.IsPopupShowing) ac.Pick(n);
                else Console.WriteLine("no list is open");
                break;
            case "seek":
                // Bars are numbered from 1, top to bottom by screen Y; a number beyond the count
                // throws and prints as an app error.
                var bars = Visible(top).OfType<SeekBar>().OrderBy(b => Device.Position(b).Y).ToList();
                bars[int.Parse(words[1]) - 1].Progress = int.Parse(words[2]);
                break;
            case "dialog":
                var dialog = Device.Dialog;
                // A progress dialog has no buttons to press, so it counts as no dialog. yes
                // presses the positive button; any other word presses the negative one.
                if (dialog == null || dialog is ProgressDialog) Console.WriteLine("no dialog is open");
                else dialog.Press(words[1] == "yes");
                break;
            case "back":
                if (top == null) Console.WriteLine("nothing happens");
                else top.OnBackPressed();
                break;
            case "minute":
                Device.Alarms.Fire();
                break;
            case "battery":
                Device.Battery = int.Parse(words[1]);
                break;
            case "offline":
            case "online":
                Device.Online = words[0] == "online";
                break;
            default:
                Console.WriteLine("unknown command");
                break;
        }
    }

    static AppWidgetManager.Hosted Widget(string id) =>
        Device.Widgets.Widgets.TryGetValue(int.Parse(id), out var w) ? w : throw new ArgumentException("no widget " + id);

    static TextView Field(Activity top) => (TextView)(top?.CurrentFocus ?? throw new ArgumentException("no text field has focus"));

    static List<View> Visible(Activity top) => top == null ? new List<View>()
        : Device.Walk(top.Content).Where(Device.IsShown).Where(v => !(v is ViewGroup) || v is AdView || v.HasClick).ToList();

    static List<string> Texts(View v)
    {
        if (v is ImageView iv && iv.Bitmap != null)
            return iv.Bitmap.Drawn.Where(d => d.Kind == "text").Select(d => d.Text).Distinct().ToList();
        return new List<string>();
    }

    // The topmost visible view with that number, text, drawn text or id name.
    static View Find(Activity top, string label)
    {
        var views = Visible(top);
        // #n picks the n-th visible view counting from 1, so #3 among five views is views[2]. A
        // number out of range, or one that is not a number, falls through to matching by text.
        if (label.StartsWith("#") && int.TryParse(label.Substring(1), out var n) && n >= 1 && n <= views.Count) return views[n - 1];
        // The last match in walk order is taken as the topmost.
        var found = views.LastOrDefault(v => (v as TextView)?.Text == label || Texts(v).Contains(label) || (v.Id != 0 && Device.ResourceName("Id", v.Id) == label));
        return found ?? throw new ArgumentException("nothing on screen shows " + label);
    }

    static string Describe(View v)
    {
        var (x, y) = Device.Position(v);
        var s = $"{v.GetType().Name} ({x},{y} {v.Width}x{v.Height})";
        if (v.Id != 0) s += " id " + Device.ResourceName("Id", v.Id);
        switch (v)
        {
            // AutoCompleteTextView comes before TextView because it is one and would otherwise
            // fall into that case; with no text it shows its hint.
            case AutoCompleteTextView a:
                s += a.Text.Length > 0 ? $" \"{a.Text}\"" : $" hint \"{a.Hint}\"";
                break;
            case TextView tv:
                s += $" \"{tv.Text}\"";
                break;
            case SeekBar sb:
                s += $" {sb.Progress}/{sb.Max}";
                break;
            case Spinner sp:
                s += $" \"{sp.Adapter?.GetItemText(sp.SelectedItemPosition)}\"";
                break;
            case AdView ad:
                s += $" [banner ad stand-in {ad.AdSize?.Name}, not filled]";
                break;
            case ImageView iv when iv.Bitmap != null:
                var texts = Texts(v);
                // A bitmap with no text but with drawn rectangles shows as [frame]; one with
                // neither adds nothing.
                s += texts.Count > 0 ? " draws " + string.Join(" | ", texts.Select(t => $"\"{t}\"")) : iv.Bitmap.Drawn.Any(d => d.Kind == "rect") ? " [frame]" : "";
                break;
        }
        return v.Enabled ? s : s + " disabled";
    }

    static void PrintScreen(Activity top)
    {
        // With no activity on top the home screen is showing, and it is summarised by its widget
        // count only.
        if (top == null)
        {
            Console.WriteLine($"home screen: {Ids.Length} widget(s)");
            return;
        }
        Console.WriteLine($"screen: {top.GetType().Name}");
        var views = Visible(top);
        for (var i = 0; i < views.Count; i++) Console.WriteLine($"  #{i + 1} {Describe(views[i])}");
        if (Device.Dialog != null) Console.WriteLine($"  dialog \"{Device.Dialog.Title}\": \"{Device.Dialog.Message}\"" + (Device.Dialog.PositiveText != null ? $" [{Device.Dialog.PositiveText}] [{Device.Dialog.NegativeText}]" : ""));
        string Items(ArrayAdapter adapter) => string.Join("  ", Enumerable.Range(0, adapter.Count).Select(i => $"{i + 1}. {adapter.GetItemText(i)}"));
        if (top.CurrentFocus is AutoCompleteTextView ac && ac.IsPopupShowing) Console.WriteLine("  dropdown: " + Items(ac.Adapter));
        if (Device.OpenList != null) Console.WriteLine("  list: " + Items(Device.OpenList.Adapter));
    }

    static void PrintWidget(AppWidgetManager.Hosted w)
    {
        var b = Bounds(w.Id);
        var click = Device.Walk(w.Root).FirstOrDefault(v => v.ClickIntent != null)?.ClickIntent;
        Console.WriteLine($"widget {w.Id} {w.Options.GetInt("appWidgetMinWidth")}x{w.Options.GetInt("appWidgetMaxHeight")} dp at ({b.Left},{b.Top})-({b.Right},{b.Bottom}) " +
                          (w.Root == null ? "blank" : w.Locked ? "locked" : "editable") + (click != null ? ", click opens " + click.Intent.ComponentType?.Name : ", no click action"));
        var picture = (w.Root?.FindViewById(Device.ResourceId("Id", "iVBitmap1")) as ImageView)?.Bitmap;
        foreach (var d in picture?.Drawn.Where(d => d.Kind == "text") ?? Enumerable.Empty<Drawn>())
        {
            // Invariant culture and the 0 format print position and size as rounded whole numbers,
            // whatever the machine's locale.
            var s = string.Format(CultureInfo.InvariantCulture, "  \"{0}\" at {1:0},{2:0} size {3:0} {4}", d.Text, d.X, d.Y, d.Size, d.Color);
            if (d.Bold) s += " bold";
            if (d.Style == "stroke") s += " stroke " + d.StrokeWidth;
            if (d.Typeface != "default") s += " font " + d.Typeface;
            // 180 on every axis counts as no rotation and is left out.
            if (d.RotX != 180 || d.RotY != 180 || d.RotZ != 180) s += $" rotation {d.RotX},{d.RotY},{d.RotZ}";
            if (d.Circle != null) s += string.Format(CultureInfo.InvariantCulture, " on circle r={0:0} {1}", d.Circle.Radius, d.Circle.CircleDirection?.Name);
            Console.WriteLine(s);
        }
    }

    // What changed: toasts, finished activities, widgets redrawn.
    static void Report()
    {
        // The report runs in this order: toasts, intents handed to the system, closed activities,
        // then redraws. Each list is cleared once it is printed.
        foreach (var t in Device.Toasts) Console.WriteLine($"toast: \"{t}\"");
        Device.Toasts.Clear();
        foreach (var i in Device.SystemIntents) Console.WriteLine($"system asked to open {i.Action} {i.Data}");
        Device.SystemIntents.Clear();
        foreach (var a in Device.Activities.Where(a => a.IsDestroyed && !Reported.Contains(a)).ToList())
        {
            Reported.Add(a);
            Console.WriteLine($"{a.GetType().Name} closed, result {a.ResultCode}");
            // A configure screen that closes canceled while its widget is still placed takes that
            // widget off the home screen again.
            if (a == _placing && a.ResultCode == Result.Canceled && Device.Widgets.Widgets.ContainsKey(_placingId))
            {
                // Run on the main thread, so the DELETED and DISABLED broadcasts are handled like
                // any other command.
                Device.Run(() => Remove(_placingId));
            }
        }
        Device.Activities.RemoveAll(a => a.IsDestroyed);
        foreach (var w in Device.Widgets.Widgets.Values)
        {
            var picture = (w.Root?.FindViewById(Device.ResourceId("Id", "iVBitmap1")) as ImageView)?.Bitmap;
            // Compared by reference: a new Bitmap object counts as a redraw even with the same
            // content, and a widget's first picture always does.
            if (picture != null && (!Shown.TryGetValue(w.Id, out var old) || old != picture))
                Console.WriteLine($"widget {w.Id} redrawn");
            // Stored even when null, so a widget that loses its picture and gets one back reports
            // a redraw.
            Shown[w.Id] = picture;
        }
    }
}
