using System;

namespace GarmeRia.UI.Common.Resources.Fonts
{
    /// <summary>
    /// Asks the linker to keep the marked type (and with AllMembers, all its members), which
    /// XAML reaches only by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        /// Keep every member too.
        /// </summary>
        public bool AllMembers { get; set; }
    }
}
