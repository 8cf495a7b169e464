// Stand-in for Unity's textures, audio, video, camera and mesh types: they keep state and advance with frames, nothing is shown or heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public class Texture : Object
    {
        internal int w, h;
        public virtual int width => w;
        public virtual int height => h;
    }

    public class Texture2D : Texture
    {
        internal Color32[] pixels;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { w = width; h = height; format = textureFormat; pixels = new Color32[width * height]; }
        // Decodes PNG/JPEG (through System.Drawing); rows are stored bottom-up as in Unity.
        public bool LoadImage(byte[] data)
        {
            try
            {
                using (var bmp = new System.Drawing.Bitmap(new MemoryStream(data)))
                {
                    // Only the size and pixels change here and format keeps its constructor value.
                    // Unity also switches the texture's format to match the decoded image.
                    w = bmp.Width; h = bmp.Height;
                    pixels = new Color32[w * h];
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                        {
                            var c = bmp.GetPixel(x, h - 1 - y);
                            pixels[y * w + x] = new Color32(c.R, c.G, c.B, c.A);
                        }
                }
                return true;
            }
            catch (Exception) { return false; }
        }
        /// <summary>
        /// Does nothing here, whereas Unity uploads the pixel data to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data);
        /// <summary>
        /// markNonReadable is ignored. In Unity, passing true frees the CPU copy of the pixels
        /// after loading.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data);
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { w = width; h = height; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot argument is dropped, whereas Unity stores it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] data, int offsetSamples)
        {
            int n = Math.Min(data.Length, this.data.Length - offsetSamples * channels);
            if (n > 0) Array.Copy(data, 0, this.data, offsetSamples * channels, n);
            return true;
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            int n = Math.Min(data.Length, this.data.Length - offsetSamples * channels);
            if (n > 0) Array.Copy(this.data, offsetSamples * channels, data, 0, n);
            return true;
        }
    }

    // Playback is a clock: time advances by Time.deltaTime while playing and stops at the clip's end unless looping.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        float m_Time;
        bool paused, oneShot;
        public bool isPlaying { get; private set; }
        public float time { get { return m_Time; } set { m_Time = clip != null ? Mathf.Clamp(value, 0, clip.length) : 0; } }
        public void Play() { if (clip == null) return; if (isPlaying || paused) m_Time = 0; isPlaying = true; paused = false; }
        public void Pause() { if (isPlaying) { isPlaying = false; paused = true; } }
        public void UnPause() { if (paused) { paused = false; isPlaying = true; } }
        public void Stop() { isPlaying = paused = false; m_Time = 0; }
        void Update()
        {
            if (!isPlaying) return;
            m_Time += Time.deltaTime;
            float len = clip != null ? clip.length : 0;
            if (m_Time < len) return;
            if (loop && len > 0) m_Time %= len;
            else { Stop(); if (oneShot) Destroy(gameObject); }
        }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var s = go.AddComponent<AudioSource>();
            s.clip = clip; s.volume = volume; s.oneShot = true;
            s.Play();
        }
    }

    // Perspective camera looking along its transform's forward; screen (0,0) is bottom-left.
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000;
        /// <summary>
        /// Picks the first active, enabled camera in hierarchy order. Unity instead picks an
        /// enabled camera tagged MainCamera and returns null if none has that tag.
        /// </summary>
        public static Camera main => EngineLoop.AllObjects.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.isActiveAndEnabled);
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1;
        float Tan => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float sx = v.x / (v.z * Tan * aspect), sy = v.y / (v.z * Tan);
            return new Vector3((sx + 1) * 0.5f * pixelWidth, (sy + 1) * 0.5f * pixelHeight, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float nx = position.x / pixelWidth * 2 - 1, ny = position.y / pixelHeight * 2 - 1;
            var v = new Vector3(nx * Tan * aspect * position.z, ny * Tan * position.z, position.z);
            return transform.position + transform.rotation * v;
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            var near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }

    public sealed class Mesh : Object
    {
        List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
        List<Vector2> uv0 = new List<Vector2>();
        readonly Dictionary<int, int[]> indices = new Dictionary<int, int[]>();
        public Vector3[] vertices { get { return v.ToArray(); } set { v = value.ToList(); } }
        public Vector3[] normals { get { return n.ToArray(); } set { n = value.ToList(); } }
        public Vector2[] uv { get { return uv0.ToArray(); } set { uv0 = value.ToList(); } }
        public int vertexCount => v.Count;
        public void SetVertices(List<Vector3> inVertices) => v = inVertices.ToList();
        public void SetNormals(List<Vector3> inNormals) => n = inNormals.ToList();
        /// <summary>
        /// Only channel 0 is kept and other channels are silently discarded, whereas Unity stores
        /// each UV channel separately.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv0 = uvs.ToList(); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => this.indices[submesh] = indices.ToArray();
        public int[] GetIndices(int submesh) => indices.TryGetValue(submesh, out var i) ? i.ToArray() : new int[0];
        public Bounds bounds => v.Count == 0 ? new Bounds() : Bounds.FromMinMax(v.Aggregate(Vector3.Min), v.Aggregate(Vector3.Max));
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader with the given name. Unity returns null when no shader by
        /// that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; }
    }
}

namespace UnityEngine.Video
{
    // Preparation finishes on the frame after Prepare/Play when the url names an existing file; then time advances while playing.
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler prepareCompleted;
        public bool playOnAwake = true, isLooping;
        public RenderTexture targetTexture;
        string m_Url = "";
        bool preparing, wantPlay;
        int prepareFrame;
        readonly List<float> volumes = new List<float>();
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        // Unity reads the length from the file; the stand-in keeps 0 unless the host sets it.
        public double length { get; set; }
        public uint width { get; private set; }
        public uint height { get; private set; }
        public string url
        {
            get { return m_Url; }
            set { if (m_Url == value) return; m_Url = value ?? ""; Stop(); if (playOnAwake && isActiveAndEnabled && m_Url != "") Play(); }
        }
        public float GetDirectAudioVolume(ushort trackIndex) => trackIndex < volumes.Count ? volumes[trackIndex] : 1f;
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { while (volumes.Count <= trackIndex) volumes.Add(1f); volumes[trackIndex] = Mathf.Clamp01(volume); }
        public void Prepare() { if (isPrepared || preparing) return; preparing = true; prepareFrame = Time.frameCount; }
        public void Play() { if (isPrepared) isPlaying = true; else { wantPlay = true; Prepare(); } }
        public void Pause() { isPlaying = false; wantPlay = false; }
        public void Stop() { isPlaying = isPrepared = preparing = wantPlay = false; time = 0; }
        void OnEnable() { if (playOnAwake && m_Url != "") Play(); }
        void Update()
        {
            if (preparing && Time.frameCount > prepareFrame)
            {
                preparing = false;
                var path = m_Url.StartsWith("file://") ? m_Url.Substring(7) : m_Url;
                // A missing file leaves the player unprepared and raises no event, and http URLs
                // never prepare here. Unity can stream web URLs and reports failures through
                // errorReceived.
                if (!File.Exists(path)) return;
                isPrepared = true;
                if (wantPlay) { isPlaying = true; wantPlay = false; }
                prepareCompleted?.Invoke(this);
            }
            else if (isPlaying)
            {
                time += Time.deltaTime;
                if (length > 0 && time >= length) { if (isLooping) time %= length; else { isPlaying = false; time = length; } }
            }
        }
    }
}
