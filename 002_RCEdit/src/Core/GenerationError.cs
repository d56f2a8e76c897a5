namespace RCEdit.Core
{
    /// <summary>
    /// Eine Fehlerzeile bei der Generierung.
    /// </summary>
    public class GenerationError
    {
		/// <summary>
        /// Gets or sets SourceName.
        /// </summary>
		public string SourceName { get; set; }

		/// <summary>
        /// Gets or sets Item.
        /// </summary>
		public string Item { get; set; }

		/// <summary>
        /// Gets or sets IsError.
        /// </summary>
		public bool IsError { get; set; }

		/// <summary>
        /// Gets or sets Message.
        /// </summary>
		public string Message { get; set; }

		/// <summary>
        /// Initializes a new instance of the GenerationError class.
        /// </summary>
		public GenerationError(string sourceName, string item, bool isError, string message)
		{
			// No argument is checked, so null or empty strings are stored as given, and every
			// property can still be changed after construction.
			SourceName = sourceName;
			Item = item;
			IsError = isError;
			Message = message;
		}
	}
}
