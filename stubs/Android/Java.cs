// Stand-in for Xamarin.Android's Java.* bindings (Mono.Android): only what ClockMaker calls.
using System;
using System.Globalization;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Class Class => new Class(GetType());
        public void Dispose() { }
    }

    public class Class
    {
        readonly System.Type _type;
        public Class(System.Type type) { _type = type; }
        public string Name => _type.FullName;
    }

    public class IllegalArgumentException : System.Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class Runtime : Object
    {
        static readonly Runtime Current = new Runtime();
        public static void RunFinalizersOnExit(bool value) { }
        public static Runtime GetRuntime() => Current;
        public void Gc() => GC.Collect();
    }
}

namespace Java.IO
{
    public interface ISerializable { }

    public class IOException : System.Exception
    {
        public IOException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public enum CalendarField { Second = 13 }

    public class Locale : Java.Lang.Object
    {
        readonly CultureInfo _culture;
        Locale(CultureInfo culture) { _culture = culture; }

        // The device locale is the process culture; the invariant culture counts as English.
        public static Locale Default => new Locale(CultureInfo.CurrentCulture.Name == "" ? new CultureInfo("en-US") : CultureInfo.CurrentCulture);

        public string DisplayLanguage
        {
            get { return new CultureInfo(_culture.TwoLetterISOLanguageName).NativeName; }
        }
    }

    public class Date : Java.Lang.Object
    {
        readonly DateTime _time;
        public Date(DateTime time) { _time = time; }
        public int Seconds => _time.Second;
    }

    public class Calendar : Java.Lang.Object
    {
        DateTime _time = DateTime.Now;
        public static Calendar GetInstance(Locale locale) => new Calendar();
        public void Add(CalendarField field, int amount) => _time = _time.AddSeconds(amount);
        public Date Time => new Date(_time);
        public long TimeInMillis => new DateTimeOffset(_time).ToUnixTimeMilliseconds();
    }

    public static class Arrays
    {
        public static string ToString(int[] values) => "[" + string.Join(", ", values.Select(v => v.ToString())) + "]";
    }
}
