#region Using directives

using System.Collections.Generic;

#endregion

namespace BRAVEREL
{/// <summary>
    /// Provides an simplified interface to the "Devices/Info" instance BRAVEREL database component which is relied upon by 
    /// virtual user elements, buttons, UI's, etc
    /// </summary>
    public class BRAVERELInternalInfoDriver
    {
        /// <summary>
        /// Later writes to the same slot replace the earlier pending value; only the last is
        /// collected.
        /// </summary>
        public void WriteToSlot(uint slot_, string data_)
        {

            if (_slots.ContainsKey(slot_))
                _slots.Remove(slot_);

            _slots.Add(slot_, data_);
        }

        /// <summary>
        /// Returns a copy of the pending writes and empties the buffer, so each write is delivered
        /// once.
        /// </summary>
        public Dictionary<uint, string> GetSlots()
        {
            Dictionary<uint, string> returnSet = new Dictionary<uint, string>();

            // collect data
            foreach (KeyValuePair<uint, string> data in _slots)
                returnSet.Add(data.Key, data.Value);

            // clear database
            _slots.Clear();

            return returnSet;
        }

        public bool HasData { get { return _slots.Count > 0; } }

        #region private members

        private Dictionary<uint, string> _slots = new Dictionary<uint, string>();

        #endregion private members
    }
}
