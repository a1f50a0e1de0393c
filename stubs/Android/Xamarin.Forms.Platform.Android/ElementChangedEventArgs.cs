// Stand-in for Xamarin.Forms.Platform.Android.ElementChangedEventArgs.
using System;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The element a renderer showed before and shows now.
    /// </summary>
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        /// <summary>A change from one element to another.</summary>
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        /// <summary>The previous element.</summary>
        public TElement OldElement { get; }

        /// <summary>The new element.</summary>
        public TElement NewElement { get; }
    }
}
