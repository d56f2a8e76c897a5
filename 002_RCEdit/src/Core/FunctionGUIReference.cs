/*
 * Builds display names for functions and controls shown in the GUI. A FunctionGUIReference wraps
 * either a Function or a ControlLayer, together with an optional referenced object. When that
 * object is a Channel or Scene, its per-language name is formatted into the header or name
 * pattern, and SetDefaultNames uses this to fill missing language texts of a LayerItem.
 * ControlTypeSettings is a small lookup of boolean flags per ControlTypeFunctionSetting that
 * answers false for any key never added.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RCEdit.Core
{
    internal class FunctionGUIReference
    {
        Function mFunction;
        ControlLayer mControl;
        /// <summary>
        /// Optional object named in the display text. GetName only uses it when it is a Channel or
        /// a Scene, and GetReferenceKey only when it is a Channel.
        /// </summary>
        object mReference;

        public FunctionGUIReference(Function func)
            : this(func, null)
        {
        }

        public FunctionGUIReference(Function func, object reference)
        {
            Function = func;
            Reference = reference;
        }

        public FunctionGUIReference(ControlLayer control)
            : this(control, null)
        {
        }

        public FunctionGUIReference(ControlLayer control, object reference)
        {
            Control = control;
            Reference = reference;
        }

        public Function Function
        {
            get { return mFunction; }
            set { mFunction = value; }
        }

        public ControlLayer Control
        {
            get { return mControl; }
            private set { mControl = value; }
        }

        public object Reference
        {
            get { return mReference; }
            set { mReference = value; }
        }

        public string GetReferenceKey()
        {
            if (null != Reference)
            {
                Channel c = Reference as Channel;
                if (null != c)
                {
                    return c.Key;
                }
            }
            return null;
        }

        public void SetDefaultNames(LayerItem li)
        {
            if (li == null || li.Texts == null)
                return;

            List<string> ids = Project.ActiveProject.GetActiveLanguageIDs();
            // Only languages whose text is null or empty get a generated name, so texts already
            // set are kept; the languages come from the active project.
            foreach (string id in ids)
            {
                string s = li.Texts.GetString(id);
                if (string.IsNullOrEmpty(s))
                    li.Texts.SetString(id, GetName(id));
            }
        }

        public string NameDisplay
        {
            get
            {
                return GetName(Project.ActiveProject.ActiveLanguage);
            }
        }

        /// <summary>
        /// When a Control is set it takes precedence over Function, and its Header is used as a
        /// format string for the channel name. For example, Header "Volume {0}" with channel name
        /// "Kitchen" gives "Volume Kitchen". With neither Control nor Function the result is an
        /// empty string.
        /// </summary>
        string GetName(string langId)
        {
            if (null != Control)
            {
                String name = Control.Header;
                Channel channel = Reference as Channel;
                if (null != channel)
                {
                    return String.Format(name, channel.GetName(langId));
                }
                return name;
            }
            else
            {
                if (null != mFunction)
                {
                    Function mfunc = mFunction;
                    string refname = null;
                    Channel channel = Reference as Channel;
                    if (null != channel)
                    {
                        refname = channel.GetName(langId);
                    }
                    else
                    {
                        Scene s = Reference as Scene;
                        if (null != s)
                        {
                            refname = s.GetName(langId);
                        }
                    }

                    string res = mfunc.Header;
                    // If NameFormat is invalid or needs more than one argument, String.Format
                    // throws; the exception is logged and res keeps Header.
                    try
                    {
                        res = String.Format(mfunc.NameFormat, refname ?? "");
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat("GetName: function key={0} error: {1}", mfunc.Key, e.Message);
                    }

                    // An empty formatted result also falls back to Header. For example, NameFormat
                    // "{0}" with neither a Channel nor a Scene reference formats to an empty
                    // string and yields Header.
                    if (String.IsNullOrEmpty(res))
                    {
                        res = mfunc.Header;
                    }

                    return res;
                }
                return "";
            }
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(FunctionGUIReference));

    }

    public class ControlTypeSettings
    {
        [NonSerialized]
        Dictionary<ControlTypeFunctionSetting, bool> _ControlSettings;
        [NonSerialized]
        ControlType _Control;

        public ControlType Control
        {
            get { return _Control; }
            set { _Control = value; }
        }

        /// <summary>
        /// Adds the specified key and value to the dictionary.
        /// </summary>
        /// <param name="key">The key of the element to add.</param>
        /// <param name="value">The value of the element to add.</param>
        public void ControlAddSetting(ControlTypeFunctionSetting key, bool value)
        {
            if (null == _ControlSettings)
            {
                _ControlSettings = new Dictionary<ControlTypeFunctionSetting, bool>();
            }

            // The first value stored for a key wins; later adds with the same key are ignored
            // rather than overwriting it.
            if (!_ControlSettings.ContainsKey(key))
            {
                _ControlSettings.Add(key, value);
            }
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key of value to get.</param>
        /// <returns>False, if key is not present.</returns>
        public bool ControlGetSetting(ControlTypeFunctionSetting key)
        {
            // The dictionary is created lazily on the first add, so before any add every key reads
            // as false.
            if (null != _ControlSettings)
            {
                bool value;
                if (_ControlSettings.TryGetValue(key, out value))
                {
                    return value;
                }
            }

            return false;
        }
    }
}
