// Stand-in for the ETS3 COM object model interfaces (EIBA.Interop.EtecDOM) used by Ets.Plugin.Helper.
using System;
using System.Collections;

namespace EIBA.Interop.EtecDOM
{
    public enum EtecBaseType
    {
        Number,
        Text
    }

    public interface IParameterType
    {
        EtecBaseType BaseType { get; }
    }

    public interface IUIParameter
    {
        bool IsPageParameter { get; }
        IParameterType ParameterType { get; }
    }

    public interface IDeviceParameter
    {
        string _Key { get; }
        string Name { get; }
        IUIParameter Parameter { get; }
        object Value { get; set; }
    }

    public interface DeviceParameter : IDeviceParameter
    {
        bool ValueIsValid { get; }
    }

    public interface IDeviceParameters : IEnumerable
    {
        int Count { get; }
    }

    public interface DeviceParameters : IDeviceParameters
    {
    }

    public interface ICommunicationObject
    {
        string Function { get; set; }
        IUIParameter ParentParameter { get; }
    }

    public interface IDeviceCommunicationObject
    {
        ICommunicationObject CommunicationObject { get; }
        object Parent { get; }
    }

    public interface IDeviceCommunicationObject2 : IDeviceCommunicationObject
    {
        string _Key { get; }
        short CommunicationObjectNumber { get; }
        string Name { get; set; }
        bool Visible { get; }
        IProject Project { get; }
        IAssociations Associations { get; }
        Butler.Project.eib.TransmissionPriority TransmissionPriority { get; set; }
        bool WriteEnabled { get; set; }
        bool ReadEnabled { get; set; }
        bool TransmissionEnabled { get; set; }
        bool UpdateEnabled { get; set; }
        bool CommunicationEnabled { get; set; }
        bool ReadOnInitEnabled { get; set; }
    }

    public interface IDeviceCommunicationObjects : IEnumerable
    {
        IDeviceCommunicationObject2 this[string query] { get; }
    }

    public interface IDevice
    {
        string StdText { get; }
        string Description { get; }
        string RoomName { get; }
        string FunctionName { get; }
        DateTime LastDownload { get; }
        DateTime LastModified { get; }
        IProject Project { get; }
        DeviceParameters DeviceParameters { get; }
        IDeviceCommunicationObjects VisibleDeviceCommunicationObjects { get; }
    }

    public interface IDeviceExtData
    {
        byte[] ReadExtData(string key);
        void WriteExtData(string key, byte[] data);
    }

    public interface IAssociation
    {
        string _Key { get; }
        IGroupAddress GroupAddress { get; }
        bool Send { get; set; }
        void Delete();
    }

    public interface IAssociations : IEnumerable
    {
        int Count { get; }
        IAssociation this[int index] { get; }
        IAssociation Add(IGroupAddress groupAddress);
    }

    public interface IGroupAddress
    {
        string _Key { get; }
        short Address { get; }
        string Name { get; }
        string Description { get; set; }
        IMiddleGroup Parent { get; }
        IMainGroup Parent2 { get; }
    }

    public interface IGroupAddresses
    {
        IGroupAddress this[string query] { get; }
        IGroupAddress Add(short address, string name);
    }

    public interface IMiddleGroup
    {
        short Address { get; }
        string Name { get; }
        string Description { get; set; }
        IGroupAddresses GroupAddresses { get; }
    }

    public interface IMiddleGroups
    {
        IMiddleGroup this[string query] { get; }
        IMiddleGroup Add(short address, string name);
    }

    public interface IMainGroup
    {
        short Address { get; }
        string Name { get; }
        string Description { get; set; }
        IMiddleGroups MiddleGroups { get; }
    }

    public interface IMainGroups
    {
        IMainGroup this[string query] { get; }
        IMainGroup Add(short address, string name);
    }

    public interface IProject
    {
        IMainGroups MainGroups { get; }
    }
}
