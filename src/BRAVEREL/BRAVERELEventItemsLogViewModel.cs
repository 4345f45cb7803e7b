/*
 * Keeps an observable list of event items for display, plus a second list of deferred items that
 * ProcessDeferedItems moves in later. AddItem can drop an item whose text equals the last accepted
 * text, and sends each accepted item either straight to Items or to the deferred list. A
 * CollectionChanged handler keeps LastIndex on the last position of Items and raises
 * PropertyChanged. When AutoScroll is on and a ListBox is attached, newly shown items select and
 * scroll to the list box's last row.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Braverel.WPF;

namespace BRAVEREL
{
    public class BRAVERELEventItemsLogViewModel<T> : INotifyPropertyChanged
    {
        private ObservableCollection<BRAVERELEventItem<T>> _items = new ObservableCollection<BRAVERELEventItem<T>>();
        private ObservableCollection<BRAVERELEventItem<T>> _deferedItems = new ObservableCollection<BRAVERELEventItem<T>>();
        private ListBox _listBox = null;
        private bool _autoScroll = false;
        private int _lastIndex = -1;
        private string _lastMessage = string.Empty;

        public BRAVERELEventItemsLogViewModel()
        {
            _items.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ItemsChanged);
        }

        private void ItemsChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change, including removals and Clear, recomputes LastIndex, so an
            // empty list gives -1.
            LastIndex = _items.Count - 1;
        }

        private void DoScroll()
        {
            _listBox.SelectedIndex = _listBox.Items.Count - 1;
            _listBox.ScrollIntoView(_listBox.SelectedItem);
            WPFApplication.DoEvents();
        }

        public bool AddItem(string text_, BRAVERELEventCatergory<T> catergory_)
        {
            return AddItem(text_, true, catergory_, false);
        }

        public bool AddItem(string text_, bool allowConsecutiveDuplicates_, BRAVERELEventCatergory<T> catergory_)
        {
            return this.AddItem(text_, allowConsecutiveDuplicates_, catergory_, false);
        }

        public bool AddItem(string text_, bool allowConsecutiveDuplicates_, BRAVERELEventCatergory<T> catergory_, bool defer_)
        {
            // Example: with duplicates disallowed, adding "Started" twice in a row stores only the
            // first, and the second call returns false. "Started", "Stopped", "Started" stores all
            // three, since only the last accepted text is compared, and deferred items update that
            // text too.
            bool doIt = allowConsecutiveDuplicates_;
            if (!doIt)
            {
                doIt = !text_.Equals(_lastMessage);
            }

            if (doIt)
            {
                _lastMessage = text_;

                BRAVERELEventItem<T> item = new BRAVERELEventItem<T>(text_, catergory_);

                if (defer_)
                {
                    _deferedItems.Add(item);
                }
                else
                {
                    _items.Add(item);

                    if (_autoScroll && _listBox != null)
                    {
                        DoScroll();
                    }
                }                
            }

            return doIt;
        }

        public void ProcessDeferedItems(DeferedItemsAction action_)
        {
            if (action_ != DeferedItemsAction.Clear)
            {
                // Deferred items are appended in the order they were added. With the Retain action
                // they stay in the deferred list, so a later transfer appends them again.
                foreach (BRAVERELEventItem<T> item in _deferedItems)
                {
                    _items.Add(item);
                }

                if (_autoScroll && _listBox != null)
                {
                    DoScroll();
                }            
            }

            if (action_ == DeferedItemsAction.TransferToOriginalCollectionAndClear || action_ == DeferedItemsAction.Clear)
            {
                _deferedItems.Clear();
            }
        }

        public int LastIndex
        {
            get { return _lastIndex; }
            set
            {
                _lastIndex = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("LastIndex"));
                }
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<BRAVERELEventItem<T>> Items
        {
            get { return _items; }
            set
            {
                // The handler moves from the old collection to the new one so that LastIndex
                // follows only the collection now held.
                _items.CollectionChanged -= ItemsChanged;
                _items = value;
                _items.CollectionChanged += ItemsChanged;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Items"));
                }
                LastIndex = _items.Count - 1;
            }
        }
        public bool AutoScroll { get { return _autoScroll; } set { _autoScroll = value; } }
        public ListBox ListBox { get { return _listBox; } set { _listBox = value; } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
