/*
 * Pairs a clip name with a video player name, for PrefabInfo.VideoClips.
 */
namespace EnhancedPrefabLoader.Shared.Models
{
    public class VideoClipInfo
    {
        public string Name { get; set; } = string.Empty;
        public string VideoPlayerName { get; set; } = string.Empty;
    }
}
