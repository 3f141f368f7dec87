// Stand-in for the Unity engine: legacy animation (clips, states, play and queue) and audio.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    /// <summary>
    /// Only AlwaysAnimate exists here, and Advance never checks cullingType; Unity also offers
    /// culling modes that pause animation when the object is not rendered.
    /// </summary>
    public enum AnimationCullingType { AlwaysAnimate = 0 }

    public sealed class AnimationClip : Object
    {
        readonly float clipLength;

        /// Host side: a clip with a name and a length in seconds.
        public AnimationClip(string name, float length) { this.name = name; clipLength = length; }

        public float length { get { return clipLength; } }
    }

    public sealed class AnimationState
    {
        readonly AnimationClip stateClip;
        readonly string stateName;
        internal List<AnimationState> waitFor;

        internal AnimationState(AnimationClip clip, string name) { stateClip = clip; stateName = name; speed = 1; }

        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; }
        public AnimationClip clip { get { return stateClip; } }
        public string name { get { return stateName; } }
        public float length { get { return stateClip.length; } }
        public float normalizedTime { get { return length > 0 ? time / length : 0; } }

        internal void Start() { waitFor = null; time = 0; enabled = true; }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        readonly List<AnimationState> queued = new List<AnimationState>();
        bool autoPlayed;

        public AnimationClip clip;
        public bool playAutomatically = true;
        public AnimationCullingType cullingType;

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in states) if (s.name == name) return s;
                return null;
            }
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = this[name];
            return s == null ? null : s.clip;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState old = this[newName];
            AnimationState s = new AnimationState(clip, newName);
            if (old == null) states.Add(s); else states[states.IndexOf(old)] = s;
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in All()) if (s.enabled) return true;
                return false;
            }
        }

        List<AnimationState> All()
        {
            List<AnimationState> all = new List<AnimationState>(states);
            all.AddRange(queued);
            return all;
        }

        /// Plays the default clip, adding it under its own name when it has no state yet.
        public bool Play()
        {
            if (clip == null) return false;
            if (this[clip.name] == null) AddClip(clip, clip.name);
            return Play(clip.name);
        }

        /// Starts the named state now and stops every other.
        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            Stop();
            s.Start();
            return true;
        }

        /// <summary>
        /// Nothing blends: CrossFade just calls Play and stops every other state at once, whereas
        /// Unity fades the named state in and the others out.
        /// </summary>
        public void CrossFade(string name) { Play(name); }

        public void Stop()
        {
            foreach (AnimationState s in states) { s.enabled = false; s.time = 0; }
            queued.Clear();
        }

        /// A new state for the clip: PlayNow starts it now, CompleteOthers once the states playing now have ended.
        public AnimationState PlayQueued(string name, QueueMode mode)
        {
            AnimationState main = this[name];
            if (main == null) return null;
            AnimationState s = new AnimationState(main.clip, name);
            queued.Add(s);
            List<AnimationState> playing = new List<AnimationState>();
            if (mode == QueueMode.CompleteOthers)
                foreach (AnimationState p in All()) if (p.enabled) playing.Add(p);
            if (playing.Count == 0) s.Start(); else s.waitFor = playing;
            return s;
        }

        /// <summary>
        /// fadeLength is ignored and this is a plain PlayQueued, unlike Unity, which fades the
        /// queued state in.
        /// </summary>
        public AnimationState CrossFadeQueued(string name, float fadeLength, QueueMode mode) { return PlayQueued(name, mode); }

        /// One state per clip, then the queued states still waiting or playing.
        public IEnumerator GetEnumerator() { return All().GetEnumerator(); }

        internal void Advance(float dt)
        {
            foreach (AnimationState s in All())
            {
                if (!s.enabled) continue;
                s.time += dt * s.speed;
                // A state is disabled and rewound as soon as its time leaves the clip's range in
                // either direction. This stub has no wrap mode, so nothing loops or holds, unlike
                // Unity, whose wrap modes can repeat or clamp a clip.
                if (s.time >= s.length || s.time < 0)
                {
                    s.enabled = false;
                    s.time = 0;
                    queued.Remove(s);
                }
            }
            foreach (AnimationState s in queued.ToArray())
            {
                if (s.waitFor == null) continue;
                bool done = true;
                foreach (AnimationState w in s.waitFor) if (w.enabled) done = false;
                if (done) { s.waitFor = null; s.enabled = true; }
            }
        }

        internal override void OnLive()
        {
            if (autoPlayed) return;
            autoPlayed = true;
            if (playAutomatically && clip != null) Play();
        }

        internal override void CopyFrom(Component original, Func<object, object> map)
        {
            base.CopyFrom(original, map);
            Animation o = (Animation)original;
            foreach (AnimationState s in o.states) AddClip(s.clip, s.name);
            clip = o.clip; playAutomatically = o.playAutomatically; cullingType = o.cullingType;
        }
    }

    public sealed class AudioClip : Object
    {
        internal readonly float length;

        /// Host side: a clip with a name and a length in seconds.
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    /// Plays nothing: prints `sound: <clip>` and is playing for the clip's length (a looping one until Stop).
    public sealed class AudioSource : Behaviour
    {
        float remaining;
        bool playing;

        public AudioClip clip;
        public bool loop;
        public float volume = 1f;

        public bool isPlaying { get { return playing; } }

        public void Play()
        {
            if (clip == null) return;
            Engine.Print("sound: " + clip.name);
            playing = true;
            remaining = clip.length;
        }

        public void Stop() { playing = false; }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) Engine.Print("sound: " + clip.name);
        }

        internal void Advance(float dt)
        {
            if (!playing || loop) return;
            remaining -= dt;
            if (remaining <= 0) playing = false;
        }

        internal override void CopyFrom(Component original, Func<object, object> map)
        {
            base.CopyFrom(original, map);
            AudioSource o = (AudioSource)original;
            clip = o.clip; loop = o.loop; volume = o.volume;
        }
    }

    public sealed class AudioListener : Behaviour { }
}
