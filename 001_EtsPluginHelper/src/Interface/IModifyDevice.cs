namespace Ets.Plugin.Helper.Interface
{
	using System.IO;

	using Ets.Plugin.Helper.ETS;


	/// <summary>
	/// An interface for modifying ETS Devices
	/// </summary>
	public interface IModifyDevice
	{
		/// <summary>
		/// Reads the visible communication objects.
		/// </summary>
		void ReadVisibleCommunicationObjects();
		/// <summary>
		/// Gets the communication object.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		CommunicationObject GetCommunicationObject(string key);
		/// <summary>
		/// Sets the communication object.
		/// </summary>
		/// <param name="commObj">The comm obj.</param>
		void SetCommunicationObject(CommunicationObject commObj);
		/// <summary>
		/// Gets a value indicating whether [communication object configuration changed].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [communication object configuration changed]; otherwise, <c>false</c>.
		/// </value>
		bool CommunicationObjectConfigurationChanged { get; }
		/// <summary>
		/// Gets a value indicating whether this <see cref="IModifyDevice"/> is saved.
		/// </summary>
		/// <value><c>true</c> if saved; otherwise, <c>false</c>.</value>
		bool ConfigurationSaved { get; }
		/// <summary>
		/// Gets or sets the group address used when group addresses are
		/// reused/created for non-basic ComObjects.
		/// </summary>
		/// <value>The group address.</value>
		GroupAddress CreateGroupAddresses { get; set; }
		/// <summary>
		/// Clears this instance.
		/// </summary>
		void Clear();
		/// <summary>
		/// Used to set the values of parameters. This is the preferred method for inter-parameter-references
		/// as it ensures, that the parameters are correctly modified in order.
		/// DISCLAIMER: parameters are identified by the ID attribute. If several parameters in different modules
		/// have the same ID, one of them is returned, but it is undefined which one.
		/// </summary>
		/// <param name="id">the ID attribute of the desired parameter</param>
		/// <param name="value">the value to set</param>
		void SetParameterValue(string id, object value);
		/// <summary>
		/// Used to set the initial values of (mostly hidden) parameters.
		/// parameters are identified by the ID attribute. If several parameters in different modules
		/// have the same ID, one of them is returned, but it is undefined which one.
		/// </summary>
		/// <param name="id">the ID attribute of the desired parameter</param>
		/// <param name="value">the value to set</param>
		void SetInitialParameterValue(string id, object value);
		/// <summary>
		/// Gets the user data.
		/// </summary>
		/// <value>The user data.</value>
		Stream UserData { get; }

		/// <summary>
		/// Raised before the device configuration is committed.
		/// </summary>
		event System.EventHandler BeforeCommit;
		/// <summary>
		/// Raised once the configuration has been committed.
		/// </summary>
		event System.EventHandler AfterCommit;
	}
}
