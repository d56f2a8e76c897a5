using System.Collections.Generic;

namespace RCEdit.Core
{
    /// <summary>
    /// A menu entry of the library (Library.xml ControlLayers/ControlLayer) that opens hidden layers
    /// built from its templates when it is dropped on a layer item (see ControlLayerHandler).
    /// </summary>
    public class ControlLayer
    {
        public ControlLayer()
        {
            Templates = new Dictionary<string, Dependency>();
        }

        public string Key { get; set; }

        /// <summary>
        /// Display name; {0} is replaced by the channel name
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Dynamic layers are built again from the project data before each output
        /// </summary>
        public bool Dynamic { get; set; }

        /// <summary>
        /// Skin path of the symbol; the skin attaches Symbol from it
        /// </summary>
        public string SymbolFileName { get; set; }

        public Symbol Symbol { get; set; }

        public Function Function { get; set; }

        /// <summary>
        /// When the layer is offered; null if always
        /// </summary>
        public Dependency Dependency { get; set; }

        /// <summary>
        /// Template keys of the layers to build, each with the condition under which it is used
        /// (null: always)
        /// </summary>
        public Dictionary<string, Dependency> Templates { get; private set; }

        public bool IsDependency()
        {
            return null != Dependency;
        }

        /// <summary>
        /// The templates whose condition the channel fulfils, in library order.
        /// </summary>
        public Dictionary<string, Dependency> GetUsedTemplates(Channel channel)
        {
            Dictionary<string, Dependency> usedTemplates = new Dictionary<string, Dependency>();
            foreach (KeyValuePair<string, Dependency> template in Templates)
            {
                if (null == template.Value || IsFulfilled(template.Value, channel))
                {
                    usedTemplates.Add(template.Key, template.Value);
                }
            }
            return usedTemplates;
        }

        /// <summary>
        /// "ETSParameter" compares the channel's device parameter ParameterKey with Value. Other
        /// types are not fulfilled.
        /// </summary>
        private static bool IsFulfilled(Dependency dependency, Channel channel)
        {
            if (null == channel)
            {
                return false;
            }
            switch (dependency.Type)
            {
                case "ETSParameter":
                    return null != dependency.Value && dependency.Value.Equals(channel.GetDevParameterValue(dependency.ParameterKey));
                default:
                    return false;
            }
        }
    }
}
