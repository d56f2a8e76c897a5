using System.Collections.Generic;
using Butler.Library.CustomLocalization;

namespace RCEdit.Core
{
    /// <summary>
    /// The global alarm symbols and texts of the library (Library.xml Layout/AlarmSymbolMapping)
    /// and the picture IDs the generator assigns to the symbols.
    /// </summary>
    public class AlarmSettings
    {
        public AlarmSettings()
        {
            UndefinedMessageTexts = new Dictionary<string, string>();
            InitIDs();
        }

        /// <summary>
        /// Skin symbol path of the icon for an alarm acknowledged externally
        /// </summary>
        public string ExternalAckIconPath { get; set; }

        public int ExternalAckIconID { get; set; }

        /// <summary>
        /// Skin symbol path of the icon for a message without a defined state
        /// </summary>
        public string UndefinedMessageIconPath { get; set; }

        public int UndefinedMessageIconID { get; set; }

        /// <summary>
        /// Text for a message without a defined state, per language id
        /// </summary>
        public Dictionary<string, string> UndefinedMessageTexts { get; set; }

        /// <summary>
        /// Resets both icon IDs to "unused" before a generation assigns them again.
        /// </summary>
        public void InitIDs()
        {
            ExternalAckIconID = BinaryGenerator.UnusedUINT16;
            UndefinedMessageIconID = BinaryGenerator.UnusedUINT16;
        }

        /// <summary>
        /// The undefined message texts as localized resource for the text mapping.
        /// </summary>
        public LocalizedResource CovertUndefinedMessage()
        {
            LocalizedResource texts = new LocalizedResource();
            foreach (KeyValuePair<string, string> text in UndefinedMessageTexts)
            {
                texts.SetString(text.Key, text.Value);
            }
            return texts;
        }
    }
}
