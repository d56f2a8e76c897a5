using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RCEdit.Core
{
    /// <summary>
    /// Editing and output format of the values of one function type (the FunctionValues of the
    /// library).
    /// </summary>
    public class FunctionValueFormat
    {
        private string _FunctionKey;
        private FunctionValueEditorType _EditorType;
        private FunctionValueConversionType _ConversionType;
        private ObservableCollection<FunctionValue> _ListValues;
        private string _TypeForGenerator;
        private int _Min;
        private int _Max;
        private string _ValueFormat;
        private string _DependencyMin;
        private string _DependencyMax;
        private string _DependencyType;
        private Dictionary<string, string> _DependencyTypeValues;

        /// <summary>
        /// Without further settings the value is a number written as it is.
        /// </summary>
        /// <param name="functionKey">the key of the function type the format belongs to</param>
        public FunctionValueFormat(string functionKey)
        {
            _FunctionKey = functionKey;
            _EditorType = FunctionValueEditorType.FloatingPointNumber;
            _ConversionType = FunctionValueConversionType.Number;
            _ListValues = new ObservableCollection<FunctionValue>();
            _Max = int.MaxValue;
        }

        /// <summary>
        /// The key of the function type (Function.TypeKey).
        /// </summary>
        public string FunctionKey
        {
            get { return _FunctionKey; }
        }

        public FunctionValueEditorType EditorType
        {
            get { return _EditorType; }
            set { _EditorType = value; }
        }

        public FunctionValueConversionType ConversionType
        {
            get { return _ConversionType; }
            set { _ConversionType = value; }
        }

        /// <summary>
        /// The choices of a list editor.
        /// </summary>
        public ObservableCollection<FunctionValue> ListValues
        {
            get { return _ListValues; }
        }

        /// <summary>
        /// The fixed data type written for the generator; when empty, it is taken from
        /// DependencyTypeValues.
        /// </summary>
        public string TypeForGenerator
        {
            get { return _TypeForGenerator; }
            set { _TypeForGenerator = value; }
        }

        public int Min
        {
            get { return _Min; }
            set { _Min = value; }
        }

        public int Max
        {
            get { return _Max; }
            set { _Max = value; }
        }

        /// <summary>
        /// Format string with the value as {0}, e.g. "{0} %"; empty shows the plain value.
        /// </summary>
        public string ValueFormat
        {
            get { return _ValueFormat; }
            set { _ValueFormat = value; }
        }

        /// <summary>
        /// Name start of the channel's device parameter that gives the minimum; when it names
        /// the same parameter as DependencyMax, the range is that parameter type's range.
        /// </summary>
        public string DependencyMin
        {
            get { return _DependencyMin; }
            set { _DependencyMin = value; }
        }

        /// <summary>
        /// Name start of the channel's device parameter that gives the maximum.
        /// </summary>
        public string DependencyMax
        {
            get { return _DependencyMax; }
            set { _DependencyMax = value; }
        }

        /// <summary>
        /// Name start of the channel's device parameter whose value selects the generator type
        /// in DependencyTypeValues.
        /// </summary>
        public string DependencyType
        {
            get { return _DependencyType; }
            set { _DependencyType = value; }
        }

        /// <summary>
        /// Generator type per value of the DependencyType parameter; null when the library
        /// defines none.
        /// </summary>
        public Dictionary<string, string> DependencyTypeValues
        {
            get { return _DependencyTypeValues; }
            set { _DependencyTypeValues = value; }
        }

        public void AddListValue(object value, string name)
        {
            _ListValues.Add(new FunctionValue(value, name));
        }
    }
}
