using System.Collections.Generic;
using System.Linq;

namespace RCEdit.Core
{
    /// <summary>
    /// item, progress and status indicator settings of a skin for one display size
    /// </summary>
    public class SkinDisplaySetting
    {
        private const string TargetFunction = "Function";
        private const string TargetFunctionType = "FunctionType";
        private const string RenderTypeInfo = "Info";

        private float _DisplaySize;
        private List<SkinItemSetting> _ItemSettings;
        private List<SkinProgress> _Progresses;
        private List<SkinProgress> _StatusIndicators;

        /// <summary>
        /// create object
        /// </summary>
        /// <param name="displaySize">display size the settings are for</param>
        public SkinDisplaySetting(float displaySize)
        {
            this.DisplaySize = displaySize;
            this.ItemSettings = new List<SkinItemSetting>();
            this.Progresses = new List<SkinProgress>();
            this.StatusIndicators = new List<SkinProgress>();
        }

        /// <summary>
        /// display size in inch, compared with Layer.DisplaySize
        /// </summary>
        public float DisplaySize
        {
            get { return _DisplaySize; }
            private set { _DisplaySize = value; }
        }

        /// <summary>
        /// item settings, the custom ones included
        /// </summary>
        public List<SkinItemSetting> ItemSettings
        {
            get { return _ItemSettings; }
            private set { _ItemSettings = value; }
        }

        /// <summary>
        /// progress and info settings of functions and function types
        /// </summary>
        public List<SkinProgress> Progresses
        {
            get { return _Progresses; }
            private set { _Progresses = value; }
        }

        /// <summary>
        /// status indicators per item type
        /// </summary>
        public List<SkinProgress> StatusIndicators
        {
            get { return _StatusIndicators; }
            private set { _StatusIndicators = value; }
        }

        /// <summary>
        /// get the settings for an item type and style
        /// </summary>
        /// <returns>the setting of exactly this type and style, else the one of the type without
        /// style, else null</returns>
        public SkinItemSetting GetSettings(ItemType type, ItemStyle style)
        {
            var ofType = ItemSettings.Where(elem => !elem.IsCustom && elem.Type == type);
            SkinItemSetting setting = ofType.FirstOrDefault(elem => elem.Style == style);
            if (null == setting)
            {
                setting = ofType.FirstOrDefault(elem => !elem.Style.HasValue);
            }
            return setting;
        }

        /// <summary>
        /// get the custom settings of a function for an item type: those of the function key
        /// first, then those of its function type
        /// </summary>
        /// <returns>setting if found, else null</returns>
        public SkinItemSetting GetCustomSettings(ItemType type, Function function)
        {
            if (null == function)
            {
                return null;
            }
            SkinItemSetting setting = FindCustomSettings(type, TargetFunction, function.Key);
            if (null == setting)
            {
                setting = FindCustomSettings(type, TargetFunctionType, function.TypeKey);
            }
            return setting;
        }

        private SkinItemSetting FindCustomSettings(ItemType type, string targetType, string targetKey)
        {
            return ItemSettings.FirstOrDefault(elem => elem.IsCustom && elem.Type == type
                && targetType.Equals(elem.TargetType) && null != targetKey && targetKey.Equals(elem.TargetKey));
        }

        /// <summary>
        /// get the progress setting (any render type) of a function for an item type: that of
        /// the function key first, then that of its function type
        /// </summary>
        /// <returns>setting if found, else null</returns>
        public SkinProgress GetProgress(Function function, ItemType type)
        {
            return FindProgress(function, type, false);
        }

        /// <summary>
        /// get the info setting (render type "Info") of a function for an item type: that of the
        /// function key first, then that of its function type
        /// </summary>
        /// <returns>setting if found, else null</returns>
        public SkinProgress GetProgressInfo(Function function, ItemType type)
        {
            return FindProgress(function, type, true);
        }

        /// <summary>
        /// get the info setting (render type "Info") for a target
        /// </summary>
        /// <param name="targetType">"Function" or "FunctionType"</param>
        /// <param name="targetKey">function key or function type key</param>
        /// <param name="type">item type</param>
        /// <returns>setting if found, else null</returns>
        public SkinProgress GetProgressInfo(string targetType, string targetKey, ItemType type)
        {
            return FindProgress(targetType, targetKey, type, true);
        }

        /// <summary>
        /// get the status indicator for an item type
        /// </summary>
        /// <returns>the indicator of the type, else the one without type, else null</returns>
        public SkinProgress GetStatusIndicator(ItemType type)
        {
            SkinProgress indicator = StatusIndicators.FirstOrDefault(elem => elem.Type == type);
            if (null == indicator)
            {
                indicator = StatusIndicators.FirstOrDefault(elem => !elem.Type.HasValue);
            }
            return indicator;
        }

        private SkinProgress FindProgress(Function function, ItemType type, bool infoOnly)
        {
            if (null == function)
            {
                return null;
            }
            SkinProgress progress = FindProgress(TargetFunction, function.Key, type, infoOnly);
            if (null == progress)
            {
                progress = FindProgress(TargetFunctionType, function.TypeKey, type, infoOnly);
            }
            return progress;
        }

        private SkinProgress FindProgress(string targetType, string targetKey, ItemType type, bool infoOnly)
        {
            if (null == targetType || null == targetKey)
            {
                return null;
            }
            // Entries without item type are used for every type; the first match in file order wins.
            return Progresses.FirstOrDefault(elem => targetType.Equals(elem.TargetType) && targetKey.Equals(elem.TargetKey)
                && (!elem.Type.HasValue || elem.Type == type)
                && (!infoOnly || RenderTypeInfo.Equals(elem.RenderType)));
        }
    }
}
