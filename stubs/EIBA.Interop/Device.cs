// Stand-in for the ETS3 device objects: an in-memory device with parameters, communication objects and extended data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace EIBA.Interop.EtecDOM
{
    // Base of the collections: holds the items and answers "$(Attribute)=value" look-ups (value quoted or not).
    public abstract class CollectionClass<T> : IEnumerable where T : class
    {
        internal readonly List<T> Items = new List<T>();

        public int Count
        {
            get { return Items.Count; }
        }

        public virtual IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        protected T Find(string query)
        {
            int end = query.IndexOf(")=");
            if (!query.StartsWith("$(") || end < 0)
                return null;
            PropertyInfo property = typeof(T).GetProperty(query.Substring(2, end - 2));
            if (property == null)
                return null;
            string value = query.Substring(end + 2).Trim('"');
            foreach (T item in this)
            {
                if (Convert.ToString(property.GetValue(item, null), CultureInfo.InvariantCulture) == value)
                    return item;
            }
            return null;
        }
    }

    public class ParameterTypeClass : IParameterType
    {
        public ParameterTypeClass(EtecBaseType baseType)
        {
            BaseType = baseType;
        }

        public EtecBaseType BaseType { get; }
    }

    public class UIParameterClass : IUIParameter
    {
        public UIParameterClass(EtecBaseType baseType, bool isPageParameter)
        {
            ParameterType = new ParameterTypeClass(baseType);
            IsPageParameter = isPageParameter;
        }

        public bool IsPageParameter { get; }
        public IParameterType ParameterType { get; }
    }

    public class DeviceParameterClass : DeviceParameter
    {
        public DeviceParameterClass(string key, string name, IUIParameter parameter, object value)
        {
            _Key = key;
            Name = name;
            Parameter = parameter;
            Value = value;
        }

        public string _Key { get; }
        public string Name { get; }
        public IUIParameter Parameter { get; }
        public object Value { get; set; }

        public bool ValueIsValid
        {
            get { return Value != null && !(Value is DBNull); }
        }
    }

    public class DeviceParametersClass : CollectionClass<DeviceParameterClass>, DeviceParameters
    {
    }

    public class CommunicationObjectClass : ICommunicationObject
    {
        public string Function { get; set; }
        public IUIParameter ParentParameter { get; set; }
    }

    public class DeviceCommunicationObjectClass : IDeviceCommunicationObject2
    {
        readonly DeviceClass device;

        internal DeviceCommunicationObjectClass(DeviceClass device, string key, short number, string name)
        {
            this.device = device;
            _Key = key;
            CommunicationObjectNumber = number;
            Name = name;
            Visible = true;
            CommunicationObject = new CommunicationObjectClass();
            Associations = new AssociationsClass();
        }

        public string _Key { get; }
        public short CommunicationObjectNumber { get; }
        public string Name { get; set; }
        public bool Visible { get; set; }
        public CommunicationObjectClass CommunicationObject { get; }
        public IAssociations Associations { get; }
        public Butler.Project.eib.TransmissionPriority TransmissionPriority { get; set; }
        public bool WriteEnabled { get; set; }
        public bool ReadEnabled { get; set; }
        public bool TransmissionEnabled { get; set; }
        public bool UpdateEnabled { get; set; }
        public bool CommunicationEnabled { get; set; }
        public bool ReadOnInitEnabled { get; set; }

        ICommunicationObject IDeviceCommunicationObject.CommunicationObject
        {
            get { return CommunicationObject; }
        }

        public object Parent
        {
            get { return device; }
        }

        public IProject Project
        {
            get { return device.Project; }
        }
    }

    // Holds all communication objects of a device; enumeration and look-ups see only the visible ones.
    public class DeviceCommunicationObjectsClass : CollectionClass<DeviceCommunicationObjectClass>, IDeviceCommunicationObjects
    {
        public IDeviceCommunicationObject2 this[string query]
        {
            get { return Find(query); }
        }

        public override IEnumerator GetEnumerator()
        {
            return Items.Where(c => c.Visible).GetEnumerator();
        }
    }

    public class DeviceClass : IDevice, IDeviceExtData
    {
        readonly DeviceParametersClass parameters = new DeviceParametersClass();
        readonly DeviceCommunicationObjectsClass communicationObjects = new DeviceCommunicationObjectsClass();
        readonly Dictionary<string, byte[]> extData = new Dictionary<string, byte[]>();

        public DeviceClass(IProject project)
        {
            Project = project;
        }

        public IProject Project { get; }
        public string StdText { get; set; }
        public string Description { get; set; }
        public string RoomName { get; set; }
        public string FunctionName { get; set; }
        public DateTime LastDownload { get; set; }
        public DateTime LastModified { get; set; }

        public DeviceParameters DeviceParameters
        {
            get { return parameters; }
        }

        public IDeviceCommunicationObjects VisibleDeviceCommunicationObjects
        {
            get { return communicationObjects; }
        }

        public DeviceParameterClass AddParameter(string key, string name, IUIParameter parameter, object value)
        {
            DeviceParameterClass p = new DeviceParameterClass(key, name, parameter, value);
            parameters.Items.Add(p);
            return p;
        }

        public DeviceCommunicationObjectClass AddCommunicationObject(string key, short number, string name)
        {
            DeviceCommunicationObjectClass c = new DeviceCommunicationObjectClass(this, key, number, name);
            communicationObjects.Items.Add(c);
            return c;
        }

        public byte[] ReadExtData(string key)
        {
            byte[] data;
            return extData.TryGetValue(key, out data) ? data : null;
        }

        public void WriteExtData(string key, byte[] data)
        {
            extData[key] = (byte[])data.Clone();
        }
    }
}
