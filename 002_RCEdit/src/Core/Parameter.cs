using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace RCEdit.Core
{
    /// <summary>
    /// This class define a parameter type
    /// </summary>
    [Serializable]
    public class ParameterType
    {
        private string _Name;
        private ObservableCollection<ParameterValue> _Values;

        /// <summary>
        /// Constructor
        /// </summary>
        public ParameterType()
        {
            // Values is created here and its setter is private, so the collection is never null.
            // Callers change its items rather than replace it.
            Values = new ObservableCollection<ParameterValue>();
        }

        /// <summary>
        /// Get/Set the name of the parameter
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Get/Set the values as a observable collection
        /// </summary>
        public ObservableCollection<ParameterValue> Values
        {
            get { return _Values; }
            private set { _Values = value; }
        }
    }

    /// <summary>
    /// This class define an output parameter
    /// </summary>
    public class OutputParameter
    {
        private string _Name;
        private string _SecondName;
        private string _Source;
        private string _Description;
        private int _MaxLength;
        private string _Value;

        /// <summary>
        /// Only Name is set here. The other strings start null and MaxLength starts at zero, so
        /// ComputeValue and IsSecondName are false until set.
        /// </summary>
        public OutputParameter(string name)
        {
            Name = name;
        }


        /// <summary>
        /// Get/Set the name
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Get/Set the second name
        /// </summary>
        public string SecondName
        {
            get { return _SecondName; }
            set { _SecondName = value; }
        }

        /// <summary>
        /// Get/Set the source of this parameter
        /// </summary>
        public string Source
        {
            get { return _Source; }
            set { _Source = value; }
        }

        /// <summary>
        /// Get/Set the description
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        /// <summary>
        /// Get/Set the maximum length
        /// </summary>
        public int MaxLength
        {
            get { return _MaxLength; }
            set { _MaxLength = value; }
        }

        /// <summary>
        /// Get/Set the value
        /// </summary>
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        /// <summary>
        /// Get if this parameter needs to be computed
        /// </summary>
        public bool ComputeValue
        {
            // A parameter is computed only when Source has text. Null and empty both count as no
            // source.
            get { return !string.IsNullOrEmpty(Source); }
        }

        /// <summary>
        /// Get if this parameter has a second name
        /// </summary>
        public bool IsSecondName
        {
            // A null or empty SecondName is treated alike as having no second name.
            get { return !string.IsNullOrEmpty(SecondName); }
        }
    }

    /// <summary>
    /// A named parameter of a function, e.g. "Target" or "SzeneID0".
    /// </summary>
    [Serializable]
    public class Parameter : ICloneable
    {
        private string _Name;
        private string _Value;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
