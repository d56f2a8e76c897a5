// Stand-in for the Butler.Library.CustomLocalization LocalizedItem/LocalizedResource used by RCEdit: texts stored per language id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Butler.Library.CustomLocalization
{
    [Serializable]
    public class LocalizedItem
    {
        private readonly string _LanguageKey;

        public LocalizedItem(Language language, string value)
        {
            _LanguageKey = language.Id;
            Value = value;
        }

        public string LanguageKey
        {
            get { return _LanguageKey; }
        }

        public string Value { get; set; }
    }

    [Serializable]
    public class LocalizedResource : IEnumerable<LocalizedItem>
    {
        private List<LocalizedItem> _Items = new List<LocalizedItem>();

        public int Count
        {
            get { return _Items.Count; }
        }

        private LocalizedItem Find(string lang)
        {
            return _Items.Find(i => i.LanguageKey == lang);
        }

        // Null when the language is not in the resource.
        public string GetString(string lang)
        {
            LocalizedItem item = Find(lang);
            return null == item ? null : item.Value;
        }

        public void SetString(string lang, string value)
        {
            SetString(lang, value, true);
        }

        // addIfMissing: add the language when the resource does not hold it yet; if false only held languages are set.
        public void SetString(string lang, string value, bool addIfMissing)
        {
            LocalizedItem item = Find(lang);
            if (null != item)
                item.Value = value;
            else if (addIfMissing)
                _Items.Add(new LocalizedItem(new Language(lang, true), value));
        }

        public void Add(LocalizedItem item)
        {
            _Items.Add(item);
        }

        public void LinkLanguage(Language lang)
        {
            if (null == Find(lang.Id))
                _Items.Add(new LocalizedItem(lang, ""));
        }

        public void UnlinkLanguage(Language lang)
        {
            _Items.RemoveAll(i => i.LanguageKey == lang.Id);
        }

        // Holds exactly the given languages afterwards, in their order, keeping existing texts.
        public void SyncLanguage(ObservableCollection<Language> languages)
        {
            List<LocalizedItem> items = new List<LocalizedItem>();
            foreach (Language lang in languages)
            {
                LocalizedItem item = Find(lang.Id);
                items.Add(item ?? new LocalizedItem(lang, ""));
            }
            _Items = items;
        }

        public IEnumerator<LocalizedItem> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
