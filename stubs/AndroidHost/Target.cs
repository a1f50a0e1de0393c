// Stand-in for the device's touch screen: a text on the screen and what a tap on it runs.
using System;

namespace AndroidHost
{
    /// <summary>
    /// A tappable text: its action, or null when a tap does nothing.
    /// </summary>
    internal class Target
    {
        /// <summary>A text and its action.</summary>
        public Target(string text, Action tap)
        {
            Text = text;
            Tap = tap;
        }

        /// <summary>The text.</summary>
        public string Text { get; }

        /// <summary>What a tap runs, or null.</summary>
        public Action Tap { get; }
    }
}
