/*
 * Keeps one table of strings for each language key, plus a table under an empty key for text that
 * is not language dependent. Each string gets an integer id equal to its table's size when it was
 * added, so ids run 0, 1, 2 within a table. Adding a LocalizedResource either stores its single
 * language-free value or stores one text per entry of Languages. GetBaseOffset turns these tables
 * into one shared numbering by adding up the sizes of the tables before a given language. Looking
 * up a table creates it empty if it is missing.
 */
using System;
using System.Collections.Generic;
using Butler.Library.CustomLocalization;

namespace RCEdit.Core
{
    #region Internal Settings
    internal class MappingItemHandler
    {
        /// <summary>
        /// Key of the table for language-independent text.
        /// </summary>
        internal const string NoLanguage = "";

        /// <summary>
        /// Maps language key to its table of items, keyed and sorted by id.
        /// </summary>
        private Dictionary<string, SortedDictionary<int, MappingItem>> _Mapping = new Dictionary<string, SortedDictionary<int, MappingItem>>();
        private List<string> _Languages;
        private bool _IsMultiLanguage;

        internal MappingItemHandler()
        {
            IsMultiLanguage = false;
        }

        #region Properties
        public bool IsMultiLanguage
        {
            get { return _IsMultiLanguage; }
            set { _IsMultiLanguage = value; }
        }
        public List<string> Languages
        {
            get
            {
                if (null == _Languages)
                {
                    _Languages = new List<string>();
                }
                return _Languages;
            }
            set { _Languages = value; }
        }

        #endregion

        #region Methods

        internal int AddItemToMapping(string value)
        {
            return AddItemToMapping(value, NoLanguage, true);
        }

        /// <summary>
        /// Adds without validation; duplicate texts are reused only when IsMultiLanguage is false.
        /// </summary>
        internal int AddItemToMapping(LocalizedResource values)
        {
            bool isLanguageDependent;
            return AddItemToMapping(values, false, out isLanguageDependent);
        }

        internal int AddItemToMapping(LocalizedResource values, bool validate, out bool isLanguageDependent)
        {
            return AddItemToMapping(values, validate, !_IsMultiLanguage, out isLanguageDependent);
        }

        /// <summary>
        /// Gives the first id of a language in a combined numbering: the no-language table comes
        /// first, then the tables in Languages order. For example, with 3 language-free items and
        /// Languages [A, B] where A holds 5, A starts at 3 and B at 8.
        /// </summary>
        internal string GetBaseOffset(string langId)
        {
            int baseOffset = 0;
            try
            {
                if (langId.Equals(NoLanguage))
                {
                    return "0";
                }
                //Case no language read from rc
                baseOffset = baseOffset + GetMappingNoLanguage().Count;
                for (int i = 0; i < _Languages.Count; i++)
                {
                    if (langId.Equals(_Languages[i]))
                    {
                        return baseOffset.ToString();
                    }
                    baseOffset = baseOffset + GetMappingForLanguage(_Languages[i]).Count;
                }
            }
            catch (Exception e)
            {
                // Any failure in the lookup is rethrown as a general Exception that names the
                // language id.
                throw new Exception("Unable to find text mapping for language=" + langId + ": " + e.Message);
            }
            // A language not found in Languages gets the sum of all table sizes.
            return baseOffset.ToString();
        }
        
        internal string GetValue(int id)
        {
            SortedDictionary<int, MappingItem> mapping = GetMappingNoLanguage();
            if (mapping != null && mapping.ContainsKey(id))
            {
                return mapping[id].Info;
            }
            return null;
        }

        internal string GetValue(int id, string lang)
        {
            SortedDictionary<int, MappingItem> mapping = GetMappingForLanguage(lang);
            if (mapping != null && mapping.ContainsKey(id))
            {
                return mapping[id].Info;
            }
            return null;
        }

        /// <summary>
        /// Linear search by text; returns -1 when no item has that text.
        /// </summary>
        internal int GetIndex(string lang, string text)
        {
            SortedDictionary<int, MappingItem> mapping = GetMappingForLanguage(lang);
            if (null != mapping)
            {
                foreach (KeyValuePair<int, MappingItem> item in mapping)
                {
                    if (item.Value.Info.Equals(text)) return item.Value.ID;
                }
            }
            return -1;
        }

        internal SortedDictionary<int, MappingItem> GetMappingNoLanguage()
        {
            return GetMappingForLanguage(NoLanguage);
        }

        /// <summary>
        /// A missing language gets a new empty table, which is stored, so even read-only lookups
        /// add entries to _Mapping.
        /// </summary>
        internal SortedDictionary<int, MappingItem> GetMappingForLanguage(string languageID)
        {
            SortedDictionary<int, MappingItem> itemsDesc;
            if (_Mapping.ContainsKey(languageID))
            {
                itemsDesc = _Mapping[languageID];
            }
            else
            {
                itemsDesc = new SortedDictionary<int, MappingItem>();
                _Mapping.Add(languageID, itemsDesc);
            }
            return itemsDesc;
        }

        /// <summary>
        /// A language-free entry must be the only entry, otherwise an exception is thrown. With
        /// language texts, the returned id is the one from the last language in Languages, or -1 if
        /// Languages is empty.
        /// </summary>
        private int AddItemToMapping(LocalizedResource values, bool validate, bool unique, out bool isLanguageDependent)
        {
            int id = -1;
            isLanguageDependent = true;

            if (null == values)
            {
                throw new ArgumentNullException("Item mapping: values are missing!");
            }
            foreach (LocalizedItem locItem in values)
            {
                if (locItem.LanguageKey.Equals(NoLanguage))
                {
                    if (values.Count > 1)
                    {
                        throw new Exception("Item mapping: inconsistent mapping!");
                    }
                    isLanguageDependent = false;
                    id = AddItemToMapping(locItem.Value);
                    return id;
                }
            }

            string info;
            foreach (string lang in _Languages)
            {
                // A language with no text in the resource yields an empty string.
                info = FormatTextFromLocalizedResource(values, lang);
                // With validate set, a missing text for any listed language stops the add with an
                // exception; tables filled for earlier languages keep their items.
                if (validate && string.IsNullOrEmpty(info))
                {
                    throw new Exception("Item mapping: info missing for language=" + lang + "!");
                }
                id = AddItemToMapping(info, lang, unique);
            }

            return id;
        }

        private int AddItemToMapping(string text, string lang, bool unique)
        {
            if ((null == text) || (null == lang))
            {
                return -1;
            }
            SortedDictionary<int, MappingItem> itemsDesc = GetMappingForLanguage(lang);
            if (unique)
            {
                // When unique, an existing item with equal text returns its id and nothing is
                // added.
                foreach (KeyValuePair<int, MappingItem> item in itemsDesc)
                {
                    if (item.Value.Info.Equals(text)) return item.Value.ID;
                }
            }
            return AddItemToMapping(text, itemsDesc);
        }

        private string FormatTextFromLocalizedResource(LocalizedResource texts, string languageID)
        {
            string langInfo = NoLanguage;
            if (null != texts)
            {
                langInfo = texts.GetString(languageID);
                langInfo = (langInfo == null ? NoLanguage : langInfo);
            }
            return langInfo;
        }

        private int AddItemToMapping(string text, SortedDictionary<int, MappingItem> itemsByLang)
        {
            MappingItem info = new MappingItem();

            // Using the count as the next id keeps ids contiguous, which GetBaseOffset relies on
            // when it uses table sizes as offsets.
            info.ID = itemsByLang.Count;
            info.Info = text;
            itemsByLang.Add(info.ID, info);
            return info.ID;
        }
        #endregion
    }
    #endregion
}
