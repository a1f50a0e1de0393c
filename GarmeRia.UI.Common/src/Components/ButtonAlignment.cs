namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// How a dialog lays out its row of buttons.
    /// </summary>
    public enum ButtonAlignment
    {
        Centered,
        CombinedCenter,
        Fill,
        Start,
        End,
        PushedIn,
        PushedOut
    }
}
