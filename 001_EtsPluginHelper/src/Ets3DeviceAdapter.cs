/*
 * Adapts a device in the interop model for editing. Callers collect parameter values and
 * communication object snapshots in caches, and Commit pushes them back to the device. Commit
 * clears the object map and the parameter cache, then raises BeforeCommit so handlers can fill
 * them again. It then writes the parameters that differ from their initial values, exports the
 * communication objects, optionally creates group addresses for objects left without one, and
 * finally raises AfterCommit. PluginParameter wraps one device parameter with commit and rollback,
 * and UserData exposes a per-device blob stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using EIBA.Interop.EtecDOM;
using Ets.Plugin.Helper.ETS;

using Props = Ets.Plugin.Helper.Properties.Resources;

namespace Ets.Plugin.Helper
{
	/// <summary>
	/// Holds a key and value copied from one device parameter; Rollback reloads them and Commit
	/// writes Value back.
	/// </summary>
	class PluginParameter : IDisposable
	{
		string id;
		object value;
		DeviceParameter etsDP = null;

		private PluginParameter()
		{ }

		public PluginParameter (DeviceParameter dp)
		{
			etsDP = dp;
			Rollback();
		}

		public string Key
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public object Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public void Commit()
		{
			if (etsDP != null) {
				etsDP.Value = Value;
			}
		}

		public void Rollback()
		{
			if (etsDP != null) {
				Key = etsDP._Key;
				// An invalid stored value leaves Value as it was, which right after construction
				// is null.
				if (etsDP.ValueIsValid) {
					Value = etsDP.Value;
				}
			}
		}

		public void Dispose()
		{
			// Releases the wrapped COM parameter.
			Marshal.ReleaseComObject(etsDP);
		}
	}

	public class Ets3DeviceAdapter : Interface.IModifyDevice, IDisposable
	{
		/// <summary>
		/// Identifier handed to BlobStream to select this device's user data blob.
		/// </summary>
		const string blobKey = "4A01EB74-BE38-47f3-A5F4-15EB0D796EE0";

		private Dictionary<string, CommunicationObject> mDeviceCommunicationObjects;
		private static TraceSource SplashTrace;
		private string mTitle;
		private GroupAddress mCreateGroupaddresses;
		private IDevice mEtsDevice = null;
		private BlobStream blobStream = null;
		private Dictionary<string, string> mParameterValueCache = null;
		/// <summary>
		/// Values recorded with SetInitialParameterValue; ExportParameters skips any cached value
		/// equal to its initial one, and Clear does not reset this map.
		/// </summary>
		private Dictionary<string, string> mInitialParameterValueCache = null;

		public Ets3DeviceAdapter(IDevice device)
		{
			this.mEtsDevice = device;
			this.Title = device.StdText;
			mDeviceCommunicationObjects = new Dictionary<string,CommunicationObject>();
			mParameterValueCache = new Dictionary<string,string>();
			mInitialParameterValueCache = new Dictionary<string, string>();
			CreateGroupAddresses = null;
		}

		static Ets3DeviceAdapter()
		{
			// One trace source is shared by all adapters and logs every level; it is attached to
			// the debug listener of the same name when that listener is not yet present.
			SplashTrace = new TraceSource("RCEdit.Splash", SourceLevels.All);
			if (!SplashTrace.Listeners.Contains(Debug.Listeners["RCEdit.Splash"]))
				SplashTrace.Listeners.Add(Debug.Listeners["RCEdit.Splash"]);
		}

		/// <summary>
		/// the title of the device
		/// </summary>
		public string Title
		{
			get
			{
				return mTitle;
			}
			set
			{
				mTitle = value;
			}
		}

		public void Commit()
		{
			// Clear runs first, so values set before Commit are discarded and handlers must supply
			// them in BeforeCommit; parameters are written before objects, and group addresses are
			// generated last, against the objects as exported.
			Clear();
			if (BeforeCommit != null) BeforeCommit(this, EventArgs.Empty);
			ExportParameters();
			ExportVisibleCommunicationObjects();
			GenerateGroupAddresses();
			if (AfterCommit != null) AfterCommit(this, EventArgs.Empty);
		}

		/// <summary>
		/// set a parameter value
		/// </summary>
		/// <param name="id">
		/// the parameter's id
		/// </param>
		/// <param name="value">
		/// the new value, either string or object (the value we'd like to write to the parameter)
		/// </param>
		public void SetParameterValue(string id, object value)
		{
			// Values are cached as strings, with null kept as null, and reach the device only on
			// Commit; a later call with the same id overwrites the earlier one.
			mParameterValueCache[id] = value == null ? null : value.ToString();
		}

		/// <summary>
		/// set an intial parameter value,
		/// initial values don't get commited back, but get used to detect changes
		/// in the model
		/// </summary>
		public void SetInitialParameterValue(string id, object value)
		{
			mInitialParameterValueCache[id] = value == null ? null : value.ToString();
		}

		public Stream UserData
		{
			get
			{
                // Created lazily once and then reused; every get rewinds to position 0, so all
                // callers share one stream and its position.
                if (blobStream == null)
                {
                    blobStream = new BlobStream(blobKey, mEtsDevice);
                }
                blobStream.Position = 0;
                return blobStream;
			}
		}

		/// <summary>
		/// this event gets raised before the model gets committed, so handlers can set
		/// the values to commit
		/// </summary>
		public event EventHandler BeforeCommit;

		/// <summary>
		/// this event gets raised after all comm objects and params have been exported and group addresses have been generated
		/// </summary>
		public event EventHandler AfterCommit;

		/// <summary>
		/// read the whole list of all communication objects
		/// </summary>
		public void ReadVisibleCommunicationObjects()
		{
			// Each visible object is imported as a valid snapshot and replaces any cached snapshot
			// with the same key.
			foreach (IDeviceCommunicationObject2 etsDco in mEtsDevice.VisibleDeviceCommunicationObjects as IDeviceCommunicationObjects)
			{
				CommunicationObject dco = CommunicationObject.ImportFrom(etsDco);
				SetCommunicationObject(dco);
			}
		}

		public CommunicationObject GetCommunicationObject(string key)
		{
			CommunicationObject oDeviceCommunicationObject;
			// An unknown key gets a new empty snapshot that is cached, so repeated calls return
			// the same instance; such a snapshot is not valid, so only its Name and Function are
			// exported.
			if (mDeviceCommunicationObjects.ContainsKey(key))
				oDeviceCommunicationObject = mDeviceCommunicationObjects[key];
			else {
				oDeviceCommunicationObject = new CommunicationObject(key);
				mDeviceCommunicationObjects[key] = oDeviceCommunicationObject;
			}

			return oDeviceCommunicationObject;
		}

		public void SetCommunicationObject(CommunicationObject commObj)
		{
			mDeviceCommunicationObjects[commObj.Key] = commObj;
		}

		public bool CommunicationObjectConfigurationChanged
		{
			get
			{
				// Objects without stored associations are ignored; an object whose live
				// counterpart is no longer visible counts as changed.
				foreach (CommunicationObject comObj in mDeviceCommunicationObjects.Values) {
					if (comObj.Associations.Count == 0) continue;
					IDeviceCommunicationObject2 etsDco = GetEtsDeviceCommunicationObject(comObj);
					if (etsDco == null || comObj.ConfigurationChanged(etsDco)) return true;
				}
				return false;
			}
		}

		public bool ConfigurationSaved
		{
			get
			{
				// The configuration counts as saved when the last download is later than the last
				// modification.
				return mEtsDevice.LastDownload > mEtsDevice.LastModified;
			}
		}

		public GroupAddress CreateGroupAddresses
		{
			get
			{
				return mCreateGroupaddresses;
			}
			set
			{
				mCreateGroupaddresses = value;
			}
		}

		public void Clear()
		{
			mDeviceCommunicationObjects.Clear();
			mParameterValueCache.Clear();
		}

		#region Private

		private void ImportCommunicationObject(IDeviceCommunicationObject2 etsDco)
		{
			CommunicationObject oDeviceCommunicationObject = CommunicationObject.ImportFrom(etsDco);
		}

		private void ExportVisibleCommunicationObjects()
		{
			SplashTrace.TraceEvent(TraceEventType.Start, 32, Props.TraceExportCommunicationobjects);
			foreach (CommunicationObject comObj in mDeviceCommunicationObjects.Values) {
				// Skips snapshots with nothing to write, such as untouched ones handed out by
				// GetCommunicationObject.
				if (comObj.Name == null && comObj.Function == null && !comObj.ConfigurationValid) continue;

				SplashTrace.TraceEvent(TraceEventType.Verbose, 33, "{0}", new object[] { comObj.Name });
				IDeviceCommunicationObject2 etsDco = GetEtsDeviceCommunicationObject(comObj);
				if (etsDco != null) comObj.ExportTo(etsDco);
			}
			// The map is emptied after export, so each snapshot is exported at most once per
			// Commit.
			mDeviceCommunicationObjects.Clear();
			SplashTrace.TraceEvent(TraceEventType.Stop, 32, Props.TraceExportCommunicationobjects);
		}

		private IDeviceCommunicationObject2 GetEtsDeviceCommunicationObject(CommunicationObject dco)
		{
			// Finds the visible object whose _Key equals the snapshot's Key through a query string
			// of the form $(_Key)="key"; callers treat a null result as no match.
			string searchString = "$(_Key)=\"" + dco.Key + "\"";
			return (mEtsDevice.VisibleDeviceCommunicationObjects as IDeviceCommunicationObjects)[searchString] as IDeviceCommunicationObject2;
		}

		// Call this method from eventhandler to tell ETS the current values
		// of all parameters
		private void ExportParameters()
		{
			if (mEtsDevice == null)
				return;
			SplashTrace.TraceEvent(TraceEventType.Start, 30, Props.TraceExportParameters);
			Dictionary<string, IDeviceParameter> parmDict = new Dictionary<string, IDeviceParameter>();
			DeviceParameters dps = mEtsDevice.DeviceParameters;
			// Indexes all device parameters by key once, so each cached value is looked up
			// directly.
			foreach (IDeviceParameter dp in dps as IDeviceParameters)
				parmDict.Add(dp._Key, dp);

			SplashTrace.TraceEvent(TraceEventType.Verbose, 38, "Cached {0} parameter", (dps as IDeviceParameters).Count);

			foreach (KeyValuePair<string, string> parm in mParameterValueCache) {
				// Values equal to their recorded initial value are not written.
				if ( mInitialParameterValueCache.ContainsKey(parm.Key) &&
					 mInitialParameterValueCache[parm.Key] == parm.Value ) {
					continue;
				}

				if (!parmDict.ContainsKey(parm.Key)) {
					SplashTrace.TraceEvent(TraceEventType.Warning, 39, "DeviceParameters[{0}] not in cache", parm.Key);
					continue;
				}

				IDeviceParameter dp = parmDict[parm.Key];

				// check if in ETS-Parameter object is value
				// and if the value isn't null
				if (dp != null && dp.Parameter != null) {
					if (!dp.Parameter.IsPageParameter) {
						// Text parameters get the cached string as it is, including null or empty.
						if (dp.Parameter.ParameterType.BaseType == EtecBaseType.Text) {
							dp.Value = parm.Value;
						} else {
							// For other types, an empty cached value or a current DBNull value
							// leaves the parameter untouched.
							if (!string.IsNullOrEmpty(parm.Value)) {
								if (!(dp.Value is DBNull))
								{
									decimal val = 0.0m;
									try { // for decimal is a comma a decimal character, which leads to an exception.
										Debug.Write(parm.Key);
										Debug.Write("|");
										Debug.Write(parm.Value);
										Debug.Write("|");
										Debug.WriteLine(dp.Value);
										// Parsed with the invariant culture, so "2.5" gives 2.5
										// while "2,5" throws; the value is written only if it
										// differs from the current one when both are compared as
										// decimals.
										val = decimal.Parse(parm.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
										if (Convert.ToDecimal(dp.Value) != val) {
											dp.Value = val;
										}
									}
									catch (Exception ex)
									{
										// A failure is logged and shown to the user, and the loop
										// then continues with the next parameter.
										SplashTrace.TraceEvent(TraceEventType.Error, 36, "ExportParameters failed: {0}", ex.Message);
										string s = "Failed to export parameter\r\n";
										s += "Name: " + dp.Name + "\r\n";
										s += "Key: " + dp._Key.ToString()  + "\r\n";
										s += "Old value: " + dp.Value.ToString() + "\r\n";
										s += "New value: " + parm.Value + "\r\n";
										s += "Error: " + ex.Message;
										MessageBox.Show(s, "ExportParameters()", MessageBoxButtons.OK, MessageBoxIcon.Warning);
									}
								}
							}
						}
					}
				}
			}
			// Every parameter fetched into the dictionary is released, whether or not it was
			// written.
			foreach (IDeviceParameter dp in parmDict.Values) Marshal.ReleaseComObject(dp);
			SplashTrace.TraceEvent(TraceEventType.Stop, 30, Props.TraceExportParameters);
		}

		// Create and associate group addresses for visible communication
		// objects that have no association yet.
		private void GenerateGroupAddresses()
		{
			try {
				// Nothing is generated unless CreateGroupAddresses was set; its main and middle
				// group are created in the project if missing, and its Address is the first
				// candidate.
				if (CreateGroupAddresses == null) return;
				SplashTrace.TraceEvent(TraceEventType.Start, 36, Props.TraceGenerateGroupaddresses);
				IMainGroup etsMainGroup = CreateGroupAddresses.MiddleGroup.MainGroup.ExportTo(mEtsDevice.Project);
				IMiddleGroup etsMiddleGroup = CreateGroupAddresses.MiddleGroup.ExportTo(etsMainGroup);

				// generate the group address name prefix
				string group = "";
				// Example: room "Kitchen" and description "Dimmer" give the prefix
				// "Kitchen.Dimmer."; the room or function part is cut to 16 characters, and a
				// fixed text stands in when there is no description.
				if (!string.IsNullOrEmpty(mEtsDevice.RoomName))
					group = mEtsDevice.RoomName;
				else if (!string.IsNullOrEmpty(mEtsDevice.FunctionName))
					group = mEtsDevice.FunctionName;
				int maxLength = 16;
				if (group.Length > maxLength) group = group.Remove(maxLength);
				if (group.Length > 0) group += ".";		// Gebäudebereich
				
				if (!string.IsNullOrEmpty(mEtsDevice.Description))
					group += mEtsDevice.Description;
				else
				{
					group += "cyveTia";
				}

				// The prefix before its final dot is capped at 2*16+1 = 33 characters.
				maxLength = 2 * maxLength + 1;
				if (group.Length > maxLength) group = group.Remove(maxLength);	// RaumName.Description -> max 33 Chars 
				if (group.Length > 0) group += ".";

				short adr = CreateGroupAddresses.Address;
				// Address 0/0/0 is never used; a start at 0/0/0 moves to 0/0/1.
				if (adr == 0 && CreateGroupAddresses.MiddleGroup.Address == 0 && CreateGroupAddresses.MiddleGroup.MainGroup.Address == 0)
					adr++;

				Dictionary<short, IDeviceCommunicationObject2> dicCommObjs = new Dictionary<short, IDeviceCommunicationObject2>();
				// Keyed by object number; when objects share a number, only the last one is kept.
				foreach (IDeviceCommunicationObject2 etsDco in mEtsDevice.VisibleDeviceCommunicationObjects as IDeviceCommunicationObjects)
					dicCommObjs[etsDco.CommunicationObjectNumber] = etsDco;

				// Objects are handled by ascending number from 0 to 255, so lower numbers get
				// lower addresses; objects that already have an association are skipped.
				for (short i = 0; i < 256; i++) {
					if (!dicCommObjs.ContainsKey(i)) continue;
					IDeviceCommunicationObject2 etsDco = dicCommObjs[i];

					if ((etsDco.Associations as IAssociations).Count > 0) continue;

					// find unused group address
					while (true) {
						// Addresses already in use in the middle group are stepped over; passing
						// GroupAddress.MAX_ADDRESS throws, the catch below shows the error as a
						// message, and associations created before that point remain.
						if (adr > GroupAddress.MAX_ADDRESS) throw new Exception(Props.Error_MaximumGroupAddressValueExceeded);
						IGroupAddress etsGroupAddress = (etsMiddleGroup.GroupAddresses as IGroupAddresses)[string.Format("$(Address)={0}", adr)];
						if (etsGroupAddress == null) {
							// add group address
							string name = group + etsDco.Name;
							// The name is the prefix plus the object name, cut to
							// GroupAddress.MAX_NAME_LENGTH.
							if (name.Length > GroupAddress.MAX_NAME_LENGTH) name = name.Remove(GroupAddress.MAX_NAME_LENGTH);
							etsGroupAddress = (etsMiddleGroup.GroupAddresses as IGroupAddresses).Add(adr, name);

							// create association
							(etsDco.Associations as IAssociations).Add(etsGroupAddress);
							// The next object's search starts after the address just used.
							adr++;

							break;
						}
						adr++;
					}
				}
			} catch (Exception ex) {
				MessageBox.Show(Props.Error_GroupAddressCreationFailure + "\r\n\r\n" + ex.Message
					, mEtsDevice.StdText, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			SplashTrace.TraceEvent(TraceEventType.Stop, 36, Props.TraceGenerateGroupaddresses);
		}
		#endregion

		public void Dispose()
		{
			// The initial value cache is not cleared here; the blob stream is closed only if it
			// was ever opened.
			mParameterValueCache.Clear();
			mDeviceCommunicationObjects.Clear();

			if (blobStream != null)
			{
				blobStream.Close();
			}
		}
	}
}
