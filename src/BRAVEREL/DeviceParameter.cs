/*
 * Holds one device parameter's descriptive settings and its current value as strings. Only Value
 * and LastUpdateTime raise PropertyChanged, and only when assigned a different string, so bound
 * views refresh on real changes; the other properties raise no notification.
 */
using System;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Timers;
using System.ComponentModel;

namespace BRAVEREL
{
    public class DeviceParameter : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged with the given property name only when at least one handler is
        /// attached.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Both start as empty strings, so their getters return "" before any assignment.
        /// </summary>
        private string _value = string.Empty;
        private string _lastUpdateTime = string.Empty;

        /// <summary>
        /// Lists and bindings that show this object display its Name, or an empty text if Name was
        /// never set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public int Number { get; set; }

        public string Name { get; set; }

        public string BraverelName { get; set; }

        public string Type { get; set;  }

        public string TypeName { get; set; }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double Step { get; set; }

        public string Units { get; set; }

        public string Privilege { get; set; }

        public string EnumList { get; set; }

        public int Slot { get; set; }

        public String Value {
            get { return _value; }
            set
            {
                // The assigned string's Equals is called, so assigning null throws
                // NullReferenceException; an equal string leaves the field unchanged and raises
                // nothing.
                if (!value.Equals(_value))
                {
                    _value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        public String LastUpdateTime {
            get { return _lastUpdateTime; }
            set
            {
                if (!value.Equals(_lastUpdateTime))
                {
                    _lastUpdateTime = value;
                    NotifyPropertyChanged("LastUpdateTime");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DeviceParameter(){

        }
    }
}
