using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Linq;

namespace RCEdit.Core
{
    /// <summary>
    /// draw context for scene skin creation
    /// </summary>
    public class SkinBackgroundImage
    {
        private string _Key;
        private Color _BackColor;
        private Color _TextColor;
        private bool _InvertIcons;
        private bool _InvertPictureOnly;
        private bool _UseBackColor;
        private List<SkinMarkSettings> _Marks;
        private List<SkinLine> _Lines;
        private Dictionary<string, string> _Icons;

        /// <summary>
        /// create object
        /// </summary>
        /// <param name="key"></param>
        public SkinBackgroundImage(string key)
        {
            this.Key = key;
            // Icons are inverted unless this is turned off. Icons itself stays null until the
            // first AddIcon.
            this.InvertIcons = true;
            this.Lines = new List<SkinLine>();
            this.Marks = new List<SkinMarkSettings>();
        }

        /// <summary>
        /// key for lookup
        /// </summary>
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        /// <summary>
        /// background color of image
        /// </summary>
        public Color BackColor
        {
            get { return _BackColor; }
            set { _BackColor = value; }
        }

        /// <summary>
        /// text color of image
        /// </summary>
        public Color TextColor
        {
            get { return _TextColor; }
            set { _TextColor = value; }
        }

        /// <summary>
        /// invert icons in image or not
        /// </summary>
        public bool InvertIcons
        {
            get { return _InvertIcons; }
            set { _InvertIcons = value; }
        }

        /// <summary>
        /// invert pictureonly function or not
        /// </summary>
        public bool InvertPictureOnly
        {
            get { return _InvertPictureOnly; }
            set { _InvertPictureOnly = value; }
        }

        /// <summary>
        /// use background color in export
        /// </summary>
        public bool UseBackColor
        {
            get { return _UseBackColor; }
            set { _UseBackColor = value; }
        }

        /// <summary>
        /// marks of image
        /// </summary>
        public List<SkinMarkSettings> Marks
        {
            get { return _Marks; }
            private set { _Marks = value; }
        }

        /// <summary>
        /// get mark for function key
        /// </summary>
        /// <param name="functionKey">the function key</param>
        /// <returns>mark if found, else null</returns>
        public SkinMarkSettings GetMark(string functionKey)
        {
            //search for exact functions
            string searchKey = functionKey == null ? "" : functionKey;
            // An exact TargetKey match wins. Every mark needs a non-null TargetKey or Equals
            // throws, and with duplicates the first in list order is returned.
            var exact = Marks.Where(elem => elem.TargetKey.Equals(searchKey));
            if (exact.Count() > 0)
            {
                return exact.First();
            }
            else
            {
                //no exact match, search with no target key
                if (!"".Equals(searchKey))
                {
                    var found = Marks.Where(elem => elem.TargetKey.Equals(""));
                    if (found.Count() > 0)
                    {
                        return found.First();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// lines of image
        /// </summary>
        public List<SkinLine> Lines
        {
            get { return _Lines; }
            private set { _Lines = value; }
        }

        /// <summary>
        /// icons of image
        /// </summary>
        public Dictionary<string, string> Icons
        {
            get { return _Icons; }
            private set { _Icons = value; }
        }

        /// <summary>
        /// add icon for given key
        /// </summary>
        /// <param name="type">picture only function</param>
        /// <param name="iconStyle">icon style</param>
        /// <param name="path">path to icon</param>
        public void AddIcon(string type, string iconStyle, string path)
        {
            if (null == Icons)
            {
                Icons = new Dictionary<string, string>();
            }
            // The key is type, underscore, style: type A with style S gives A_S. A null or empty
            // style gives A_, the fallback read by GetIconPath. Dictionary.Add throws
            // ArgumentException when the same pair is added twice.
            string key = type + "_" + iconStyle;
            Icons.Add(key, path);
        }

        /// <summary>
        /// get path of icon for picture only function type
        /// </summary>
        /// <param name="type">picture only function</param>
        /// <param name="iconStyle">icon style</param>
        /// <returns>path of icon if found, else null</returns>
        public string GetIconPath(string type, string iconStyle)
        {
            if (null != Icons)
            {
                string path;
                // The styled icon is tried first, then the type's default entry without a style.
                if (Icons.TryGetValue(type + "_" + iconStyle, out path))
                {
                    return path;
                }
                else if (Icons.TryGetValue(type + "_", out path))
                {
                    return path;
                }
            }
            return null;
        }

        /// <summary>
        /// get number of lines in images that are on top
        /// </summary>
        public int LinesTopOffset
        {
            get
            {
                int offset = 0;
                // Bottom lines are not counted, and the result is recomputed on every read.
                foreach (SkinLine line in Lines)
                {
                    if (line.IsOnTop)
                        offset++;
                }
                return offset;
            }
        }

        /// <summary>
        /// fill background and draw lines
        /// </summary>
        /// <param name="g">graphics</param>
        /// <param name="width">draw width</param>
        /// <param name="height">draw height</param>
        public void DrawGraphics(Graphics g, int width, int height)
        {
            // The background is filled before the lines so they stay visible, regardless of
            // UseBackColor.
            using (System.Drawing.Brush backBrush = new SolidBrush(this.BackColor))
                g.FillRectangle(backBrush, 0, 0, width, height);

            DrawLines(g, width, height);
        }

        /// <summary>
        /// draw lines
        /// </summary>
        /// <param name="g">graphics to draw</param>
        public void DrawLines(Graphics g, int width, int height)
        {
            foreach (SkinLine sl in Lines)
            {
                // Top lines are drawn OffsetY down from the top, the others OffsetY up from the
                // bottom: height 100 and OffsetY 2 gives y 98. Each line spans the full width.
                using (Pen pen = new Pen(sl.LineColor))
                {
                    if (sl.IsOnTop)
                        g.DrawLine(pen, 0, sl.OffsetY, width, sl.OffsetY);
                    else
                        g.DrawLine(pen, 0, height - sl.OffsetY, width, height - sl.OffsetY);
                }
            }
        }

    }
}
