// Stand-in for Unity's UnityEngine.Video: plain behaviour, nothing is decoded or drawn.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    /// <summary>Plays a video without decoding it: Prepare reports prepared on the next frame, and a
    /// played video reaches its end on the next frame (it has no frames to show).</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void TimeEventHandler(VideoPlayer source, double seconds);

        private static readonly List<KeyValuePair<VideoPlayer, EventHandler>> s_Pending = new List<KeyValuePair<VideoPlayer, EventHandler>>();

        static VideoPlayer()
        {
            EngineLoop.Updated += RaisePending;
        }

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event TimeEventHandler clockResyncOccurred;

        public string url { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }

        public void Prepare()
        {
            Raise(p => p.prepareCompleted);
        }

        public void Play()
        {
            Raise(p => p.loopPointReached);
        }

        public void Pause()
        {
        }

        public void Stop()
        {
            s_Pending.RemoveAll(p => p.Key == this);
        }

        private void Raise(System.Func<VideoPlayer, EventHandler> handler)
        {
            s_Pending.Add(new KeyValuePair<VideoPlayer, EventHandler>(this, source => handler(source)?.Invoke(source)));
        }

        private static void RaisePending()
        {
            var due = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var pending in due)
            {
                if (pending.Key != null) pending.Value(pending.Key);
            }
        }
    }
}
