namespace GarmeRia.AudioRecording.Models
{
    /// <summary>
    /// Direction of an audio device.
    /// </summary>
    public enum InputType
    {
        /// <summary>Neither input nor output.</summary>
        DirectionUnknown,
        /// <summary>Records.</summary>
        DirectionInput,
        /// <summary>Plays.</summary>
        DirectionOutput,
        /// <summary>Records and plays.</summary>
        DirectionBoth,
    }
}
