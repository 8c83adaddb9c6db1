/*
 * Describes one text element of a clock face and draws it as a square bitmap shown in an ImageView
 * inside a RelativeLayout. Constructors fill the values from defaults, from a SaveSettings, or
 * from a template Settings. The constructor that takes a Context draws at once through
 * DisplayText. DisplayText creates and adds the ImageView on its first call, and on every call it
 * rebuilds the bitmap and moves the view so its centre sits at (X, Y). Is_new reports the freshly
 * created state a single time.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace ClockMaker
{
    public class Settings : Java.Lang.Object, Java.IO.ISerializable
    {
        public bool Bolt { get; set; } //文字是否粗体
        public int Size { get; set; } //文字的字体大小
        public int Font { get; set; } //文字类型 0-系统默认类型
        public int Alpha { get; set; } //文字的透明度
        public int Red { get; set; } //文字的颜色
        public int Green { get; set; } //文字的颜色
        public int Blue { get; set; } //文字的颜色
        public int Align { get; set; } //文字的排列模式
        public string Text { get; set; } //文字
        public int Y { get; set; } //文字View的Y坐标位置
        public int X { get; set; } //文字View的X坐标位置
        public int Tag { get; set; } //文字View中间显示的数字
        public int XAngle { get; set; } //文字View的X轴倾斜度
        public int YAngle { get; set; } //文字View的Y轴倾斜度
        public int ZAngle { get; set; } //文字View的Z轴倾斜度
        public int Type { get; set; } //文字的时间类型
        public int Addhw { get; set; } //微调时间控件的宽度高度
        public bool IsNew { get; set; } //标记是否是初始时画到画布上
        public int Lang { get; set; } //文字的语言
        public int StrokeWidth { get; set; }
        public bool PaintStyle { get; set; }
        public bool TextOnPath { get; set; }
        public bool Direction { get; set; }
        public int Radius { get; set; }
        /// <summary>
        /// Null until the first DisplayText call, which creates it and adds it to the layout. None
        /// of the constructors copy it.
        /// </summary>
        public ImageView Image;
        public Settings()
        {
            Bolt = true;
            Size =  Convert.ToInt32(50 * ConfigActivity.Scale);
            Font = 0;
            Alpha = 255;
            Red = 255;
            Green = 255;
            Blue = 255;
            Align = 0;
            Text = "";
            // -64206 in Y is tested by DisplayText as "no position yet", which makes it choose a
            // default position.
            Y = -64206;
            X = -64206;
            Tag = -11;
            XAngle = 180;
            YAngle = 180;
            ZAngle = 180;
            Type = -15;
            Addhw = Convert.ToInt32(10 * ConfigActivity.Scale);
            Lang = 0;
            StrokeWidth = 2;
            PaintStyle = false;
            TextOnPath = false;
            Direction = false;
            Radius = 40;
        }

        public Settings(SaveSettings ss)
        {
            Bolt = ss.Bolt;
            Size = ss.Size;
            Font = ss.Font;
            Alpha = ss.Alpha;
            Red = ss.Red;
            Green = ss.Green;
            Blue = ss.Blue;
            Align = ss.Align;
            Text = ss.Text;
            Y = ss.TopMargin;
            X = ss.LeftMargin;
            Tag = ss.Tag;
            XAngle = ss.XAngle;
            YAngle = ss.YAngle;
            ZAngle = ss.ZAngle;
            Type = ss.Type;
            Addhw = ss.Addhw;
            Lang = ss.Lang;
            StrokeWidth = ss.StrokeWidth;
            PaintStyle = ss.PaintStyle;
            TextOnPath = ss.TextOnPath;
            Direction = ss.Direction;
            Radius = ss.Radius;
        }

        /// <summary>
        /// Without a template, this uses defaults. With one, it copies the template's styling, but
        /// text, tag, type and lang always come from the parameters, and X and Y are always reset
        /// to the unplaced marker. It marks the element as new and draws immediately, so rlroot and
        /// the ConfigActivity statics must be ready.
        /// </summary>
        public Settings(Context context, RelativeLayout rlroot, string text, int tag, int type, int lang, Settings setting = null)
        {
            if (setting == null)
            {
                Bolt = false;
                Size = Convert.ToInt32(50 * ConfigActivity.Scale);
                Font = 0;
                Alpha = 255;
                Red = 255;
                Green = 255;
                Blue = 255;
                Align = 0;
                Text = text;
                Y = -64206;
                X = -64206;
                Tag = tag;
                XAngle = 180;
                YAngle = 180;
                ZAngle = 180;
                Type = type;
                Addhw = Convert.ToInt32(10 * ConfigActivity.Scale);
                Lang = lang;
                StrokeWidth = 2;
                PaintStyle = false;
                TextOnPath = false;
                Direction = false;
                Radius = 40;
            }
            else
            {
                Bolt = setting.Bolt;
                Size = setting.Size;
                Font = setting.Font;
                Alpha = setting.Alpha;
                Red = setting.Red;
                Green = setting.Green;
                Blue = setting.Blue;
                Align = setting.Align;
                Text = text;
                Y = -64206;
                X = -64206;
                Tag = tag;
                XAngle = setting.XAngle;
                YAngle = setting.YAngle;
                ZAngle = setting.ZAngle;
                Type = type;
                Addhw = setting.Addhw;
                Lang = lang;
                StrokeWidth = setting.StrokeWidth;
                PaintStyle = setting.PaintStyle;
                TextOnPath = setting.TextOnPath;
                Direction = setting.Direction;
                Radius = setting.Radius;
            }
            IsNew = true;
            DisplayText(context, rlroot);
        }

        /// <summary>
        /// 显示文字
        /// </summary>
        /// <param name="transparent">透明度</param>
        /// <param name="needNum">是否显示数字 保存图片时传false</param>
        public void DisplayText(Context context, RelativeLayout rlroot, int transparent = 355, bool needNum = true)
        {
            Typeface tf;

            // Font 0 uses the system typeface. Any other number is looked up in the app assets,
            // first as a .ttf and then as a .otf, for example "fonts/3.ttf" and then
            // "fonts/3.otf". If both loads throw, it falls back to the default typeface.
            if (Font == 0)
                tf = Typeface.Default;
            else
            {
                try
                {
                    tf = Typeface.CreateFromAsset(context.Assets, "fonts/" + Font + ".ttf");
                }
                catch (Exception)
                {
                    try
                    {
                        tf = Typeface.CreateFromAsset(context.Assets, "fonts/" + Font + ".otf");
                    }
                    catch (Exception)
                    {
                        tf = Typeface.Default;
                    }
                }
            }

            Paint paint = new Paint ();
            paint.AntiAlias = true;
            paint.SubpixelText = true;
            paint.TextSize = Size;
            paint.TextAlign = Paint.Align.Center;
            // 355 acts as the "no override" value and keeps the element's own Alpha. Any other
            // value replaces only the alpha channel.
            if (transparent ==  355)
                paint.Color = new Color(Red, Green, Blue, Alpha);
            else
                paint.Color = new Color(Red, Green, Blue, transparent);
            paint.SetTypeface (tf);
            paint.FakeBoldText = Bolt;
            // When PaintStyle is false, glyphs are filled. When it is true, only their outlines
            // are drawn at StrokeWidth pixels.
            if(!PaintStyle) paint.SetStyle (Paint.Style.Fill);
            else{
                paint.SetStyle (Paint.Style.Stroke);
                paint.StrokeWidth = StrokeWidth;
            }

            // The bitmap is square: its width is the measured text width plus Addhw padding, and
            // its height is the same. Text measuring 120 px with Addhw 15 gives 135x135. On a
            // path, the size becomes (Radius + 40 + Size) * 2, so Radius 40 and Size 50 give
            // 260x260. That leaves room for the circle of radius Radius + 40 plus one text height
            // on each side.
            int bitmapWidth = (int)(paint.MeasureText(Text))+Addhw;
            int bitmapHeight = bitmapWidth;
            if (TextOnPath)
            {
                bitmapWidth = (Radius + 40 + Size) * 2;
                bitmapHeight = bitmapWidth;
            }

            if (Image == null)
            {
                Image = new ImageView(context);
                Image.Tag = Tag;
                RelativeLayout.LayoutParams para = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // An unplaced element gets centred horizontally, with Y set to half its height so
                // its top edge touches the top of the layout.
                if (Y == -64206)
                {
                    Y = bitmapHeight / 2;
                    X = ConfigActivity.Width / 2;
                }
                // The four margins put the bitmap centre at (X, Y). The right and bottom margins
                // are measured from ConfigActivity.Width and Height.
                para.LeftMargin = X - bitmapWidth / 2;
                para.RightMargin = ConfigActivity.Width - X - bitmapWidth / 2;
                para.TopMargin = Y - bitmapHeight / 2;
                para.BottomMargin = ConfigActivity.Height - Y - bitmapHeight / 2;
                rlroot.AddView(Image, para);
            }
            using (Bitmap bp = Bitmap.CreateBitmap(bitmapWidth, bitmapHeight, Bitmap.Config.Argb8888))
            {
                using (Canvas canvas = new Canvas (bp))
                {
                    // Camera.Rotate builds a 3D rotation about the origin. PreTranslate first
                    // moves the bitmap centre to the origin, and PostTranslate moves it back, so
                    // the text turns around its own centre. Without the two translations it would
                    // pivot on the top-left corner and slide out of the bitmap.
                    Matrix mtx = new Matrix ();
                    Camera camera = new Camera ();
                    camera.Rotate (XAngle, YAngle, ZAngle);
                    camera.GetMatrix (mtx);
                    mtx.PreTranslate (-(bitmapWidth / 2), -(bitmapHeight / 2));
                    mtx.PostTranslate (bitmapWidth / 2, bitmapHeight / 2);
                    canvas.Concat (mtx);

                    if (TextOnPath)
                    {
                        Android.Graphics.Path path = new Android.Graphics.Path ();
                        path.Reset ();
                        // Direction picks counter-clockwise or clockwise, which sets which way the
                        // text runs around the circle. The circle is centred with radius Radius +
                        // 40.
                        if (Direction)
                        {
                            path.AddCircle (bitmapWidth / 2, bitmapHeight / 2, Radius + 40, Android.Graphics.Path.Direction.Ccw);
                        }
                        else
                        {
                            path.AddCircle (bitmapWidth / 2, bitmapHeight / 2, Radius + 40, Android.Graphics.Path.Direction.Cw);
                        }

                        // A separate 1 px white outline paint traces the same circle as a visible
                        // guide under the text.
                        Paint p = new Paint ();
                        p.AntiAlias = true;
                        p.SubpixelText = true;
                        p.Color = Color.White;
                        p.SetStyle (Paint.Style.Stroke);
                        p.StrokeWidth = 1;
                        canvas.DrawCircle (bitmapWidth / 2, bitmapHeight / 2, Radius + 40, p);
                        canvas.DrawTextOnPath (Text, path, 0, 0, paint);
                    }
                    else
                    {
                        // Centres the text vertically by offsetting the middle by half of (descent
                        // + ascent). Ascent is negative, so with height 200, ascent -40 and
                        // descent 10, the baseline is 100 - (-30)/2 = 115.
                        int baseline = (int)((bitmapHeight / 2) - (paint.Descent () + paint.Ascent ()) / 2);
                        canvas.DrawText (Text, bitmapWidth / 2, baseline, paint);
                    }
                }
                // This second canvas has no rotation matrix, so the Tag number stays upright
                // whatever the angles are.
                using (Canvas canvas2 = new Canvas (bp))
                {
                    if (needNum)
                    {
                        //写数字
                        Paint paint2 = new Paint ();
                        // The number is drawn twice with the same paint: first filled black, then
                        // outlined yellow on top, so it stays readable on light or dark text.
                        paint2.Color = Color.Black;
                        paint2.SubpixelText = true;
                        paint2.AntiAlias = true;
                        paint2.TextSize = Size;
                        paint2.FakeBoldText = true;
                        paint2.TextAlign = Paint.Align.Center;
                        int baseline = (int)((bitmapHeight / 2) - (paint2.Descent () + paint2.Ascent ()) / 2);
                        canvas2.DrawText (Tag.ToString (), bitmapWidth / 2, baseline, paint2);

                        paint2.Color = Color.Yellow;
                        paint2.SetStyle (Paint.Style.Stroke);
                        canvas2.DrawText (Tag.ToString (), bitmapWidth / 2, baseline, paint2);
                    }
                }

                Image.SetImageBitmap (null);
                Image.SetImageBitmap (bp);
            }

            // This runs on every call, not only the first. It recomputes the margins from the
            // current X, Y and the new bitmap size, so a changed position, size or text moves and
            // resizes the view. The cast holds because the view was added with RelativeLayout
            // parameters.
            RelativeLayout.LayoutParams paras = (RelativeLayout.LayoutParams)(Image.LayoutParameters);
            paras.LeftMargin = X - bitmapWidth / 2;
            paras.RightMargin = ConfigActivity.Width - X - bitmapWidth / 2;
            paras.TopMargin = Y - bitmapHeight / 2;
            paras.BottomMargin = ConfigActivity.Height - Y - bitmapHeight / 2;
            Image.LayoutParameters = paras;
        }

        /// <summary>
        /// Returns true only once after the drawing constructor set IsNew, and clears the flag in
        /// the process; later calls return false. The other constructors leave IsNew false.
        /// </summary>
        public bool Is_new()
        {
            bool retval = IsNew;
            if (IsNew) IsNew = !IsNew;
            return retval;
        }
    }
}
