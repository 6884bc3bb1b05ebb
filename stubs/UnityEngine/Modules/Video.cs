// Stand-in for Unity's video module (UnityEngine.Video.VideoPlayer, VideoClip): settings are held; Prepare checks
// that the source exists and reports prepareCompleted or errorReceived on the next frame; no frames are decoded.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2 }

    /// <summary>
    /// Unity's VideoClip carries data such as length and frameCount, but this one has no members,
    /// so a clip only counts as present or null.
    /// </summary>
    public sealed class VideoClip : Object
    {
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event ErrorEventHandler errorReceived;

        public VideoSource source = VideoSource.VideoClip;
        public VideoClip clip;
        public string url = string.Empty;
        public RenderTexture targetTexture;
        public VideoAudioOutputMode audioOutputMode = VideoAudioOutputMode.Direct;
        public ushort controlledAudioTrackCount;
        public bool skipOnDrop = true;

        private readonly List<AudioSource> audioTargets = new List<AudioSource>();
        private readonly List<bool> audioEnabled = new List<bool>();
        private bool prepared, preparing, playing;
        private int prepareRun;   // a Stop during preparation makes the pending result stale

        public bool isPrepared { get { return prepared; } }
        public bool isPlaying { get { return playing; } }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            while (audioTargets.Count <= trackIndex) audioTargets.Add(null);
            audioTargets[trackIndex] = source;
        }

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
            while (audioEnabled.Count <= trackIndex) audioEnabled.Add(true);
            audioEnabled[trackIndex] = enabled;
        }

        // Like the engine, preparation finishes later: the result is delivered during the next frame.
        public void Prepare()
        {
            if (prepared || preparing) return;
            preparing = true;
            string error = null;
            if (source == VideoSource.VideoClip && clip == null) error = "VideoPlayer has no clip to prepare";
            if (source == VideoSource.Url)
            {
                string path = url.StartsWith("file://") ? url.Substring(7) : url;
                if (!File.Exists(path)) error = "Cannot read file " + path;
            }
            int run = ++prepareRun;
            Defer(() =>
            {
                if (run != prepareRun) return;
                preparing = false;
                if (error != null) { errorReceived?.Invoke(this, error); return; }
                prepared = true;
                prepareCompleted?.Invoke(this);
            });
        }

        public void Play()
        {
            if (!prepared) Prepare();
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            prepared = false;
            preparing = false;
            prepareRun++;
        }

        // ---- next-frame delivery ----
        private static readonly List<Action> pending = new List<Action>();

        private static void Defer(Action a)
        {
            pending.Add(a);
            Engine.OnFixedStep -= Deliver;
            Engine.OnFixedStep += Deliver;
        }

        private static void Deliver()
        {
            Engine.OnFixedStep -= Deliver;
            Action[] due = pending.ToArray();
            pending.Clear();
            foreach (Action a in due) a();
        }
    }
}
