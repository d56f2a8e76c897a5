/*
 * Passes a Layer to event handlers; only the constructor sets it, so handlers just read it.
 */
using System;

namespace RCEdit.Core
{
    public delegate void LayerEventHandler(Object sender, LayerEventArgs e);

    public class LayerEventArgs : EventArgs
    {
        public LayerEventArgs(Layer layer)
        {
            Layer = layer;
        }

        public Layer Layer { get; private set; }
    }

}
