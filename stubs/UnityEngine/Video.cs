// Stand-in for UnityEngine.Video (the engine can't be had here): a VideoPlayer that keeps its source
// settings; nothing plays.
namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public class VideoClip : Object { }

    public class VideoPlayer : Behaviour
    {
        public VideoSource source { get; set; }

        public string url { get; set; }

        public VideoClip clip { get; set; }

        public bool isLooping { get; set; }

        public bool playOnAwake { get; set; } = true;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }
}
