// Stand-in for Android.Views and Android.Widget (Mono.Android): a view tree with layout params,
// visibility, events and the widgets ClockMaker builds. Device-side hooks are marked "device".
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { CenterVertical = 16, Center = 17 }

    [Flags]
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Mask = 255 }

    public enum Keycode { Enter = 66, Del = 67 }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float _x, _y;
        public MotionEvent(MotionEventActions action, float x, float y, float rawX, float rawY)
        {
            Action = action; _x = x; _y = y; RawX = rawX; RawY = rawY;
        }
        public MotionEventActions Action { get; }
        public float RawX { get; }
        public float RawY { get; }
        public float GetX() => _x;
        public float GetY() => _y;
    }

    public class Display : Java.Lang.Object
    {
        public void GetSize(Point outSize)
        {
            outSize.X = Android.Host.Device.ScreenWidth;
            outSize.Y = Android.Host.Device.ScreenHeight;
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class View : Java.Lang.Object, IBinder
    {
        IOnTouchListener _touch;

        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; }
        public object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public Drawable Background { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IBinder WindowToken => this;
        public Android.App.PendingIntent ClickIntent { get; internal set; }   // device: RemoteViews click

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<KeyEventArgs> KeyPress;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetOnTouchListener(IOnTouchListener listener) => _touch = listener;
        public void BringToFront() => Parent?.MoveToFront(this);
        public void ClearFocus() { }   // in touch mode focus goes back to the first text field

        public bool HasClick => Click != null;                  // device
        public bool HasLongClick => LongClick != null;          // device

        public virtual bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public bool PerformLongClick()
        {
            if (LongClick == null) return false;
            LongClick(this, new LongClickEventArgs(true));
            return true;
        }

        public bool DispatchTouch(MotionEvent e) => _touch != null && _touch.OnTouch(this, e);   // device

        // device: a key press; returns whether a handler consumed it.
        public bool DispatchKey(KeyEvent e)
        {
            if (KeyPress == null) return false;
            var args = new KeyEventArgs(true, e.KeyCode, e);
            KeyPress(this, args);
            return args.Handled;
        }

        public int Width => Measure(true);
        public int Height => Measure(false);

        int Measure(bool horizontal)
        {
            var size = LayoutParameters == null ? ViewGroup.LayoutParams.MatchParent
                : horizontal ? LayoutParameters.Width : LayoutParameters.Height;
            if (size >= 0) return size;
            if (size == ViewGroup.LayoutParams.MatchParent)
                return Parent != null ? (horizontal ? Parent.Width : Parent.Height)
                    : horizontal ? Android.Host.Device.ScreenWidth : Android.Host.Device.ScreenHeight - Android.Host.Device.StatusBar;
            return WrapSize(horizontal);
        }

        protected virtual int WrapSize(bool horizontal) => 0;

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();
        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => _children[index];
        public IReadOnlyList<View> Children => _children;   // device

        public void AddView(View child) => AddView(child, child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent));

        public void AddView(View child, LayoutParams lp)
        {
            if (child == null) throw new Java.Lang.IllegalArgumentException("Cannot add a null child view to a ViewGroup");
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent.");
            child.LayoutParameters = lp;
            child.Parent = this;
            _children.Add(child);
        }

        public void RemoveView(View child)
        {
            if (child != null && _children.Remove(child)) child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var c in _children) c.Parent = null;
            _children.Clear();
        }

        internal void MoveToFront(View child)
        {
            if (_children.Remove(child)) _children.Add(child);
        }

        public override View FindViewById(int id) =>
            base.FindViewById(id) ?? _children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        protected override int WrapSize(bool horizontal) => _children.Count == 0 ? 0 : _children.Max(c =>
        {
            var m = c.LayoutParameters as MarginLayoutParams;
            return (horizontal ? c.Width + (m?.LeftMargin ?? 0) : c.Height + (m?.TopMargin ?? 0));
        });

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;
        Toast(string text) { _text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Android.Host.Device.Toasts.Add(_text);
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class ScrollView : ViewGroup
    {
        public ScrollView(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Bitmap Bitmap { get; private set; }
        public void SetImageBitmap(Bitmap bitmap) => Bitmap = bitmap;
        protected override int WrapSize(bool horizontal) => Bitmap == null ? 0 : horizontal ? Bitmap.Width : Bitmap.Height;
    }

    public class TextView : View
    {
        string _text = "";
        public TextView(Context context) : base(context) { }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs());
            }
        }

        public string Hint { get; set; }
        public float TextSize { get; set; } = 14;
        public GravityFlags Gravity { get; set; }
        public Color TextColor { get; private set; } = Color.Black;
        public Typeface Typeface { get; private set; } = Typeface.Default;
        public Android.Text.InputTypes InputType { get; set; }
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
        public void SetTextColor(Color color) => TextColor = color;
        public void SetTypeface(Typeface typeface, TypefaceStyle style) => Typeface = typeface;
        public void SetSingleLine(bool singleLine) { }
        protected override int WrapSize(bool horizontal) =>
            (int)(horizontal ? _text.Length * TextSize * 0.55f : TextSize * 1.2f);
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }

    public class ArrayAdapter : Java.Lang.Object
    {
        protected readonly List<string> Items = new List<string>();
        public int Count => Items.Count;
        public string GetItemText(int position) => Items[position];   // device
        public void SetDropDownViewResource(int resource) { }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects)
        {
            Items.AddRange(objects.Select(o => o?.ToString()));
        }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public ArrayAdapter Adapter { get; set; }
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        // device: the dropdown shows the adapter's items while the field holds text
        public bool IsPopupShowing => Adapter != null && Adapter.Count > 0 && Text.Length > 0;

        public void Pick(int position)   // device
        {
            Text = Adapter.GetItemText(position);
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(position));
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
        public ArrayAdapter Adapter { get; set; }
        public int SelectedItemPosition { get; private set; }
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition) return;
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }

        // A click opens the spinner's list; the device picks from it.
        public override bool PerformClick()
        {
            Android.Host.Device.OpenList = this;
            return true;
        }
    }

    public class SeekBar : View
    {
        int _max = 100, _progress;
        public SeekBar(Context context) : base(context) { }
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public int Max
        {
            get => _max;
            set
            {
                _max = value;
                if (_progress > _max) Progress = _max;
            }
        }

        public int Progress
        {
            get => _progress;
            set
            {
                var v = Math.Max(0, Math.Min(_max, value));
                if (v == _progress) return;
                _progress = v;
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(v));
            }
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(int progress) { Progress = progress; }
            public int Progress { get; }
        }
    }

    // Widget views for another process: the actions are kept and applied to the inflated layout.
    public class RemoteViews : Java.Lang.Object
    {
        readonly List<Action<View>> _actions = new List<Action<View>>();
        public RemoteViews(string packageName, int layoutId) { LayoutId = layoutId; }
        public int LayoutId { get; }

        public void SetViewVisibility(int viewId, ViewStates visibility) => _actions.Add(root => root.FindViewById(viewId).Visibility = visibility);
        public void SetImageViewBitmap(int viewId, Bitmap bitmap) => _actions.Add(root => ((ImageView)root.FindViewById(viewId)).SetImageBitmap(bitmap));
        public void SetOnClickPendingIntent(int viewId, Android.App.PendingIntent pendingIntent) =>
            _actions.Add(root => root.FindViewById(viewId).ClickIntent = pendingIntent);

        public void Reapply(View root)   // device
        {
            foreach (var a in _actions) a(root);
        }
    }
}
