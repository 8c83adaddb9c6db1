/*
 * Holds the same text-element values as Settings, using only plain properties with no Android view
 * reference. The two classes convert into each other through their constructors. In that mapping,
 * TopMargin and LeftMargin carry Settings.Y and Settings.X.
 */
using System;

namespace ClockMaker
{
    public class SaveSettings
    {
        public bool Bolt { get; set; }
        public int Size { get; set; }
        public int Font { get; set; }
        public int Alpha { get; set; }
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
        public int Align { get; set; }
        public string Text { get; set; }
        public int TopMargin { get; set; }
        public int LeftMargin { get; set; }
        public int Tag { get; set; }
        public int XAngle { get; set; }
        public int YAngle { get; set; }
        public int ZAngle { get; set; }
        public int Type { get; set; }
        public int Addhw { get; set; }
        public int Lang { get; set; }
        public int StrokeWidth { get; set; }
        public bool PaintStyle { get; set; }
        public bool TextOnPath { get; set; }
        public bool Direction { get; set; }
        public int Radius { get; set; }

        /// <summary>
        /// Size and TopMargin scale 100 by ConfigActivity.Scale, rounded by Convert.ToInt32, so a
        /// Scale of 1.5 gives 150. LeftMargin is half of ConfigActivity.Width. These statics
        /// therefore need their values before this constructor runs.
        /// </summary>
        public SaveSettings()
        {
            Bolt = false;
            Size = Convert.ToInt32(100 * ConfigActivity.Scale);
            Font = 0;
            Alpha = 255;
            Red = 255;
            Green = 255;
            Blue = 255;
            Align = 0;
            Text = "";
            TopMargin = Convert.ToInt32(100 * ConfigActivity.Scale);
            LeftMargin = ConfigActivity.Width / 2;
            Tag = 0;
            XAngle = 180;
            YAngle = 180;
            ZAngle = 180;
            Type = 3;
            Addhw = 10;
            Lang = 0;
            StrokeWidth = 2;
            PaintStyle = false;
            TextOnPath = false;
            Direction = false;
            Radius = 40;
        }

        /// <summary>
        /// Copies every property from a Settings, renaming Y to TopMargin and X to LeftMargin.
        /// IsNew and the Image view are not carried over. The Text string is assigned, not copied,
        /// and a null setting throws.
        /// </summary>
        public SaveSettings(Settings setting)
        {
            Bolt = setting.Bolt;
            Size = setting.Size;
            Font = setting.Font;
            Alpha = setting.Alpha;
            Red = setting.Red;
            Green = setting.Green;
            Blue = setting.Blue;
            Align = setting.Align;
            Text = setting.Text;
            TopMargin = setting.Y;
            LeftMargin = setting.X;
            Tag = setting.Tag;
            XAngle = setting.XAngle;
            YAngle = setting.YAngle;
            ZAngle = setting.ZAngle;
            Type = setting.Type;
            Addhw = setting.Addhw;
            Lang = setting.Lang;
            StrokeWidth = setting.StrokeWidth;
            PaintStyle = setting.PaintStyle;
            TextOnPath = setting.TextOnPath;
            Direction = setting.Direction;
            Radius = setting.Radius;
        }
    }
}
