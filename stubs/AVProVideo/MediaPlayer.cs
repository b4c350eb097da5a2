// Stand-in for the AVPro video player: plays nothing, logs what it opens, keeps a play clock.
using System.Diagnostics;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : UnityEngine.MonoBehaviour
    {
        public enum FileLocation { AbsolutePathOrURL }

        public float DurationMs;
        readonly Stopwatch clock = new Stopwatch();

        public MediaPlayer Control => this;
        public MediaPlayer Info => this;

        /// <summary>
        /// Opens no media, unlike AVPro, which loads the file; this only logs the path and resets
        /// the clock.
        /// </summary>
        public void OpenVideoFromFile(FileLocation location, string path, bool autoPlay)
        {
            print("MediaPlayer: opened " + path);
            clock.Reset();
            if (autoPlay)
            {
                clock.Start();
            }
        }

        public bool IsPlaying() => clock.IsRunning;
        public float GetCurrentTimeMs() => clock.ElapsedMilliseconds;
        public float GetDurationMs() => DurationMs;
        public void Rewind() => clock.Restart();
    }
}
