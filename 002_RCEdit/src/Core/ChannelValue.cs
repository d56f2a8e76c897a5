/*
 * Stores a channel's function values, clones them deeply, checks them against limits read from the
 * channel's device parameters, and renders them as display text. ValidateValues and ToString both
 * find each value's FunctionValueFormat through the library, by function key and then by type key.
 * FunctionValuesInUse keeps only the values for functions that the channel reports as used in a
 * scene, and ToString formats just those. Reading limits and filtering both need ChannelKey to
 * resolve in the active project, or they throw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RCEdit.Core
{
    [Serializable]
    public class ChannelValue:ICloneable
    {
        public ChannelValue()
        {
            FunctionValues = new ObservableCollection<ChannelFunctionValue>();
        }

        public string ChannelKey { get; set; }
        public bool IsUsed { get; set; }
        public ObservableCollection<ChannelFunctionValue> FunctionValues {get;set;}

        public object Clone()
        {
            // MemberwiseClone would share the FunctionValues collection, so it is replaced by a
            // new collection of cloned entries; edits to the clone then leave this instance
            // untouched.
            ChannelValue newChannelValue = (ChannelValue)this.MemberwiseClone();
            newChannelValue.FunctionValues = new ObservableCollection<ChannelFunctionValue>();
            foreach(ChannelFunctionValue fncVal in FunctionValues)
            {
                newChannelValue.FunctionValues.Add((ChannelFunctionValue)fncVal.Clone());
            }
            return newChannelValue;
        }

        /// <summary>
        /// A value is skipped when its format names no dependency or its dependency parameters
        /// aren't on the channel; any other value is rounded, then set to min when either
        /// CompareStrings check holds.
        /// </summary>
        public void ValidateValues()
        {
            string min;
            string max;
            int decimalPlaces;

            foreach (ChannelFunctionValue cv in FunctionValues)
            {
                min = null;
                max = null;
                decimalPlaces = 0;
                FunctionValueFormat format = GetFormat(cv, out min, out max, out decimalPlaces);
                if (null != format)
                {
                    string value = cv.Val;
                    // The rounded value is written back even if the limit check below then
                    // replaces it with min.
                    value = Butler.Library.Processors.GUI.CommonControls.UsefullStringOperations.RoundToDecimalPlaces(value, decimalPlaces, true);
                    cv.Val = value;

                    if (Butler.Library.Processors.GUI.CommonControls.UsefullStringOperations.CompareStrings(value, max, decimalPlaces, true) ||
                        Butler.Library.Processors.GUI.CommonControls.UsefullStringOperations.CompareStrings(min, value, decimalPlaces, true))
                    {
                        cv.Val = min;
                    }
                }
            }
        }


        /// <summary>
        /// A null return tells ValidateValues to skip the value. If DependencyMin and DependencyMax
        /// name one parameter, the limits are that parameter type's MinimumValue and MaximumValue;
        /// otherwise they are the current values of two parameters, with decimal places taken from
        /// the min parameter only.
        /// </summary>
        private FunctionValueFormat GetFormat(ChannelFunctionValue chFncVal, out string min, out string max, out int decimalPlaces)
        {
            min = null;
            max = null;
            decimalPlaces = 0;
            FunctionValueFormat format = GetFormat(chFncVal);
            if (null != format)
            {
                if(string.IsNullOrEmpty(format.DependencyMin) &&
                    string.IsNullOrEmpty(format.DependencyMax))
                {
                    return null;
                }
                // The channel is looked up only after a format with a dependency is found, so
                // values without limits never need it.
                Channel ch = Project.ActiveProject.GetChannel(ChannelKey);
                if (null == ch)
                {
                    throw new Exception("Channel '" + ChannelKey + "' not found!");
                }
                if (string.Equals(format.DependencyMin, format.DependencyMax))
                {
                    Butler.Project.eib.DeviceParameter param = ch.GetDevParameter(format.DependencyMin);
                    if (null != param)
                    {
                        min = param.Parameter.ParamType.MinimumValue.ToString();
                        max = param.Parameter.ParamType.MaximumValue.ToString();
                        decimalPlaces = GetDecimalPlaces(param);
                        return format;
                    }
                }
                else
                {
                    Butler.Project.eib.DeviceParameter minParam = ch.GetDevParameter(format.DependencyMin);
                    Butler.Project.eib.DeviceParameter maxParam = ch.GetDevParameter(format.DependencyMax);

                    if(minParam != null && maxParam != null)
                    {
                        min = minParam.Value;
                        max = maxParam.Value;
                        decimalPlaces = GetDecimalPlaces(minParam);
                        return format;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads N from a Hint of the form DecimalPlaces=N, so "DecimalPlaces=2" gives 2; any other
        /// hint, or an unparsable rest such as "DecimalPlaces=x", gives 0 because TryParse leaves 0
        /// on failure.
        /// </summary>
        private int GetDecimalPlaces(Butler.Project.eib.DeviceParameter dp)
        {
            int decimalPlaces = 0;
            string s = dp.Parameter.ParamType.Hint;
            if (!string.IsNullOrEmpty(s))
            {
                if (s.StartsWith("DecimalPlaces="))
                {
                    string r = s.Replace("DecimalPlaces=", "");
                    int.TryParse(r, out decimalPlaces);
                }
            }
            return decimalPlaces;
        }

        /// <summary>
        /// A null argument, an unknown function key or a type with no format each yield null.
        /// </summary>
        private FunctionValueFormat GetFormat(ChannelFunctionValue chFncVal)
        {
            FunctionValueFormat format = null;

            if (null != chFncVal)
            {
                Function fnc = Persistence.Library.Instance.GetFunction(chFncVal.FunctionKey);
                if (null != fnc)
                {
                    format = Persistence.Library.Instance.GetFunctionValueFormat(fnc.TypeKey);
                }
            }
            return format;
        }

        /// <summary>
        /// If a dependency changes the value, we need to reload the available functions and values
        /// </summary>
        public List<ChannelFunctionValue> FunctionValuesInUse
        {
            // The list keeps the order of FunctionValues and holds the same entry objects; a null
            // function list from the channel gives an empty list.
            get
            {
                List<ChannelFunctionValue> values = new List<ChannelFunctionValue>();
                Channel ch = Project.ActiveProject.GetChannel(ChannelKey);
                if (null == ch)
                {
                    throw new Exception("Channel '" + ChannelKey + "' not found!");
                }
                ObservableCollection<Function> fncs = ch.GetFunctionsUsedInScene();
                List<string> FunctionKeys = new List<string>();
                if (fncs != null)
                {
                    foreach (Function f in fncs)
                    {
                        // Because empty keys are skipped, a value whose FunctionKey is null or
                        // empty never counts as in use.
                        if (!string.IsNullOrEmpty(f.Key)) FunctionKeys.Add(f.Key);
                    }
                }
                foreach (ChannelFunctionValue chFncVal in this.FunctionValues)
                {
                    if (FunctionKeys.Contains(chFncVal.FunctionKey))
                        values.Add(chFncVal);
                }
                return values;
            }
        }

        /// <summary>
        /// Returns the channel function values in use.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Each value is followed by one space, so the text ends with a space and is empty when
            // nothing is in use.
            string s = "";
            List<ChannelFunctionValue> fncs = this.FunctionValuesInUse;
            foreach (ChannelFunctionValue chFncVal in fncs)
            {
                string val = chFncVal.ToString();
                FunctionValueFormat format = GetFormat(chFncVal);
                if (null != format && null != format.ValueFormat)
                {
                    // If the lookup or formatting throws, val keeps the raw value.
                    try
                    {
                        // The Name of the first list entry whose Value equals the stored value is
                        // shown; with no match the raw value stays.
                        if (FunctionValueEditorType.List.Equals(format.EditorType))
                        {
                            ObservableCollection<FunctionValue> fncVals = format.ListValues;
                            IEnumerable<string> vals = fncVals.Where(fv => fv.Value.Equals(chFncVal.Val)).Select(fv => fv.Name);
                            if (vals.Count() > 0)
                            {
                                val = vals.FirstOrDefault();
                            }
                        }
                        else
                        {
                            if (!string.Empty.Equals(format.ValueFormat))
                            {
                                // The value is argument 0 of the format string: with "{0} %" and
                                // Val "50" the text is "50 %".
                                val = string.Format(format.ValueFormat, chFncVal.ToString());
                            }
                        }
                    }
                    catch { }
                }
                s += val + " ";
            }
            return s;
        }
    }
}
