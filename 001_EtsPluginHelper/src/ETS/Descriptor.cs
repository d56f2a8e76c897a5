/*
 * Serializable object descriptor with public key, name and description fields and no logic of its
 * own.
 */
using System;
namespace Ets.Plugin.Helper.ETS
{


    /// <summary>
    /// Object descriptor
    /// </summary>
    [Serializable()]
    public class Descriptor
    {
        public string Key;
        public string Name;
        public string Description;
    }
}
