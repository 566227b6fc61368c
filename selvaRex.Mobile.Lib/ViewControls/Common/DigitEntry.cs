/*
 * Provides a one-character numeric entry and an event-argument type that carries the typed
 * character. Each text change is filtered: anything other than a single digit is wiped, and a
 * single digit is reported through OnKeyPressed. Taps on the control are forwarded through
 * OnTapped.
 */
using Microsoft.Maui;
using System;

namespace selvaRex.Mobile.Lib.ViewControls.Common
{
    public class DigitEntry : Entry
    {
        public delegate void KeyPressedEventHandler(object sender, KeyEventArgs e);
        public event KeyPressedEventHandler OnKeyPressed;

        public delegate void TappedEventHandler(object sender, EventArgs e);
        public event TappedEventHandler OnTapped;

        public DigitEntry()
        {
            Keyboard = Keyboard.Numeric;
            MaxLength = 1;
            HorizontalTextAlignment = TextAlignment.Center;

            TextColor = Color.Parse("#d35691");
            FontAttributes = FontAttributes.Bold;
            FontSize = 16;

            BackgroundColor = Color.Parse("Transparent");

            TextChanged += OnTextChanged;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => { Tapped(); };
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void keyPressed(char key)
        {
            if (OnKeyPressed != null)
                OnKeyPressed(this, new KeyEventArgs(key));
        }

        private void Tapped()
        {
            if (OnTapped != null)
                OnTapped(this, EventArgs.Empty);
        }

        /// <summary>
        /// Typing "7" raises OnKeyPressed with '7', while typing "a" clears the box and raises
        /// nothing. Clearing the text re-enters this handler with an empty value, which takes only
        /// the clearing branch and raises no event.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Handle regular key input
            if (e.NewTextValue.Length != 1 || !char.IsDigit(e.NewTextValue[0]))
            {
                Text = string.Empty;
            }

            if (e.NewTextValue.Length == 1 && char.IsDigit(e.NewTextValue[0]))
            {
                keyPressed(e.NewTextValue[0]);
            }
        }
    }

    /// <summary>
    /// Holds the digit that OnTextChanged accepted.
    /// </summary>
    public class KeyEventArgs : EventArgs
    {
        public char Key { get; init; }

        public KeyEventArgs(char key)
        {
            Key = key;
        }
    }
}
