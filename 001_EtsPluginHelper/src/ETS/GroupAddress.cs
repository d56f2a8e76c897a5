namespace Ets.Plugin.Helper.ETS
{
	using EIBA.Interop.EtecDOM;


	/// <summary>
	/// Represents a GroupAddress.
	/// </summary>
	[System.Serializable]
	public class GroupAddress : Descriptor
	{
		/// <summary>
		/// Valid sub-group range is 0 to 255; the setter does not enforce it.
		/// </summary>
		public const short MIN_ADDRESS = 0;
		public const short MAX_ADDRESS = 255;

		/// <summary>
		/// Limit on name length; nothing in this class checks it.
		/// </summary>
		public const ushort MAX_NAME_LENGTH = 50;
		private MiddleGroup middleGroup;
		private short address;

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupAddress"/> class.
		/// </summary>
		public GroupAddress()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="GroupAddress"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="description">The description.</param>
		/// <param name="middleGroup">The middle group.</param>
		/// <param name="address">The address.</param>
		public GroupAddress(string name, string description, MiddleGroup middleGroup, short address)
		{
			this.Name = name;
			this.Description = description;
			this.MiddleGroup = middleGroup;
			this.Address = address;
		}
		/// <summary>
		/// Gets or sets the middle group.
		/// </summary>
		/// <value>The middle group.</value>
		public MiddleGroup MiddleGroup
		{
			get
			{
				return middleGroup;
			}
			set
			{
				middleGroup = value;
			}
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
			// Formats as main/middle/sub followed by the name, e.g. 3/1/20 Kitchen. Throws
			// NullReferenceException if MiddleGroup or its MainGroup is unset.
			return this.MiddleGroup.MainGroup.Address.ToString() + "/" + this.MiddleGroup.Address.ToString() + "/" + this.Address.ToString() + " " + this.Name;
		}
		/// <summary>
		/// Exports to.
		/// </summary>
		/// <param name="etsMiddleGroup">The etsMiddleGroup.</param>
		/// <returns></returns>
		internal IGroupAddress ExportTo(IMiddleGroup etsMiddleGroup)
		{
			try
			{
				// Looks up an existing address first so that exporting twice reuses the entry
				// instead of adding a duplicate with the same number.
				IGroupAddress etsGroupAddress = this.GetFrom(etsMiddleGroup);
				if (etsGroupAddress == null)
				{
					etsGroupAddress = etsMiddleGroup.GroupAddresses.Add(this.Address, this.Name);
					// The description is only written on creation; an existing entry keeps its own
					// name and description.
					etsGroupAddress.Description = this.Description;
				}
				return etsGroupAddress;
			}
			catch (System.Exception ex)
			{
				// Any failure, including a null etsMiddleGroup, is wrapped so callers see which
				// export step failed.
				throw new System.Exception("Failed to export GroupAddress", ex);
			}
		}
		/// <summary>
		/// Gets from.
		/// </summary>
		/// <param name="etsMiddleGroup">The etsMiddleGroup.</param>
		/// <returns></returns>
		internal IGroupAddress GetFrom(IMiddleGroup etsMiddleGroup)
		{
			// The query matches on address only, so an entry with a different name but the same
			// number counts as found.
			string queryString = "$(Address)=\"" + this.Address + "\"";
			return etsMiddleGroup.GroupAddresses[queryString] as IGroupAddress;
		}
	}
}
