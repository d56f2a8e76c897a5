using System;
using System.Collections.Generic;
using System.Linq;

namespace RCEdit.Core
{
    /// <summary>
    /// The hidden layers of the alarm or the message group in the active project: the layer shown
    /// while nothing is active and one detail layer per alarm channel. The control layer of the
    /// same name lists the two templates: first the "no alarm" layer, then the detail layer.
    /// An existing "no alarm" layer is reused, so the menu items that lead to it stay valid; the
    /// detail layers are made anew from the template and the old ones are removed on cleanup.
    /// </summary>
    public class AlarmLayers
    {
        private string _GroupKey;
        private string _NoAlarmTemplate;
        private string _DetailTemplate;
        private Layer _NoAlarm;
        private List<Layer> _UnusedLayers;
        private List<Layer> _DetailLayers = new List<Layer>();

        public AlarmLayers(AlarmLayerType type, string groupKey)
        {
            _GroupKey = groupKey;
            ControlLayer controlLayer = Persistence.Library.Instance.GetControlLayer(type.ToString());
            List<string> templates = controlLayer.Templates.Keys.ToList();
            _NoAlarmTemplate = templates[0];
            _DetailTemplate = templates[1];

            _UnusedLayers = Project.ActiveProject.GetLayersByGroup(groupKey).ToList();
            _NoAlarm = _UnusedLayers.FirstOrDefault(layer => _NoAlarmTemplate.Equals(layer.LayerTemplate));
            _UnusedLayers.Remove(_NoAlarm);
        }

        /// <summary>
        /// The layer shown while no alarm (message) is active; added to the project when missing.
        /// </summary>
        public Layer NoAlarm
        {
            get
            {
                if (null == _NoAlarm)
                {
                    _NoAlarm = AddLayer(_NoAlarmTemplate, 0);
                }
                return _NoAlarm;
            }
        }

        /// <summary>
        /// A new detail layer for the next alarm channel; its LayerID gives the channel order.
        /// </summary>
        public Layer GetLayer()
        {
            Layer layer = AddLayer(_DetailTemplate, _DetailLayers.Count);
            _DetailLayers.Add(layer);
            return layer;
        }

        /// <summary>
        /// Removes the layers of the group that were there before and are not used any more; with
        /// all, every layer of the group including the "no alarm" layer.
        /// </summary>
        public void CleanupUnusedLayers(bool all)
        {
            if (all)
            {
                _UnusedLayers.AddRange(_DetailLayers);
                _DetailLayers.Clear();
                if (null != _NoAlarm)
                {
                    _UnusedLayers.Add(_NoAlarm);
                    _NoAlarm = null;
                }
            }
            Project.ActiveProject.DeleteLayers(_UnusedLayers);
            _UnusedLayers.Clear();
        }

        private Layer AddLayer(string template, int sortOrder)
        {
            string layerKey = String.Format("{0}:{1}", Guid.NewGuid().ToString(), template);
            Layer layer = ControlLayerHandler.GenerateLayer(template, _GroupKey, layerKey, null, sortOrder);
            Project.ActiveProject.Layers.Add(layer);
            return layer;
        }
    }
}
