// Stand-in for Android.OS, Android.Util, Android.Net, Android.Locations, Android.Text, Android.Runtime,
// Android.Content.PM, Android.Views.InputMethods and the framework's Android.Resource ids (Mono.Android).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes { Kitkat = 19, M = 23 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
        }
    }

    public interface IBinder { }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle other) { foreach (var kv in other._values) _values[kv.Key] = kv.Value; }
        public void PutInt(string key, int value) => _values[key] = value;
        public void PutIntArray(string key, int[] value) => _values[key] = value;
        public void PutBundle(string key, Bundle value) => _values[key] = value;
        public int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public int[] GetIntArray(string key) => _values.TryGetValue(key, out var v) ? v as int[] : null;
        public Bundle GetBundle(string key) => _values.TryGetValue(key, out var v) ? v as Bundle : null;
    }

    // The one main thread: posted work and await continuations queue here and run in order while
    // the device pumps it; async void handlers count as running until they complete.
    public sealed class Looper : SynchronizationContext
    {
        static readonly Looper Main = new Looper();
        static readonly Queue<Action> Queue = new Queue<Action>();
        static readonly SemaphoreSlim Signal = new SemaphoreSlim(0);
        static int _running;
        static Thread _thread;

        public static bool IsMainThread => _thread == Thread.CurrentThread;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override void OperationStarted() => Interlocked.Increment(ref _running);
        public override void OperationCompleted() => Interlocked.Decrement(ref _running);
        public override SynchronizationContext CreateCopy() => this;

        public static void Enqueue(Action action)
        {
            lock (Queue) Queue.Enqueue(action);
            Signal.Release();
        }

        // Runs the action on the main thread, then the queue until it is idle or the time is up.
        public static bool Run(Action action, int timeoutMs = 5000)
        {
            var previous = Current;
            var previousThread = _thread;
            _thread = Thread.CurrentThread;
            SetSynchronizationContext(Main);
            try
            {
                action();
                var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (true)
                {
                    Action next = null;
                    lock (Queue) if (Queue.Count > 0) next = Queue.Dequeue();
                    if (next != null) { next(); continue; }
                    if (Volatile.Read(ref _running) <= 0) return true;
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) return false;
                    Signal.Wait(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                }
            }
            finally
            {
                SetSynchronizationContext(previous);
                _thread = previousThread;
            }
        }

        public static void Reset()
        {
            lock (Queue) Queue.Clear();
            _running = 0;
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Dip ? value * metrics.Density : value;
    }
}

namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => Android.Host.Device.Online;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Android.Host.Device.Online ? new NetworkInfo() : null;
    }

    public class Uri : Java.Lang.Object
    {
        readonly string _text;
        Uri(string text) { _text = text; }
        public static Uri Parse(string text) => new Uri(text);
        public override string ToString() => _text;
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassText = 1 }

    public class TextChangedEventArgs : EventArgs { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Exception { }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    public enum ImeAction { Search = 3 }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int SimpleDropDownItem1Line = 17367050;
            public const int SimpleSpinnerDropDownItem = 17367049;
            public const int SimpleSpinnerItem = 17367048;
        }
    }
}
