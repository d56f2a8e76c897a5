/*
 * Holds one parameter as a key, a name and a value, where the value is stored either as a plain
 * string or per language in a LocalizedResource. The _UseLocalization flag picks the store, and
 * localized reads and writes go through the active project's current language. Clone builds an
 * independent copy, and Equals compares key and value but not name.
 */
using System;
using Butler.Library.CustomLocalization;
using Butler.Project;

namespace RCEdit.Core {
    /// <summary>
    /// ETS-Parameter.
    /// </summary>
    [Serializable]
    public class ETSParameter : ICloneable {

        private string _Name;

        /// <summary>
        /// Key is left out of serialization, so a deserialized instance has a null Key until it is
        /// set again, which also changes how Equals treats it.
        /// </summary>
        [NonSerialized]
        private string _Key;

        private string _Value;

        private LocalizedResource _LocalizedValue;

        /// <summary>
        /// False makes Value read and write _Value; true makes it use the LocalizedValue entry of
        /// the active language. Only the constructor and Clone set it.
        /// </summary>
        private bool _UseLocalization = false;

        #region Ctor

        /// <summary>
        /// Ctor.
        /// </summary>
        public ETSParameter() {
            // The localized store is created even when localization is off, so GetValue, Clone and
            // Equals can use it without a null check.
            _LocalizedValue = new LocalizedResource();
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        public ETSParameter(string key, string name, string value, bool useLocalization)
            : this() {
            Key = key;
            Name = name;
            // Set before Value, so a localized parameter keeps the value as the active language's.
            _UseLocalization = useLocalization;
            Value = value;
        }
        #endregion

        /// <summary>
        /// Name.
        /// </summary>
        public string Name {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Key.
        /// </summary>
        public string Key {
            get { return _Key; }
            set { _Key = value; }
        }

        /// <summary>
        /// Value. Uses the value of the active language if localization is in use.
        /// </summary>
        public string Value {
            get {
                return _UseLocalization ? GetValue(ActiveLanguage) : _Value;
            }
            set {
                if( _UseLocalization ) {
                    LocalizedValue.SetString(ActiveLanguage, value, true);
                }
                else {
                    _Value = value;
                }
            }
        }

        /// <summary>
        /// Localized values of this parameter.
        /// </summary>
        public LocalizedResource LocalizedValue {
            get { return _LocalizedValue; }
        }

        private string ActiveLanguage {
            // This is read on every access, so Value follows a change of the project's active
            // language without any update here.
            get { return Project.ActiveProject.ActiveLanguage; }
        }

        /// <summary>
        /// Gets the value of a specified language.
        /// </summary>
        public string GetValue(string lang) {
            return LocalizedValue.GetString(lang);
        }
        #region Implementation of ICloneable

        public object Clone() {
            ETSParameter clone = new ETSParameter();
            clone.Key = Key;
            clone.Name = Name;
            // Fields are copied directly rather than through Value, so the copy does not depend on
            // the active language. Each localized entry is then written into the clone's own
            // resource.
            clone._UseLocalization = _UseLocalization;
            clone._Value = _Value;

            foreach (LocalizedItem item in LocalizedValue) {
                clone.LocalizedValue.SetString(item.LanguageKey, item.Value, true);
            }
            return clone;
        }
        #endregion


        public override string ToString() {
            return string.Format("Key={0} Name={1} Value={2}", Key, Name, Value);
        }

        public override bool Equals(object obj) {
            if (null == obj) return false;

            ETSParameter other = obj as ETSParameter;
            if (null == other) return false;

            if (null != other.Key) { if (!other.Key.Equals(Key)) return false; }
            else { if (null != Key) return false; }

            // Without localization this compares _Value through Value. With localization only the
            // project's active language IDs are compared, and entries in other languages are
            // ignored.
            if (!_UseLocalization) {
                if (null != other.Value) { if (!other.Value.Equals(Value)) return false; }
                else { if (null != Value) return false; }
            }
            else {
                // Compare localized values. 
                foreach (string lang in Project.ActiveProject.GetActiveLanguageIDs()) {
                    if (!string.Equals(other.GetValue(lang), GetValue(lang)))
                        return false;
                }
            }
            return true;
        }
    }
}
