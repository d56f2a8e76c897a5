/*
 * Holds one function key with its value as a string; Clone copies both references, and ToString
 * returns the value or null.
 */
using System;

namespace RCEdit.Core
{
    [Serializable]
    public class ChannelFunctionValue : ICloneable
    {
        public ChannelFunctionValue()
        {
        }

        public string FunctionKey { get; set; }
        public string Val { get; set; }

       public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            if (this.Val != null)
            {
                return this.Val.ToString();
            }
            return null;
        }
    }
}
