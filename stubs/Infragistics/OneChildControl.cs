// Shared base of the stand-in controls SplitPane and XamDataGrid: a Control whose only visual child is one root element.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Windows
{
    // Public only because public controls derive from it; nothing outside the assembly can.
    public abstract class OneChildControl : Control
    {
        private UIElement _root;

        internal OneChildControl()
        {
        }

        internal void SetRoot(UIElement root)
        {
            _root = root;
            AddVisualChild(root);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _root;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
