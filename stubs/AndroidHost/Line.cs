// Stand-in for the device's display: one line of the screen, with what a tap on it reaches and the names of the field it shows.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AndroidHost
{
    /// <summary>
    /// A line of the screen.
    /// </summary>
    internal class Line
    {
        /// <summary>
        /// A line showing text; when a target text is given, a tap on that text runs the action.
        /// </summary>
        public Line(string shown, string text = null, Action tap = null)
        {
            Shown = shown;
            if (text != null)
            {
                Targets.Add(new Target(text, tap));
            }
        }

        /// <summary>The text shown.</summary>
        public string Shown { get; set; }

        /// <summary>The field shown (entry, editor, picker, switch, check box), or null.</summary>
        public Element Element { get; set; }

        /// <summary>The names the field is found by.</summary>
        public string[] Names { get; set; } = new string[0];

        /// <summary>The texts of the line a tap can reach.</summary>
        public List<Target> Targets { get; } = new List<Target>();
    }
}
