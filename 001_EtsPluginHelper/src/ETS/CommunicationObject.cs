/*
 * Keeps a serializable snapshot of one device communication object: its flags, priority, function
 * text and group address associations. It moves data between that snapshot and the live interop
 * object. ImportFrom fills a snapshot and marks it valid, and ConfigurationChanged re-imports the
 * live object to compare against it. ExportTo writes name and function once and, only for a valid
 * snapshot, replaces every live association with the stored ones.
 */
using System;
using System.Collections.Generic;

using EIBA.Interop.EtecDOM;

namespace Ets.Plugin.Helper.ETS
{
	[SerializableAttribute]
	public class CommunicationObject : Descriptor, IDisposable
	{
		private string function;
		private Butler.Project.eib.TransmissionPriority transmissionPriority;
		private bool writeEnabled = false;
		private bool readEnabled = false;
		private bool transmissionEnabled = false;
		private bool updateEnabled = false;
		private bool communicationEnabled = false;
		private bool readOnInitEnabled = false;
		private List<Association> associations;
		/// <summary>
		/// True only once a full configuration is known; objects built through the key constructor
		/// stay false, so ExportTo writes just their name and function.
		/// </summary>
		private bool configurationValid = false;

		public CommunicationObject(string key)
		{
			Key = key;
			Associations = new List<Association>();
		}

		public string Function
		{
			get
			{
				return function;
			}
			set
			{
				function = value;
			}
		}
		public Butler.Project.eib.TransmissionPriority TransmissionPriority
		{
			get
			{
				return transmissionPriority;
			}
			set
			{
				transmissionPriority = value;
			}
		}
		public bool WriteEnabled
		{
			get
			{
				return writeEnabled;
			}
			set
			{
				writeEnabled = value;
			}
		}
		public bool ReadEnabled
		{
			get
			{
				return readEnabled;
			}
			set
			{
				readEnabled = value;
			}
		}
		public bool TransmissionEnabled
		{
			get
			{
				return transmissionEnabled;
			}
			set
			{
				transmissionEnabled = value;
			}
		}
		public bool UpdateEnabled
		{
			get
			{
				return updateEnabled;
			}
			set
			{
				updateEnabled = value;
			}
		}
		public bool CommunicationEnabled
		{
			get
			{
				return communicationEnabled;
			}
			set
			{
				communicationEnabled = value;
			}
		}
		public bool ReadOnInitEnabled
		{
			get
			{
				return readOnInitEnabled;
			}
			set
			{
				readOnInitEnabled = value;
			}
		}
		internal List<Association> Associations
		{
			get
			{
				return associations;
			}
			private set
			{
				associations = value;
			}
		}
		public bool ConfigurationValid
		{
			get
			{
				return configurationValid;
			}
			internal set
			{
				configurationValid = value;
			}
		}

		internal static CommunicationObject ImportFrom(IDeviceCommunicationObject2 etsDco)
		{
			CommunicationObject dco = new CommunicationObject(etsDco._Key);
			dco.TransmissionPriority = etsDco.TransmissionPriority;
			dco.WriteEnabled = etsDco.WriteEnabled;
			dco.ReadEnabled = etsDco.ReadEnabled;
			dco.TransmissionEnabled = etsDco.TransmissionEnabled;
			dco.UpdateEnabled = etsDco.UpdateEnabled;
			dco.CommunicationEnabled = etsDco.CommunicationEnabled;
			dco.ReadOnInitEnabled = etsDco.ReadOnInitEnabled;
			dco.Function = etsDco.CommunicationObject.Function;

			dco.ImportAssociations(etsDco);
			dco.ConfigurationValid = true;

			return dco;
		}

		internal void ImportAssociations(IDeviceCommunicationObject2 etsDCO)
		{
			// Appends to the existing list, so calling it twice on the same snapshot duplicates
			// the entries.
			foreach (IAssociation etsAssociation in etsDCO.Associations as IAssociations) {
				Association association = Association.ImportFrom(etsAssociation);
				Associations.Add(association);
			}
		}

		// check for changes
		internal bool ConfigurationChanged(IDeviceCommunicationObject2 etsDco)
		{
			// A differing association count decides at once, without importing a fresh snapshot.
			if (Associations.Count != (etsDco.Associations as IAssociations).Count) return true;
			// Builds a fresh snapshot of the live object to compare against; Name and Function
			// take no part in the comparison.
			CommunicationObject dco = ImportFrom(etsDco);
			if (TransmissionPriority != dco.TransmissionPriority ||
				WriteEnabled != dco.WriteEnabled ||
				ReadEnabled != dco.ReadEnabled ||
				TransmissionEnabled != dco.TransmissionEnabled ||
				UpdateEnabled != dco.UpdateEnabled ||
				CommunicationEnabled != dco.CommunicationEnabled ||
				ReadOnInitEnabled != dco.ReadOnInitEnabled) {
				return true;
			}

			// check for changes in the association
			foreach (Association association in Associations) {
				bool complete = false;
				foreach (Association other in dco.Associations) {
					// Each stored association needs some live association with the same Send flag
					// and the same main, middle and group address; a stored 1/2/3 that sends,
					// against a live 1/2/3 that does not, finds no match and reports a change.
					complete = other.Send == association.Send &&
						other.GroupAddress.Address == association.GroupAddress.Address &&
						other.GroupAddress.MiddleGroup.Address == association.GroupAddress.MiddleGroup.Address &&
						other.GroupAddress.MiddleGroup.MainGroup.Address == association.GroupAddress.MiddleGroup.MainGroup.Address;
					if (complete) {
						break;
					}
				}
				if (!complete) return true;
			}

			return false;
		}

		internal void ExportTo(IDeviceCommunicationObject2 etsDco)
		{
			// Objects that are not visible are left untouched entirely.
			if (!etsDco.Visible) return;

			if (Name != null) {
				etsDco.Name = Name;
				// Clearing Name and Function after writing means a second export of this snapshot
				// leaves them alone.
				Name = null;
			}
			if (Function != null) {
				etsDco.CommunicationObject.Function = Function;
				Function = null;
			}

			// Flags and associations are written only for valid snapshots, so a key-only object
			// cannot overwrite the live configuration.
			if (ConfigurationValid) {
				etsDco.TransmissionPriority = TransmissionPriority;
				etsDco.WriteEnabled = WriteEnabled;
				etsDco.ReadEnabled = ReadEnabled;
				etsDco.TransmissionEnabled = TransmissionEnabled;
				etsDco.UpdateEnabled = UpdateEnabled;
				etsDco.CommunicationEnabled = CommunicationEnabled;
				etsDco.ReadOnInitEnabled = ReadOnInitEnabled;
				ExportAssociationsTo(etsDco);
			}
		}

		private void ExportAssociationsTo(IDeviceCommunicationObject2 etsDco)
		{
			// Removes every live association by deleting the element at index 1 until Count is
			// zero, so the stored list fully replaces it; an empty stored list leaves none.
			while ((etsDco.Associations as IAssociations).Count > 0)
				((etsDco.Associations as IAssociations)[1] as IAssociation).Delete();
			if (Associations.Count == 0) return;

			IProject etsProject = etsDco.Project;
			Dictionary<string, IAssociation> assos = new Dictionary<string, IAssociation>();
			foreach (IAssociation asso in etsDco.Associations as IAssociations) assos.Add(asso._Key, asso);

			IMainGroup etsMainGroup;
			IMiddleGroup etsMiddleGroup;
			IGroupAddress etsGroupAddress;

			foreach (Association association in Associations) {
				// Each level is exported into its parent and created in the project if missing, so
				// the group address exists before it is associated.
				etsMainGroup = association.GroupAddress.MiddleGroup.MainGroup.ExportTo(etsProject);
				etsMiddleGroup = association.GroupAddress.MiddleGroup.ExportTo(etsMainGroup);
				etsGroupAddress = association.GroupAddress.ExportTo(etsMiddleGroup);

				IAssociation etsAssociation = null;
				if (assos.ContainsKey(etsGroupAddress._Key)) etsAssociation = assos[etsGroupAddress._Key];
				else {
					// A null result or any exception from Add surfaces as one exception that wraps
					// the cause.
					try {
						etsAssociation = (etsDco.Associations as IAssociations).Add(etsGroupAddress);
						if (etsAssociation == null)
							throw new Exception("Failed to create Association: " + association.ToString());
					} catch (Exception ex) {
						throw new Exception("Failed to create Association", ex);
					}
				}
				etsAssociation.Send = association.Send;
			}
		}

		public void Dispose()
		{
		}
	}
}
