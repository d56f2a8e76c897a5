/*
 * Holds one link from a communication object to a group address, together with its Send flag. It
 * copies such a link out of the EtecDOM interop model into plain serializable objects. ImportFrom
 * rebuilds the three-level chain of main group, middle group and group address from the interop
 * parents. ToString renders that chain as a slash-separated path.
 */
using System;

using EIBA.Interop.EtecDOM;

namespace Ets.Plugin.Helper.ETS
{
	[SerializableAttribute]
	class Association : Descriptor
	{
		private bool send;
		private GroupAddress groupAddress;

		public Association() { }

		public Association(GroupAddress groupAddress)
		{
			this.GroupAddress = groupAddress;
		}

		public bool Send
		{
			get
			{
				return send;
			}
			set
			{
				send = value;
			}
		}
		public GroupAddress GroupAddress
		{
			get
			{
				return groupAddress;
			}
			set
			{
				groupAddress = value;
			}
		}

		public override string ToString()
		{
			// Walks up the chain, so GroupAddress, its MiddleGroup and that MainGroup must all be
			// set; addresses 1, 2 and 3 give "1/2/3".
			return GroupAddress.MiddleGroup.MainGroup.Address.ToString() + "/" +
				GroupAddress.MiddleGroup.Address.ToString() + "/" +
				GroupAddress.Address.ToString();
		}

		internal static Association ImportFrom(IAssociation etsAsso)
		{
			// Each call builds a new MainGroup and MiddleGroup, so separately imported
			// associations never share parent instances even when their addresses match.
			IGroupAddress etsGroupAdress = etsAsso.GroupAddress;
			IMainGroup etsMainGroup = etsGroupAdress.Parent2;
			IMiddleGroup etsMiddleGroup = etsGroupAdress.Parent;
			MainGroup mainGroup = new MainGroup(etsMainGroup.Name, etsMainGroup.Description, (short)etsMainGroup.Address);
			MiddleGroup middleGroup = new MiddleGroup(etsMiddleGroup.Name, etsMiddleGroup.Description, mainGroup, (short)etsMiddleGroup.Address);
			GroupAddress groupAddress = new GroupAddress(etsGroupAdress.Name, etsGroupAdress.Description, middleGroup, (short)etsGroupAdress.Address);

			return new Association(groupAddress)
				{ Send = etsAsso.Send };
		}
	}
}
