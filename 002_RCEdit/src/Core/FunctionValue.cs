namespace RCEdit.Core
{
    /// <summary>
    /// One entry of a list editor: the value stored in the channel function value and the name
    /// shown for it.
    /// </summary>
    public class FunctionValue
    {
        private object _Value;
        private string _Name;

        public FunctionValue(object value, string name)
        {
            _Value = value;
            _Name = name;
        }

        public object Value
        {
            get { return _Value; }
        }

        public string Name
        {
            get { return _Name; }
        }
    }
}
