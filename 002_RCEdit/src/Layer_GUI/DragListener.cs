/*
 * Turns a left-button press followed by enough movement on one element into a single DragStarted
 * event. Mouse-down arms the shared ready flag and captures the mouse. Preview mouse-move raises
 * the event once the pointer travels the system minimum drag distance on either axis.
 * Left-button-up disarms and releases capture.
 */
namespace RCEdit.Layer_GUI {
    using System;

    using System.Windows;
    using System.Windows.Input;

    public class DragListener
    {
        public event MouseButtonEventHandler DragStarted;

        FrameworkElement target;
        Point startPoint;
        bool ready;
        MouseButtonEventArgs args;

        public DragListener(FrameworkElement target)
        {
            this.target = target;
            // Passing true also delivers presses that a child control already marked handled.
            target.AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(MouseButtonDown), true);
            target.PreviewMouseMove += new MouseEventHandler(MouseMove);
            target.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(MouseLeftButtonUp);
        }

        void MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A capture held by any other element leaves the listener unarmed.
            if ((e.ChangedButton == MouseButton.Left) &&
                (Mouse.Captured == null || Mouse.Captured == target))
            {
                ready = true;
                this.startPoint = e.GetPosition(target);

                // We save the arguments in case we start dragging,
                // allowing the event handler to know originating event.
                this.args = e;

                // Capture keeps move and up events reaching target after the pointer leaves its
                // bounds.
                target.CaptureMouse();
            }
        }

        void MouseMove(object sender, MouseEventArgs e)
        {
            if (ready)
            {
                Point p = e.GetPosition(target);
                if (Math.Abs(p.X - this.startPoint.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(p.Y - this.startPoint.Y) >= SystemParameters.MinimumVerticalDragDistance)
                {
                    // Clearing ready before raising limits each press to one DragStarted.
                    ready = false;
                    if (this.DragStarted != null)
                    {
                        this.DragStarted(this, this.args);
                    }
                }
            }
        }

        void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ready = false;
            target.ReleaseMouseCapture();
        }
    }
}
