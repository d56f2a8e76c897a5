// Stand-in for the Butler.Library.CustomLocalization Language used by RCEdit: a project language (2-letter id, active flag, index).
using System;
using System.Globalization;

namespace Butler.Library.CustomLocalization
{
    [Serializable]
    public class Language
    {
        public delegate void BeforePropertyChangedEventHandler(object sender, BeforePropertyChangedEventArgs e);

        // Raised once the new value is stored, so a handler can check it and restore e.OldValue.
        [field: NonSerialized]
        public event BeforePropertyChangedEventHandler BeforePropertyChanged;

        private readonly string _Id;
        private bool _IsActive;
        private int _Index;

        public Language(string id, bool isActive)
        {
            _Id = id ?? "";
            _IsActive = isActive;
        }

        public string Id
        {
            get { return _Id; }
        }

        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                if (_IsActive == value)
                    return;
                bool old = _IsActive;
                _IsActive = value;
                OnBeforePropertyChanged("IsActive", old);
            }
        }

        public int Index
        {
            get { return _Index; }
            set
            {
                if (_Index == value)
                    return;
                int old = _Index;
                _Index = value;
                OnBeforePropertyChanged("Index", old);
            }
        }

        public string DisplayName
        {
            get
            {
                try
                {
                    return CultureInfo.GetCultureInfo(_Id).DisplayName;
                }
                catch (ArgumentException)
                {
                    return _Id;
                }
            }
        }

        private void OnBeforePropertyChanged(string name, object oldValue)
        {
            if (null != BeforePropertyChanged)
                BeforePropertyChanged(this, new BeforePropertyChangedEventArgs(name, oldValue));
        }

        // Languages are the same when their ids are (Project.RemoveDuplicateLanguages relies on it).
        public override bool Equals(object obj)
        {
            Language other = obj as Language;
            return null != other && other._Id == _Id;
        }

        public override int GetHashCode()
        {
            return _Id.GetHashCode();
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
