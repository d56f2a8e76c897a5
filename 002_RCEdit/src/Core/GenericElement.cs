using System;
using System.ComponentModel;
using Butler.Library.CustomLocalization;

namespace RCEdit.Core
{
    /// <summary>
    /// Common base of channels and scenes: a key and a name per project language.
    /// </summary>
    [Serializable]
    public class GenericElement : INotifyPropertyChanged
    {
        private string _Key;
        private LocalizedResource _Names;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The names start with an empty text for every language of the active project, so the
        /// language editor offers a field per language. Languages added or removed later are
        /// linked by Project.AssignLanguages.
        /// </summary>
        public GenericElement()
        {
            _Names = new LocalizedResource();
            _Names.SyncLanguage(Project.ActiveProject.Languages);
        }

        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        /// <summary>
        /// The names per language id.
        /// </summary>
        public LocalizedResource Names
        {
            get { return _Names; }
        }

        /// <summary>
        /// The name in the active language of the active project; never null. Setting it raises
        /// PropertyChanged only when the text really changes (null and "" count as the same).
        /// </summary>
        public string Name
        {
            get
            {
                return GetName(Project.ActiveProject.ActiveLanguage) ?? "";
            }
            set
            {
                string name = value ?? "";
                if (!name.Equals(Name))
                {
                    _Names.SetString(Project.ActiveProject.ActiveLanguage, name);
                    OnPropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        /// <summary>
        /// The name, or the key when there is no name in the active language.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string name = Name;
                return string.IsNullOrEmpty(name) ? Key : name;
            }
        }

        /// <summary>
        /// The name in the given language; null when the names do not hold that language.
        /// </summary>
        public string GetName(string lang)
        {
            return _Names.GetString(lang);
        }

        /// <summary>
        /// Raises PropertyChanged and marks the active project as modified, which also means that
        /// the memory card content is out of date.
        /// </summary>
        public void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(sender, e);
            }

            Project.ActiveProject.Modifiers.MarkContentModified();
        }
    }
}
