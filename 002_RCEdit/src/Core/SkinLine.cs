using System.Drawing;

namespace RCEdit.Core
{
    /// <summary>
    /// a horizontal line drawn over the full width of an item background
    /// </summary>
    public class SkinLine
    {
        private bool _IsOnTop;
        private int _OffsetY;
        private Color _LineColor;

        /// <summary>
        /// true: OffsetY counts down from the top edge, false: up from the bottom edge
        /// </summary>
        public bool IsOnTop
        {
            get { return _IsOnTop; }
            set { _IsOnTop = value; }
        }

        /// <summary>
        /// distance of the line from the top or bottom edge in pixels
        /// </summary>
        public int OffsetY
        {
            get { return _OffsetY; }
            set { _OffsetY = value; }
        }

        /// <summary>
        /// color of the line
        /// </summary>
        public Color LineColor
        {
            get { return _LineColor; }
            set { _LineColor = value; }
        }
    }
}
