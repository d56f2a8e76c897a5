using System.Collections.Generic;

namespace RCEdit.Core
{
    /// <summary>
    /// A kind of control on the display (Library.xml Controls/ControlTypes/ControlType) and the
    /// function types it shows.
    /// </summary>
    public class ControlType
    {
        // Code in RCEdit.Core writes ControlType.StaticText, where the name binds to this class.
        public const IconConverter.ControlType StaticText = IconConverter.ControlType.StaticText;
        public const IconConverter.ControlType DynamicText = IconConverter.ControlType.DynamicText;

        public ControlType()
        {
            AllowedFunctionTypes = new List<FunctionType>();
        }

        public string Name { get; set; }

        /// <summary>
        /// The id written to the menu structure
        /// </summary>
        public IconConverter.ControlType ID { get; set; }

        public bool SymbolRequired { get; set; }

        public bool TextRequired { get; set; }

        public ItemStyle Style { get; set; }

        /// <summary>
        /// Functions of these types are shown with this control type
        /// </summary>
        public List<FunctionType> AllowedFunctionTypes { get; private set; }
    }
}
