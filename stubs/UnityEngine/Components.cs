// Stand-in for the Unity engine: renderers, meshes, materials, textures, particles, text; they keep what they are given.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;

        internal override void CopyFrom(Component original, Func<object, object> map) { enabled = ((Renderer)original).enabled; }
    }

    public sealed class SkinnedMeshRenderer : Renderer { }

    public sealed class TrailRenderer : Renderer { }

    public sealed class Mesh : Object
    {
        Color[] meshColors = new Color[0];

        /// Host side: the number of vertices.
        public int vertexCount { get; set; }

        public Color[] colors
        {
            get { return (Color[])meshColors.Clone(); }
            set { meshColors = value == null ? new Color[0] : (Color[])value.Clone(); }
        }

        internal Mesh Copy() { Mesh m = new Mesh(); m.vertexCount = vertexCount; m.meshColors = meshColors; m.name = name; return m; }
    }

    /// `mesh` gives this filter its own copy of a shared mesh on first use (a new mesh when none is set).
    public sealed class MeshFilter : Component
    {
        Mesh filterMesh;
        bool own;

        public Mesh mesh
        {
            get
            {
                if (filterMesh == null) { filterMesh = new Mesh(); own = true; }
                else if (!own) { filterMesh = filterMesh.Copy(); own = true; }
                return filterMesh;
            }
            set { filterMesh = value; own = false; }
        }

        internal override void CopyFrom(Component original, Func<object, object> map) { filterMesh = ((MeshFilter)original).filterMesh; own = false; }
    }

    public sealed class Texture : Object
    {
        /// Host side: the size in pixels.
        public int width { get; set; }
        public int height { get; set; }
    }

    public sealed class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        /// Host side: the length of the effect in seconds.
        public float duration { get; set; }
        public float emissionRate { get; set; }
        public bool enableEmission { get; set; } = true;
        /// Set by Play (nothing is simulated).
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }

        internal override void CopyFrom(Component original, Func<object, object> map)
        {
            ParticleSystem o = (ParticleSystem)original;
            duration = o.duration; emissionRate = o.emissionRate; enableEmission = o.enableEmission;
        }
    }

    public sealed class ParticleEmitter : Component
    {
        public bool emit { get; set; }
        public float maxEmission { get; set; }
        /// Host side: settable, since nothing is simulated.
        public int particleCount { get; set; }

        internal override void CopyFrom(Component original, Func<object, object> map)
        {
            ParticleEmitter o = (ParticleEmitter)original;
            emit = o.emit; maxEmission = o.maxEmission; particleCount = o.particleCount;
        }
    }

    public sealed class TextAsset : Object
    {
        readonly string content;

        internal TextAsset(string text) { content = text; }

        public string text { get { return content; } }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; }

        internal override void CopyFrom(Component original, Func<object, object> map) { text = ((TextMesh)original).text; }
    }
}
