/*
 * Maps category values of any type T to foreground and background brushes for showing events. The
 * store keeps categories in insertion order, refuses a second category with an equal value, and
 * can mark one entry as the default by its position. GetCatergoryByValue returns the matching
 * category or, failing that, the default one, or null when none is marked.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows;

namespace BRAVEREL
{    
    public class BRAVERELEventCatergory<T>
    {
        private Brush _foreground, _background;
        private string _catergory;
        private T _value;

        public BRAVERELEventCatergory(Brush foreground_, Brush background_, T value_)
        {
            _foreground = foreground_;
            _background = background_;
            // The Catergory text is taken from the value once, here, and is not refreshed later.
            _catergory = value_.ToString();
            _value = value_;
        }

        public Brush Foreground { get { return _foreground; } set { _foreground = value; } }
        public Brush Background { get { return _background; } set { _background = value; } }
        public T Value { get { return _value; } }
        public System.Type ValueType { get { return _value.GetType(); } }
        public string Catergory { get { return _catergory; } }
    }

    public class BRAVERELEventCatergoryStore<T>
    {
        private ObservableCollection<BRAVERELEventCatergory<T>> _catergories = new ObservableCollection<BRAVERELEventCatergory<T>>();
        /// <summary>
        /// This holds the position of the default category, or -1 for none. The store has no remove
        /// operation, so a stored position keeps pointing at the same entry.
        /// </summary>
        private int _defaultIndex = -1;

        public bool Add(Brush foreground_, Brush background_, T value_)
        {
            return this.Add(foreground_, background_, value_, false);
        }

        public bool Add(Brush foreground_, Brush background_, T value_, bool markDefault_)
        {
            foreach (BRAVERELEventCatergory<T> catergory in _catergories)
            {
                if (catergory.Value.Equals(value_))
                {
                    return false;
                }
            }

            if (markDefault_)
            {
                // Count before the add is the index the new entry will take: with two entries
                // stored, the new one becomes the default at index 2. A duplicate returns false
                // above and leaves the default untouched.
                _defaultIndex = _catergories.Count;
            }

            _catergories.Add(new BRAVERELEventCatergory<T>(foreground_, background_, value_));
            return true;
        }

        public bool MarkAsDefaultReturnValue(T value_)
        {
            int index = -1;

            foreach (BRAVERELEventCatergory<T> catergory in _catergories)
            {
                ++index;
                if (catergory.Value.Equals(value_))
                {
                    _defaultIndex = index;
                    return true;
                }
            }

            return false;
        }

        public void RemoveDefaultReturnValue()
        {
            _defaultIndex = -1;
        }

        public BRAVERELEventCatergory<T> GetCatergoryByValue(T value_)
        {
            BRAVERELEventCatergory<T> defaultCatergory = null;
            int index = -1;

            foreach (BRAVERELEventCatergory<T> catergory in _catergories)
            {
                ++index;

                if (catergory.Value.Equals(value_))
                {
                    return catergory;
                }


                // Example: with default index 1 and a value matching nothing, the loop visits
                // every entry, records entry 1 and returns it. A match returns at once, whether it
                // comes before or after the default.
                if (index == _defaultIndex)
                {
                    defaultCatergory = catergory;
                }
            }

            return defaultCatergory;
        }
    }
}
