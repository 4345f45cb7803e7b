/*
 * Defines the choices for handling deferred log items and a log entry whose text and colours come
 * from a category. Text is flattened to one line, and the brushes are copied when the item is
 * built, so later brush changes on the category do not recolour existing items.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BRAVEREL
{
    public enum DeferedItemsAction
    {
        TransferToOriginalCollectionAndClear,
        TransferToOriginalCollectionAndRetain,
        Clear
    }

    public class BRAVERELEventItem<T>
    {
        private bool _processed = false;
        private BRAVERELEventCatergory<T> _catergory;
        private string _text = string.Empty;
        private Brush _foreground = Brushes.White;
        private Brush _background = Brushes.Black;

        public BRAVERELEventItem(string text_, BRAVERELEventCatergory<T> catergory_)
        {
            _text = text_;
            // Carriage returns and newlines are removed so that every event shows on a single line.
            _text = _text.Replace("\r", string.Empty).Replace("\n", string.Empty);
            _foreground = catergory_.Foreground;
            _background = catergory_.Background;
            _catergory = catergory_;
        }

        public override string ToString()
        {
            return _text;
        }

        public BRAVERELEventCatergory<T> Catergory { get { return _catergory; } }
        public Brush Foreground { get { return _foreground; } }
        public Brush Background { get { return _background; } }
        public string Text { get { return _text; } }
        /// <summary>
        /// Nothing in this class sets Processed; it starts false and is left for callers to mark.
        /// </summary>
        public bool Processed { get { return _processed; } set { _processed = value; } }
    }
}
