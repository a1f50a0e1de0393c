namespace GarmeRia.AudioRecording.Android.Models
{
    /// <summary>
    /// Encoding bit rates, in bits per second.
    /// </summary>
    public enum BitRate
    {
        /// <summary>Enough for speech.</summary>
        VeryLow = 16000,
    }
}
