/*
 * Links a video clip name to the name of its video player.
 */
namespace EnhancedPrefabLoader.Shared.Models;

public class VideoClipInfo
{
    public string Name { get; set; } = string.Empty;
    public string VideoPlayerName { get; set; } = string.Empty;
}
