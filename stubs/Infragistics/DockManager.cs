// Stand-in for Infragistics.Windows.DockManager used by RCEdit: panes docked around the content, layout saved/loaded as XML.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace Infragistics.Windows.DockManager
{
    // Same order as System.Windows.Controls.Dock.
    public enum InitialPaneLocation
    {
        /// <summary>
        /// Only the four docked locations exist in this stub, while the Infragistics enum also
        /// offers floating ones.
        /// </summary>
        DockedLeft,
        DockedTop,
        DockedRight,
        DockedBottom
    }

    public class XamDockManager : ContentControl
    {
        public static readonly DependencyProperty InitialLocationProperty = DependencyProperty.RegisterAttached(
            "InitialLocation", typeof(InitialPaneLocation), typeof(XamDockManager), new FrameworkPropertyMetadata(InitialPaneLocation.DockedLeft));

        private readonly DockPanel _root = new DockPanel();
        private readonly ContentPresenter _center = new ContentPresenter();

        static XamDockManager()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(XamDockManager), new FrameworkPropertyMetadata(typeof(XamDockManager)));
        }

        public XamDockManager()
        {
            Panes = new ObservableCollection<SplitPane>();
            Panes.CollectionChanged += delegate { Relayout(); };
            AddVisualChild(_root);
            Relayout();
        }

        public ObservableCollection<SplitPane> Panes { get; }

        public static InitialPaneLocation GetInitialLocation(DependencyObject d)
        {
            return (InitialPaneLocation)d.GetValue(InitialLocationProperty);
        }

        public static void SetInitialLocation(DependencyObject d, InitialPaneLocation value)
        {
            d.SetValue(InitialLocationProperty, value);
        }

        public void SaveLayout(Stream stream)
        {
            // Writes only the name, location, width, height and visibility of each pane, in an XML
            // shape of its own, whereas the Infragistics SaveLayout records a much fuller layout.
            new XElement("Layout", AllPanes().Select(p => new XElement("Pane",
                new XAttribute("Name", p.Name),
                new XAttribute("Location", GetInitialLocation(p)),
                new XAttribute("Width", p.Width),
                new XAttribute("Height", p.Height),
                new XAttribute("Visibility", p.Visibility)))).Save(stream);
        }

        // Panes are matched by name; unnamed ones by their position in the saved order.
        public void LoadLayout(Stream stream)
        {
            List<FrameworkElement> panes = AllPanes().ToList();
            int i = 0;
            foreach (XElement x in XElement.Load(stream).Elements("Pane"))
            {
                string name = (string)x.Attribute("Name");
                FrameworkElement p = name.Length > 0 ? panes.FirstOrDefault(f => f.Name == name)
                    : i < panes.Count && panes[i].Name.Length == 0 ? panes[i] : null;
                i++;
                if (p == null)
                {
                    continue;
                }
                SetInitialLocation(p, (InitialPaneLocation)System.Enum.Parse(typeof(InitialPaneLocation), (string)x.Attribute("Location")));
                p.Width = (double)x.Attribute("Width");
                p.Height = (double)x.Attribute("Height");
                p.Visibility = (Visibility)System.Enum.Parse(typeof(Visibility), (string)x.Attribute("Visibility"));
            }
            Relayout();
        }

        private IEnumerable<FrameworkElement> AllPanes()
        {
            return Panes.SelectMany(p => Walk(p));
        }

        private static IEnumerable<FrameworkElement> Walk(FrameworkElement pane)
        {
            IEnumerable<FrameworkElement> children = pane is SplitPane ? ((SplitPane)pane).Panes : Enumerable.Empty<FrameworkElement>();
            return new[] { pane }.Concat(children.SelectMany(c => Walk(c)));
        }

        private void Relayout()
        {
            _root.Children.Clear();
            foreach (SplitPane p in Panes)
            {
                DockPanel.SetDock(p, (Dock)GetInitialLocation(p));
                _root.Children.Add(p);
            }
            _root.Children.Add(_center);
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            _center.Content = newContent;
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

    // Child panes stacked one above the other.
    [ContentProperty("Panes")]
    public class SplitPane : OneChildControl
    {
        /// <summary>
        /// One column of equal-height rows with no splitters and no orientation, whereas the
        /// Infragistics SplitPane offers both.
        /// </summary>
        private readonly UniformGrid _root = new UniformGrid { Columns = 1 };

        static SplitPane()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitPane), new FrameworkPropertyMetadata(typeof(SplitPane)));
        }

        public SplitPane()
        {
            Panes = new ObservableCollection<FrameworkElement>();
            Panes.CollectionChanged += delegate
            {
                _root.Children.Clear();
                foreach (FrameworkElement p in Panes)
                {
                    _root.Children.Add(p);
                }
            };
            SetRoot(_root);
        }

        public ObservableCollection<FrameworkElement> Panes { get; }
    }

    public class ContentPane : HeaderedContentControl
    {
    }

    // Shows its ContentPanes as tabs titled with their Header.
    public class TabGroupPane : TabControl
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ContentPane pane = item as ContentPane;
            if (pane != null)
            {
                ((TabItem)element).Header = pane.Header;
            }
        }
    }

    public class DocumentContentHost : ContentControl
    {
    }
}
