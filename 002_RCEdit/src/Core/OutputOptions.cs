/*
 * Holds output settings: two flags for multi-language output and bin-file packing, both off by
 * default, and two file-name lists that start empty.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace RCEdit.Core {
    public class OutputOptions {
        private Boolean _MultiLanguage;
        private Boolean _PackBinFiles;
        private List<string> _SkipInputBinFiles;
        private List<string> _IgnoreOnMemoryCalc;
        public OutputOptions() {
            this.MultiLanguage = false;
            this.PackBinFiles = false;
            this.SkipInputBinFiles = new List<string>();
            this.IgnoreOnMemoryCalc = new List<string>();
        }

        public Boolean MultiLanguage {
            set { 
                this._MultiLanguage = value;
            }
            get {
                return this._MultiLanguage;
            }
        }

        public Boolean PackBinFiles {
            set { 
                this._PackBinFiles = value;
            }
            get {
                return this._PackBinFiles;
            }
        }

        /// <summary>
        /// The setter is private and is called only from the constructor, so callers fill the list
        /// instance created there instead of replacing it.
        /// </summary>
        public List<string> SkipInputBinFiles {
            get {
                return this._SkipInputBinFiles;
            }
            private set { 
                this._SkipInputBinFiles = value;
            }
        }

        /// <summary>
        /// Like SkipInputBinFiles, this list is created once in the constructor and then only
        /// edited in place.
        /// </summary>
        public List<string> IgnoreOnMemoryCalc {
            get {
                return this._IgnoreOnMemoryCalc;
            }
            private set {
                this._IgnoreOnMemoryCalc = value;
            }
        }
        
    }
}
