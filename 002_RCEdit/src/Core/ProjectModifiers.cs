using System.Collections.Generic;

namespace RCEdit.Core
{
    /// <summary>
    /// Modification flags of a project: Modified (unsaved changes), ETSModified (the device needs
    /// programming with ETS) and SDModified (the memory card content is out of date).
    /// </summary>
    public class ProjectModifiers
    {
        private bool _Modified;
        private bool _ETSModified;
        private bool _SDModified;
        private readonly Stack<bool[]> _SavedStates = new Stack<bool[]>();

        public bool Modified
        {
            get { return _Modified; }
            set { _Modified = value; }
        }

        public bool ETSModified
        {
            get { return _ETSModified; }
            set { _ETSModified = value; }
        }

        public bool SDModified
        {
            get { return _SDModified; }
            set { _SDModified = value; }
        }

        /// <summary>
        /// Marks unsaved changes that also put the memory card content out of date.
        /// </summary>
        public void MarkContentModified()
        {
            _Modified = true;
            _SDModified = true;
        }

        public void ResetModifiedAll()
        {
            _Modified = false;
            _ETSModified = false;
            _SDModified = false;
        }

        /// <summary>
        /// Remembers the flags, so that changes made until the matching ResetToSavedState (e.g. by
        /// filling an editor) do not count. Pairs may nest.
        /// </summary>
        public void SaveState()
        {
            _SavedStates.Push(new bool[] { _Modified, _ETSModified, _SDModified });
        }

        /// <summary>
        /// Restores the flags remembered by the latest SaveState; without one nothing changes.
        /// </summary>
        public void ResetToSavedState()
        {
            if (_SavedStates.Count > 0)
            {
                bool[] state = _SavedStates.Pop();
                _Modified = state[0];
                _ETSModified = state[1];
                _SDModified = state[2];
            }
        }
    }
}
