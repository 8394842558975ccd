/*
 * Formats an Entry's text as the user types against a mask in which each 'X' stands for a typed
 * character and every other character is a literal to insert. Setting Mask rebuilds a map from
 * index to literal. Attaching subscribes to text changes, and each change trims input longer than
 * the mask and inserts any literal missing at its index.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace jalvivo.Behaviors
{
    public class MaskedBehavior : Behavior<Entry>
    {
        private string _mask = "";
        private IDictionary<int, char> _positions;

        public string Mask
        {
            get { return _mask; }
            set
            {
                _mask = value;
                SetPositions();
            }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        /// <summary>
        /// Builds the index-to-literal map; for mask "XX-XX" it holds only {2: '-'}. A null or
        /// empty mask clears the map, which turns the formatting off.
        /// </summary>
        private void SetPositions()
        {
            if (string.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }

            var positions = new Dictionary<int, char>();

            for (var i = 0; i < Mask.Length; i++)
            {
                if (Mask[i] != 'X')
                {
                    positions.Add(i, Mask[i]);
                }
            }

            _positions = positions;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            var text = entry.Text;

            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            if (_positions == null)
            {
                return;
            }

            // Typing past the mask's length drops only the last character; the reassignment raises
            // TextChanged again, and that pass checks the shorter text.
            if (text.Length > _mask.Length)
            {
                entry.Text = text.Remove(text.Length - 1);
                return;
            }

            // Only literals whose index the text already reaches are checked. With mask "XX-XX",
            // typing "123" reaches index 2, finds "3" instead of "-", and becomes "12-3".
            foreach (var position in _positions)
            {
                if (text.Length >= (position.Key + 1))
                {
                    var value = position.Value.ToString();
                    if (text.Substring(position.Key, 1) != value)
                    {
                        text = text.Insert(position.Key, value);
                    }
                }
            }

            // Assigning only when something changed avoids an extra TextChanged pass for identical
            // text.
            if (entry.Text != text)
                entry.Text = text;
        }
    }
}
