/*
 * Describes a middle group, the second level of a three-level group address under a MainGroup, and
 * finds or creates its counterpart in the interop model. ExportTo looks the group up by address
 * under the given main group. It adds the group with this name and description only when no group
 * with that address exists.
 */
using System;

using EIBA.Interop.EtecDOM;

namespace Ets.Plugin.Helper.ETS
{
	[SerializableAttribute]
	public class MiddleGroup : Descriptor
	{
		public const short MIN_ADDRESS = 0;
		/// <summary>
		/// Bounds for Address; the constructor and setter store any value without checking them.
		/// </summary>
		public const short MAX_ADDRESS = 7;

		private MainGroup mainGroup;
		private short address;

		public MiddleGroup()
		{
		}

		public MiddleGroup(string name, string description, MainGroup mainGroup, short address)
		{
			this.Name = name;
			this.Description = description;
			this.MainGroup = mainGroup;
			this.Address = address;
		}

		public MainGroup MainGroup
		{
			get
			{
				return mainGroup;
			}
			set
			{
				mainGroup = value;
			}
		}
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

		public override string ToString()
		{
			// Gives for example "1/4 Lights" for main group 1, address 4 and name Lights;
			// MainGroup must be set.
			return MainGroup.Address.ToString() + "/" + Address.ToString() + " " + Name;
		}

		internal IMiddleGroup ExportTo(IMainGroup etsMainGroup)
		{
			try {
				IMiddleGroup etsMiddleGroup = GetFrom(etsMainGroup);
				if (etsMiddleGroup == null) {
					// Description is set only on a newly added group; an existing group keeps its
					// own name and description.
					etsMiddleGroup = (etsMainGroup.MiddleGroups as IMiddleGroups).Add(Address, Name);
					etsMiddleGroup.Description = Description;
				}
				return etsMiddleGroup;
			} catch (Exception ex) {
				throw new Exception("Failed to export MiddleGroup", ex);
			}
		}

		internal IMiddleGroup GetFrom(IMainGroup etsMainGroup)
		{
			// Builds a query such as $(Address)="4" and indexes the collection with it; ExportTo
			// treats a null result as "not present".
			string searchString = "$(Address)=\"" + Address + "\"";
			return (etsMainGroup.MiddleGroups as IMiddleGroups)[searchString] as IMiddleGroup;
		}
	}
}
