/*
 * Keeps, per layer item and picture state, a picture ID together with a flag for adding a base
 * offset. Set creates or updates entries, SetLike makes one state share another's entry, and GetId
 * reads them back, throwing when the item or state was never set up.
 */
using System;
using System.Collections.Generic;

namespace RCEdit.Core {
    internal class MappingPictureIDs {
        #region Local classes and enums

        public enum PictureType {
            Default,
            Selected,
            ClickedLong,
            Disabled
        }

        private class IDInfo {
            private Int32 _ID;
            private bool _UseBaseOffset;
            public IDInfo(Int32 id, bool useBaseOffset) {
                this.ID = id;
                this.UseBaseOffset = useBaseOffset;
            }
            public Int32 ID {
                get { 
                    return this._ID; 
                }
                set { 
                    this._ID = value;
                }
            }
            public bool UseBaseOffset {
                get {
                    return this._UseBaseOffset;
                }
                set { 
                    this._UseBaseOffset = value;
                }
            }
        }
        #endregion

        #region Local members
        /// <summary>
        /// Keyed by the LayerItem's own equality; each inner map holds at most one entry per
        /// picture type.
        /// </summary>
        Dictionary<LayerItem, Dictionary<PictureType, IDInfo>> _Items = new Dictionary<LayerItem, Dictionary<PictureType, IDInfo>>();

        #endregion

        internal MappingPictureIDs() {
        }

        #region Internal methods
        /// <summary>
        /// Updates an existing entry in place, so a state that shares it through SetLike changes
        /// with it.
        /// </summary>
        internal void Set(LayerItem li, PictureType type, Int32 id, bool useBaseOffset) {
            Dictionary<PictureType, IDInfo> mapping = null;
            if (_Items.ContainsKey(li)) {
                mapping=_Items[li];
            }
            else {
                mapping = new Dictionary<PictureType, IDInfo>();
                this._Items.Add(li, mapping);
            }
            if (mapping.ContainsKey(type)) {
                mapping[type].ID = id;
                mapping[type].UseBaseOffset = useBaseOffset;
            }
            else {
                mapping.Add(type, new IDInfo(id, useBaseOffset));
            }
        }

        /// <summary>
        /// The target receives the same IDInfo object as the source, not a copy. After SetLike(li,
        /// Default, Disabled), calling Set(li, Default, 5, true) also makes Disabled return 5.
        /// Throws when the source is missing.
        /// </summary>
        internal void SetLike(LayerItem li, PictureType typeSource, PictureType typeTarget) {
            IDInfo info = Get(li, typeSource);
            if (null != info) {
                Dictionary<PictureType, IDInfo> mapping = _Items[li];
                if (mapping.ContainsKey(typeTarget)) {
                    mapping[typeTarget]=info;
                }
                else {
                    mapping.Add(typeTarget, info);
                }
            }
            else
                throw new Exception("Picture ID mapping: setup for layer item=" + li.DisplayName + " picture type=" + typeSource.ToString() + " not found!");
        }

        /// <summary>
        /// useBaseOffset is false unless an entry is found; a missing entry throws rather than
        /// returning a default ID.
        /// </summary>
        internal Int32 GetId(LayerItem li, PictureType picType,out bool useBaseOffset) {
            useBaseOffset = false;
            IDInfo info=Get(li, picType);
            if (null != info) {
                useBaseOffset = info.UseBaseOffset;
                return info.ID;
            }
            else
                throw new Exception("Picture ID mapping: setup for layer item=" + li.DisplayName + " picture type=" + picType.ToString() + " not found!");
        }
        #endregion

        #region Local methods
        /// <summary>
        /// A null item raises ArgumentNullException; an unknown item or picture type raises a
        /// general Exception naming the item.
        /// </summary>
        private IDInfo Get(LayerItem li, PictureType picType) {
            if (null == li) {
                throw new ArgumentNullException("Picture ID mapping: invalid layer item!");
            }
            Dictionary<PictureType, IDInfo> mapping = null;
            if (_Items.ContainsKey(li)) {
                mapping = _Items[li];
            }
            else {
                throw new Exception("Picture ID mapping: setup for layer item=" + li.DisplayName + " not found!");
            }

            if (mapping.ContainsKey(picType)) {
                return mapping[picType];
            }
            throw new Exception("Picture ID mapping: setup for layer item=" + li.DisplayName + " picture type=" + picType.ToString() + " not found!");
        }
        #endregion
           }
}
