/*
 * Holds the arguments for a parameter value change event and the record of one device unit, which
 * has a number, names, a configured flag and a parameter list. The unit's Name getter wraps the
 * stored name in an ERROR marker whenever XmlErrorDetected is set, and ToString builds its label
 * from Name and Number.
 */
using System;
using System.Collections.ObjectModel;

namespace BRAVEREL
{
    public class OnGetParameterValueEventArgs : EventArgs
    {
        public int Unit = 0, Parameter = 0;
        public string Value = string.Empty;
        public string OldValue = string.Empty;
    }

    //
    // Device Specific Declarations
    // ============================
    //

    public class DeviceUnit
    {
        private string _name = string.Empty;
        private bool _xmlErrorDetected = false;

        public override string ToString()
        {
            // Name already carries any ERROR marker, so a unit with an XML error and an empty
            // stored name still takes this branch. Example: Number 3 with stored name "Pump" gives
            // "Pump (#3)", or "ERROR[Pump] (#3)" when the error flag is set.
            if (Name.Length > 0)
            {
                return Name + " (#" + Number.ToString() + ")";
            }
            else if (Number > 0)
            {
                return "Unknown Device #" + Number.ToString();
            }
            else
            {
                return "Unknown Device";
            }
        }

        public int Number { get; set; }
        public string Name { get { return (XmlErrorDetected ? "ERROR[" + _name + "]" : _name); } set { _name = value; } }
        public string BraverelName { get; set; }
        public bool Configured { get; set; }

        public bool XmlErrorDetected { get { return _xmlErrorDetected; } set { _xmlErrorDetected = value; } }

        public ObservableCollection<DeviceParameter> Parameters = new ObservableCollection<DeviceParameter>();
    }
}
