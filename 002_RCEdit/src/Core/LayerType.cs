namespace RCEdit.Core
{
	/// <summary>
    /// Describes the role of the controls in the layer hierarchy in SKIN
	/// </summary>
    public enum LayerType
    {
		/// <summary>
		/// Layer is on top of a background layer
		/// </summary>
		TopLayer,
		
		/// <summary>
		/// Layer is no top layer
		/// </summary>
		OtherLayer,
		
		/// <summary>
		/// Layer is hidden
		/// </summary>
		HiddenLayer,
		
		/// <summary>
		/// Layer has a dependency
		/// </summary>
		WithDependency,
    }
}
