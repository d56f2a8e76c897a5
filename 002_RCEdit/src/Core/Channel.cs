using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.ComponentModel;

using Butler.Project.eib;

namespace RCEdit.Core
{
    /// <summary>
    /// Instances of this class represent entries of a room controller
    /// </summary>
    [Serializable]
    public class Channel : GenericElement
    {
        /// <summary>
        /// The value of an alarm channel.
        /// </summary>
        [NonSerialized]
        public const string ALARM_CHANNEL_VALUE = "7";

        private String _Value;
        private bool? _IsActive = false;
        [NonSerialized]
        private ChannelDefinition _Definition;

        /// <summary>
        /// Value of the parameter "Channel x type"
        /// </summary>
        public String Value {
            get
            {
                if (string.IsNullOrEmpty(_Value))
                {
                    // An empty or null stored type is normalized to "0" on first read, so Value
                    // never returns null or empty and callers such as IsChannelDependencyMatch can
                    // call Equals on it directly.
                    _Value = "0";
                }
                return _Value;
            }

            set
            {
                // Only a real change raises PropertyChanged, so assigning the same type value
                // again does not trigger bound views.
                if (_Value != value)
                {
                    _Value = value;
                    OnPropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        /// <summary>
        ///  Indicates whether this channel is active.
        /// </summary>
        public bool? IsActive
        {
            get
            {
                return this._IsActive;
            }
            set
            {
                this._IsActive = value;
                OnPropertyChanged(this, new PropertyChangedEventArgs("IsActive"));
            }
        }

        /// <summary>
        /// Indicates whether this channel is an alarm channel.
        /// </summary>
        public bool IsAlarmChannel
        {
            get
            {
                return ALARM_CHANNEL_VALUE.Equals(Value);
            }
        }

        #region ALARM CHANNEL CHECKS
        /// <summary>
        /// Collects one error per active language and per pointer parameter of an active alarm
        /// channel whose text is empty in that language.
        /// </summary>
        internal GenerationErrorHandler GetAlarmChannelErrors() {
            GenerationErrorHandler handler = new GenerationErrorHandler();

            // Only channels that are in use and explicitly active (IsActive is true, not null or
            // false) are checked for missing alarm texts.
            if (!this.IsUnused && true == this.IsActive)
            {
                if (this.IsAlarmChannel)
                {
                    if (null != this.ETSTopParameter)
                    {
                        foreach (DeviceParameter dp in this.ETSTopParameter.ValueParameters)
                        {
                            // Check for text parameters
                            if (ParameterBaseType.POINTER == dp.Parameter.ParamType.BaseType)
                            {
                                ETSParameter dependedParameter = Project.ActiveProject.GetEtsParameter(dp);
                                foreach (Butler.Library.CustomLocalization.Language lang in Project.ActiveProject.Languages)
                                {
                                    if (lang.IsActive)
                                    {
                                        if (string.IsNullOrEmpty(dependedParameter.GetValue(lang.Id)))
                                        {
                                            // The resource text is formatted with an empty
                                            // argument and prefixed by the language name, giving
                                            // one message per language with a missing text.
                                            string desc = lang.DisplayName + string.Format(Properties.Resources.ResourceManager.GetString("Channels_NoAlarmParamText"), "");
                                            // Substring(8) assumes Key has at least eight leading
                                            // characters before the channel number; a shorter key
                                            // would throw ArgumentOutOfRangeException.
                                            handler.Add(new GenerationError(Properties.Resources.Channel + " " + this.Key.Substring(8), dp.Description, true, desc));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // An empty handler means no errors were found, including for unused, inactive or
            // non-alarm channels.
            return handler;
        }
        #endregion

        /// <summary>
        /// Checks whether this channel type is "unused" ("0").
        /// </summary>
        public bool IsUnused {
            get {
                if (string.IsNullOrEmpty(this.Value))
                {
                    return true;
                }
                return "0".Equals(this.Value);
            } 
        }

        /// <summary>
        /// Display text for the channel type taken from the ETS enum; falls back to the stored
        /// value when no matching enum entry exists.
        /// </summary>
        public String ValueDisplay
        {
            get
            {
                TopParameter etsParameter = this.ETSTopParameter;
                if (null != etsParameter)
                {
                    DeviceParameter etsDevParameter = GetETSParameterForChannelType(etsParameter.ValueParameters);
                    if (null != Value)
                    {
                        try
                        {
                            // Value is used as a zero-based index into the enum values of the
                            // first ETS value parameter; a non-numeric or out-of-range value falls
                            // through to returning the raw Value.
                            int index = Convert.ToInt32(Value);
                            return etsDevParameter.Parameter.ParamType.EnumValues[index].DisplayedValue;
                        }
                        catch (Exception) { } // if something went wrong, we can simply return the value stored in the channel
                    }
                }
                return Value;
            }
        }

        /// <summary>
        /// The definition this "channel" is based upon.
        /// </summary>
        public ChannelDefinition Definition
        {
            get { return _Definition; }
            set
            {
                _Definition = value;
            }
        }

        /// <summary>
        /// The ETS parameter of this channel
        /// </summary>
        public TopParameter ETSTopParameter
        {
            get
            {
                return Persistence.Library.Instance.ETSDevice.GetParameter(Key);
            }
        }

        /// <summary>
        /// Gets the right depending ETS devive parameter depending on the type of the "channel".
        /// </summary>
        /// <returns></returns>
        public DeviceParameter GetETSParameterForChannelType(ObservableCollection<DeviceParameter> valueParameters)
        {
            // The channel type parameter is taken to be the first value parameter of the channel's
            // ETS top parameter.
            if (null == valueParameters || valueParameters.Count == 0) return null;
            else return valueParameters[0];
            
        }

        /// <summary>
        /// To be able to check if the ETS dependency parameters did change, this method should be called when the channel is added / put active.
        /// </summary>
        public void PreserveETSDependencyParameters()
        {
            TopParameter etsParameter = this.ETSTopParameter;
            if (null != etsParameter)
            {
                this.PreserveETSDependencyParameters(etsParameter.ValueParameters);
            }
        }

        /// <summary>
        /// To be able to check if the ETS dependency parameters did change, this method should be called when the channel is added / put active.
        /// </summary>
        public void PreserveETSDependencyParameters(ObservableCollection<DeviceParameter> valueParameters)
        {
            if(null == this._ETSDependencyParams)
            {
                this._ETSDependencyParams = new Dictionary<string,string>();
            }

            // The snapshot is rebuilt from scratch each time, so parameters no longer present do
            // not linger.
            this._ETSDependencyParams.Clear();
            // This method is may called by constructing an anonymous instance to compare the parameters.
            if(null != valueParameters) {
                foreach (DeviceParameter dp in valueParameters)
                {
                    // Dictionary.Add throws ArgumentException if two value parameters share the
                    // same key.
                    this._ETSDependencyParams.Add(dp.Key, dp.Value);
                }
            }
        }

        /// <summary>
        /// The snapshot is not serialized, so after deserialization it is null until
        /// PreserveETSDependencyParameters is called again; IsParameterDependencyMatch then reports
        /// no match for functions with a parameter dependency.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, string> _ETSDependencyParams = new Dictionary<string,string>();

        /// <summary>
        /// Gets the values of one specific parameter value of the current channel based on its ETS device parameter object.
        /// </summary>
        /// <param name="name">The Name of the parameter.</param>
        /// <returns>The ETS device parameter object values. <code>null</code> on failure.</returns>
        public string GetDevParameterValue(string name)
        {
            if (string.IsNullOrEmpty(name) || null == ETSTopParameter || null == ETSTopParameter.ValueParameters) { return null; }
            else
            {
                // The trailing underscore keeps a name like "Mode" from matching "ModeExtra"; only
                // "Mode_..." parameters match.
                string nameStartWith = name + "_";
                ParameterBaseType pbt;
                return GetDevParameterValue(nameStartWith, null, false, out pbt);
            }
        }
        /// <summary>
        /// Gets the ETS device parameter of the current channel based on the ETS device parameter name.
        /// </summary>
        /// <param name="nameStartWith">Only parameters whose start equals the given string.</param>
        /// <returns>The ETS device parameter. <code>null</code> on failure.</returns>
        public DeviceParameter GetDevParameter(string nameStartWith)
        {
            if (string.IsNullOrEmpty(nameStartWith) || null == ETSTopParameter || null == ETSTopParameter.ValueParameters) { return null; }
            else
            {
                IEnumerable<DeviceParameter> query = from dp in ETSTopParameter.ValueParameters
                                                     where dp.Name.StartsWith(nameStartWith)
                                                     select dp;
                // When several parameters match the prefix, the first one in collection order
                // wins.
                if (query.Count() > 0)
                {
                    return query.First();
                }
                return null;
            }
        }
        /// <summary>
        /// Gets the values of one specific parameter value of the current channel based on its ETS device parameter object.
        /// </summary>
        /// <param name="nameStartWith">Only parameters whose start equals the given string.</param>
        /// <param name="type">Output parameter setting the type of parameter. <code>ParameterBaseType.UNKNOWN</code>, if the parameter has not been found.</param>
        /// <returns>The ETS device parameter object values. <code>null</code> on failure.</returns>
        public string GetDevParameterValue(string nameStartWith, string defaultValue, bool convertParam, out ParameterBaseType type)
        {
            type = ParameterBaseType.UNKNOWN;
            DeviceParameter dp = GetDevParameter(nameStartWith);
            if (null != dp)
            {
                type = dp.Parameter.ParamType.BaseType;
                // check if it a translateable parameter
                if (ParameterBaseType.UNKNOWN.Equals(dp.Parameter.ParamType.BaseType) || ParameterBaseType.POINTER.Equals(dp.Parameter.ParamType.BaseType))
                {
                    ETSParameter ets_Dependant_Param = Project.ActiveProject.GetEtsParameter(dp);
                    return ets_Dependant_Param.Value;
                }
                else
                {
                    if (convertParam)
                    {
                        // Conversion is applied only to signed and unsigned numbers when
                        // requested; other types return the raw device value.
                        if (ParameterBaseType.NUMBER_SIGNED.Equals(dp.Parameter.ParamType.BaseType) || ParameterBaseType.NUMBER_UNSIGNED.Equals(dp.Parameter.ParamType.BaseType))
                        {
                            return Utils.ConvertNumberValue(dp.Value);
                        }
                    }
                    return dp.Value;
                }
            }
            // The caller's default is returned only when no parameter matches; a found parameter
            // with an empty value returns that empty value.
            return defaultValue;
        }

        /// <summary>
        /// Gets the values of one specific parameter value of the current channel based on its ETS device parameter object.
        /// </summary>
        /// <param name="name">The Name of the parameter.</param>
        /// <returns>The ETS device parameter object values. <code>null</code> on failure.</returns>
        public Butler.Library.CustomLocalization.LocalizedResource GetDevParameterLocalizedValue(string name)
        {
            if (string.IsNullOrEmpty(name) || null == ETSTopParameter || null == ETSTopParameter.ValueParameters) { return null; }
            else
            {
                IEnumerable<DeviceParameter> query = from dp in ETSTopParameter.ValueParameters
                                                     where dp.Name.StartsWith(name)
                                                     select dp;
                if (query.Count() > 0)
                {
                    DeviceParameter dp = query.First();
                    // check if it a translateable parameter
                    if (ParameterBaseType.UNKNOWN.Equals(dp.Parameter.ParamType.BaseType) || ParameterBaseType.POINTER.Equals(dp.Parameter.ParamType.BaseType))
                    {
                        ETSParameter ets_Dependant_Param = Project.ActiveProject.GetEtsParameter(dp);
                        return ets_Dependant_Param.LocalizedValue;
                    }
                }
                // Null is returned both when no parameter matches and when the match is not a
                // translatable type.
                return null;
            }
        }

        /// <summary>
        /// Gets the funktions of the current channel based on its definition.
        /// </summary>
        /// <returns>All possible functions for the current channel with the given ETS device parameter values. <code>null</code> on failure.</returns>
        public ObservableCollection<Function> GetFunctions()
        {
            ChannelDefinition definition = this.Definition;
            // Null, rather than an empty collection, signals a missing or incomplete definition;
            // callers must check for it.
            if (definition == null || string.IsNullOrEmpty(definition.ParameterType) || null == definition.Functions) { return null; }
            else
            {
                ObservableCollection<Function> channelFunctions = new ObservableCollection<Function>();

                foreach (Function func in definition.Functions)
                {
                    bool dependentChannelFunc = this.IsChannelDependencyMatch(func);
                    bool dependentETSParam = this.IsParameterDependencyMatch(func);
                    // A function is offered only when both its channel-type dependency and its ETS
                    // parameter dependency hold.
                    if (dependentChannelFunc && dependentETSParam)
                    {
                        channelFunctions.Add(func);
                    }
                }
                return channelFunctions;
            }
        }

        /// <summary>
        /// Determines whether a function of this channel has a dependency and the dependency is fullfilled.
        /// </summary>
        /// <param name="f">The function to check for a valid dependency.</param>
        /// <returns>True if the functions parameter is valid for this channel and dependency is fullfilled, false otherwise.</returns>
        private bool IsChannelDependencyMatch(Function f)
        {
            if (f == null) return false;

            bool isMatch = true;
            bool hasDependency = f.ChannelDependency != null && string.IsNullOrEmpty(f.ChannelDependency.Value) == false;
            if (hasDependency)
            {
                // Compares against the normalized Value, so an unset channel matches a dependency
                // value of "0".
                isMatch = this.Value.Equals(f.ChannelDependency.Value); // the dependency is ok if the channel values match.
            }
            else
            {
                isMatch = true; // no dependency exists -> match
            }
            return isMatch;
        }

        /// <summary>
        /// Determines whether a function of this channel has a ETS parameter dependency and the dependency is fullfilled.
        /// </summary>
        /// <param name="f">The function to check for a valid ETS parameter dependency.</param>
        /// <returns>True if the functions parameter is valid for this channel's ETS settings and dependency is fullfilled, false otherwise.</returns>
        private bool IsParameterDependencyMatch(Function f)
        {
            if (f == null) return false;

            if (null != f.ParameterDependency)
            {
                if (null != this._ETSDependencyParams)
                {
                    foreach (KeyValuePair<string, string> nameValue in this._ETSDependencyParams)
                    {
                        // A single matching key/value pair in the preserved snapshot is enough;
                        // the comparison is case-sensitive and exact.
                        if (f.ParameterDependency.ParameterKey.Equals(nameValue.Key) && f.ParameterDependency.Value.Equals(nameValue.Value))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the given function based on the given subtype ID.
        /// </summary>
        /// <param name="subFunctionType">The ID of the subfunction. If it starts with a '*', this means that only the function type should be checked, but not the specific function. 
        /// For example: "*KO-TYPE_03" returns the corresponding function with communication object of type 3.</param>
        /// <returns>The function corresponding to the given function type. <code>null</code> if such a function can not be found.</returns>
        public Function GetFunctionBySubtype(string subFunctionType)
        {
            if (!string.IsNullOrEmpty(subFunctionType))
            {
                ObservableCollection<Function> channelFunctions = this.GetFunctions();
                if (null != channelFunctions)
                {
                    string type = "";
                    // A leading '*' switches from matching the exact SubFunction to matching only
                    // the function's TypeKey.
                    if (subFunctionType.StartsWith("*"))
                    {
                        type = subFunctionType.Substring(1);
                    }

                    // The first function in GetFunctions order that matches is returned.
                    foreach (Function f in channelFunctions)
                    {
                        // If we only want to check whether there is a function with that type, check it
                        if (subFunctionType.StartsWith("*"))
                        {
                            if (type.Equals(f.TypeKey))
                            {
                                return f;
                            }
                        }
                        else if (subFunctionType.Equals(f.SubFunction))
                        {
                            return f;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks whether the channel's must be regarded in scene calculation.
        /// </summary>
        /// <returns>True if the function's value shuolod be regarded in scene calculation, false otherwise.</returns>
        public Boolean CanBeUsedInScene()
        {
            if(null != Definition) {
                // Whether a channel takes part in scenes is decided by the library entry for its
                // parameter type and current type value; no entry means false.
                ParameterValue pv = Persistence.Library.Instance.GetParameterValue(Definition.ParameterType, Value);
                if (null != pv)
                {
                    return pv.UsedInScene;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets all functions with used in scene checkbox set.
        /// </summary>
        /// <returns>List of functions whose used in scene checkbox is set.</returns>
        public ObservableCollection<Function> GetFunctionsUsedInScene()
        {
            ObservableCollection<Function> functions = GetFunctions();
            if (null != functions)
            {
                ObservableCollection<Function> usedInSceneFunctions = new ObservableCollection<Function>();
                foreach (Function f in functions)
                {
                    if (f.CanBeUsedInScene())
                    {
                        usedInSceneFunctions.Add(f);
                    }
                }
                return usedInSceneFunctions;
            }
            return null;
        }

        /// <summary>
        /// Gets all functions with used in menu checkbox set.
        /// </summary>
        /// <returns>List of functions whose used in menu checkbox is set.</returns>
        public IEnumerable<Function> GetFunctionsUsedInMenu()
        {
            ObservableCollection<Function> functions = GetFunctions();
            if (null != functions)
            {
                IEnumerable<Function> function = from fct in functions
                                                 where fct.UsedInMenu
                                                 select fct;
                // The query is deferred, so it reflects the function list as it was fetched here,
                // evaluated only when enumerated.
                return function;
            }
            return null;
        }

        /// <summary>
        /// Check if there's a function of this channel with that key.
        /// </summary>
        /// <param name="key">thekey of the function that should be searched for.</param>
        /// <returns>True if the functions parameter is valid for this channel and dependency is fullfilled, false otherwise.</returns>
        public bool IsFunctionForThisChannel(string key)
        {
            if (null != Definition && null != Definition.Functions)
            {
                // Searches all functions of the definition, ignoring channel and parameter
                // dependencies, so a key can match a function GetFunctions would not return.
                IEnumerable<Function> query = from fct in Definition.Functions
                                              where fct.Key.Equals(key)
                                              select fct;
                if (query.Count() > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles synchronization of ETS device parameters and communication objects
        /// </summary>
        public void SynchronizeETSParameters()
        {
            ChannelDefinition definition = this.Definition;
            if (definition == null || string.IsNullOrEmpty(definition.ParameterType) || null == definition.Functions) { return; }
            else
            {
                // 1st: Channel general settings
                string channelValueForETS = null;
                // IsActive is a nullable bool and .Value throws InvalidOperationException when it
                // is null; callers must make sure the flag is set before synchronizing.
                if (IsActive.Value)
                {
                    // An inactive channel is written to the device as "0" (unused), whatever type
                    // value it holds in the editor.
                    channelValueForETS = Value;
                }

                // Possible default value. Normally, everything is prepared at the model's storage level
                if (string.IsNullOrEmpty(channelValueForETS))
                {
                    channelValueForETS = "0";
                }

                // The channel type is always written, even for inactive channels, so deactivating
                // a channel resets its device parameter to "0".
                RoomControllerEditor.ModifyDevice.SetParameterValue(definition.ParameterKey.ToString(), channelValueForETS);
                // 2nd: Channel function specific settings
                if (IsActive.Value)
                {
                    ObservableCollection<Function> channelFunctions = GetFunctions();
                    if (null != channelFunctions)
                    {
                        foreach (Function fct in channelFunctions)
                        {
                            // 2.3rd: Adapt name of communication objects
                            // Iterate over all communication objects and adapt the names of the function's ones
                            foreach (DevCommunicationObject devDco in fct.DeviceComObjects)
                            {
                                Ets.Plugin.Helper.ETS.CommunicationObject comObj = RoomControllerEditor.ModifyDevice.GetCommunicationObject(devDco.ID.ToString());
                                // Header is used as a format string with the channel name as
                                // argument {0}; a header such as "{0} - Alarm" on channel
                                // "Kitchen" gives "Kitchen - Alarm".
                                comObj.Name = string.Format(devDco.Header, Name);
                            }
                        }
                    }
                }
            }
        }

    }
}
