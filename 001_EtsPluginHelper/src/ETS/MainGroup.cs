namespace Ets.Plugin.Helper.ETS
{
	using EIBA.Interop.EtecDOM;


	/// <summary>
	/// Represents a main group address.
	/// </summary>
	[System.Serializable]
	public class MainGroup : Descriptor
	{
		/// <summary>
		/// Valid main group range is 0 to 15; the setter does not check it.
		/// </summary>
		public const short MIN_ADDRESS = 0;
		public const short MAX_ADDRESS = 15;
		private short address;

		/// <summary>
		/// Initializes a new instance of the <see cref="MainGroup"/> class.
		/// </summary>
		public MainGroup()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="MainGroup"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="description">The description.</param>
		/// <param name="address">The address.</param>
		public MainGroup(string name, string description, short address)
		{
			this.Name = name;
			this.Description = description;
			this.Address = address;
		}
		/// <summary>
		/// Gets or sets the address.
		/// </summary>
		/// <value>The address.</value>
		public short Address
		{
			get
			{
				return address;
			}
			set
			{
				address = value;
			}
		}
		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Formats as address then name, e.g. 2 Lighting.
			return this.Address.ToString() + " " + this.Name;
		}
		/// <summary>
		/// Exports to.
		/// </summary>
		/// <param name="etsProject">The etsProject.</param>
		/// <returns></returns>
		internal IMainGroup ExportTo(IProject etsProject)
		{
			try
			{
				// Existing main group with the same address is reused so that repeated exports do
				// not add duplicates.
				IMainGroup etsMainGroup = this.GetFrom(etsProject);
				if (etsMainGroup == null)
				{
					etsMainGroup = etsProject.MainGroups.Add(this.Address, this.Name);
					// Name and description only apply to a newly created group; an existing group
					// is returned unchanged.
					etsMainGroup.Description = this.Description;
				}
				return etsMainGroup;
			}
			catch (System.Exception ex)
			{
				// Wraps every failure, including a null project, under one message for the caller.
				throw new System.Exception("Failed to export MainGroup", ex);
			}
		}
		/// <summary>
		/// Gets the main group of the project with this instance's address.
		/// </summary>
		/// <param name="etsProject">The etsProject.</param>
		/// <returns></returns>
		internal IMainGroup GetFrom(IProject etsProject)
		{
			// Query string selecting the collection item whose Address attribute equals this
			// address, e.g. $(Address)="3".
			string queryString = "$(Address)=\"" + this.Address + "\"";
			return etsProject.MainGroups[queryString] as IMainGroup;
		}

	}
}
