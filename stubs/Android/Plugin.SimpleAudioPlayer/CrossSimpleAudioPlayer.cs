// Stand-in for Plugin.SimpleAudioPlayer's CrossSimpleAudioPlayer.
namespace Plugin.SimpleAudioPlayer
{
    /// <summary>
    /// Gives the shared audio player.
    /// </summary>
    public static class CrossSimpleAudioPlayer
    {
        /// <summary>The shared player.</summary>
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayer();
    }
}
