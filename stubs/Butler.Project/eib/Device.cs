// Stand-in for the Butler.Project.eib Device used by RCEdit: parameters, communication objects, visibility from parent values, parameter pages.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Butler.Project.eib
{
    public class Device : Descriptor
    {
        private readonly Dictionary<string, DeviceParameter> deviceParameters = new Dictionary<string, DeviceParameter>();
        private readonly Dictionary<string, DeviceCommunicationObject> deviceCommunicationObjects = new Dictionary<string, DeviceCommunicationObject>();
        private readonly ObservableCollection<TopParameter> topParameters = new ObservableCollection<TopParameter>();
        private Dictionary<string, string> cachedValues = new Dictionary<string, string>();
        private readonly List<DeviceParameter> changed = new List<DeviceParameter>();
        private List<TopParameter> pages;
        private bool refreshing;
        private bool pending;

        // The flag only matches the callers' constructor; no caller depends on its meaning.
        public Device(bool editable)
        {
        }

        public Dictionary<string, DeviceParameter> DeviceParameters
        {
            get { return deviceParameters; }
        }

        public Dictionary<string, DeviceCommunicationObject> DeviceCommunicationObjects
        {
            get { return deviceCommunicationObjects; }
        }

        public IEnumerable<DeviceCommunicationObject> VisibleDeviceCommunicationObjects
        {
            get { return deviceCommunicationObjects.Values.Where(c => c.Visible); }
        }

        // The visible pages, in DisplayOrder.
        public ObservableCollection<TopParameter> TopParameters
        {
            get { return topParameters; }
        }

        public void UpdateParameters(Dictionary<string, List<string>> dependent, Dictionary<string, string> parents)
        {
            foreach (KeyValuePair<string, string> link in parents)
            {
                Link(deviceParameters[link.Value], deviceParameters[link.Key]);
            }
            foreach (KeyValuePair<string, List<string>> link in dependent)
            {
                foreach (string key in link.Value)
                {
                    Link(deviceParameters[link.Key], deviceParameters[key]);
                }
            }

            pages = deviceParameters.Values
                .Where(p => p.Parameter.IsPageParameter)
                .OrderBy(p => p.Parameter.DisplayOrder)
                .Select(p => new TopParameter(p, Below(p).OrderBy(d => d.Parameter.DisplayOrder).ToList()))
                .ToList();
            topParameters.Clear();
            Refresh();
        }

        public void CacheParameterValues()
        {
            cachedValues = deviceParameters.ToDictionary(p => p.Key, p => p.Value.Value);
        }

        public void RollbackParameterValues()
        {
            bool nested = refreshing;
            refreshing = true;
            try
            {
                foreach (KeyValuePair<string, string> cached in cachedValues)
                {
                    DeviceParameter parameter;
                    if (deviceParameters.TryGetValue(cached.Key, out parameter)) parameter.Value = cached.Value;
                }
            }
            finally
            {
                refreshing = nested;
            }
            Refresh();
        }

        // A value change after UpdateParameters re-announces the parameter's page (see Evaluate).
        internal void ValueChanged(DeviceParameter parameter)
        {
            if (pages == null) return;
            if (!changed.Contains(parameter)) changed.Add(parameter);
            Refresh();
        }

        // Collection handlers may change values while the collections are updated: such changes only
        // mark the state dirty and the outer pass runs again, so no collection is changed inside its own event.
        internal void Refresh()
        {
            if (pages == null) return;
            if (refreshing)
            {
                pending = true;
                return;
            }
            refreshing = true;
            try
            {
                do
                {
                    pending = false;
                    Evaluate();
                }
                while (pending);
            }
            finally
            {
                refreshing = false;
            }
        }

        private void Evaluate()
        {
            List<DeviceParameter> announce = changed.ToList();
            changed.Clear();

            foreach (DeviceParameter parameter in deviceParameters.Values)
            {
                parameter.Visible = IsShown(parameter);
            }

            Dictionary<DeviceCommunicationObject, bool> shown = new Dictionary<DeviceCommunicationObject, bool>();
            foreach (DeviceParameter parameter in deviceParameters.Values)
            {
                foreach (DeviceCommunicationObject commObject in parameter.Parameter.DependentCommunicationObjects)
                {
                    bool on;
                    shown.TryGetValue(commObject, out on);
                    shown[commObject] = on || (parameter.Visible && Matches(commObject.ParentParameterValue, parameter.Value));
                }
            }
            foreach (KeyValuePair<DeviceCommunicationObject, bool> commObject in shown)
            {
                commObject.Key.Visible = commObject.Value;
            }

            Sync(topParameters, pages, t => t.Page.Visible);
            List<TopParameter> touched = pages.Where(t => announce.Any(t.Members.Contains)).ToList();
            // The page of a changed value is removed and added again, so Add handlers (re)attach to it
            // before its ValueParameters announce the change.
            foreach (TopParameter page in touched)
            {
                int index = topParameters.IndexOf(page);
                if (index < 0) continue;
                topParameters.RemoveAt(index);
                topParameters.Insert(index, page);
            }
            foreach (TopParameter page in pages)
            {
                if (Sync(page.ValueParameters, page.Members, p => p.Visible) || !touched.Contains(page)) continue;
                foreach (DeviceParameter parameter in announce)
                {
                    page.Announce(parameter);
                }
            }
        }

        private static bool IsShown(DeviceParameter parameter)
        {
            for (; parameter.ParentParameter != null; parameter = parameter.ParentParameter)
            {
                if (!Matches(parameter.Parameter.ParentParameterValue, parameter.ParentParameter.Value)) return false;
            }
            return true;
        }

        // A null condition means: shown whenever the parent is shown.
        private static bool Matches(string condition, string value)
        {
            return condition == null || condition == value;
        }

        private static void Link(DeviceParameter parent, DeviceParameter child)
        {
            if (child.ParentParameter != null && child.ParentParameter != parent) child.ParentParameter.Dependents.Remove(child);
            child.ParentParameter = parent;
            if (!parent.Dependents.Contains(child)) parent.Dependents.Add(child);
        }

        private static IEnumerable<DeviceParameter> Below(DeviceParameter parent)
        {
            foreach (DeviceParameter child in parent.Dependents.Where(d => !d.Parameter.IsPageParameter))
            {
                yield return child;
                foreach (DeviceParameter grandChild in Below(child)) yield return grandChild;
            }
        }

        // shown is kept an ordered subsequence of all: items are inserted or removed in place. True if shown changed.
        private static bool Sync<T>(ObservableCollection<T> shown, List<T> all, Func<T, bool> visible) where T : class
        {
            bool changes = false;
            int i = 0;
            foreach (T item in all)
            {
                bool present = i < shown.Count && shown[i] == item;
                if (visible(item))
                {
                    if (!present)
                    {
                        shown.Insert(i, item);
                        changes = true;
                    }
                    i++;
                }
                else if (present)
                {
                    shown.RemoveAt(i);
                    changes = true;
                }
            }
            return changes;
        }
    }
}
