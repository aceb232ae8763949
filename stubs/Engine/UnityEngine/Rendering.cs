// Stand-in for Unity's rendering side: Camera (projection math on its transform, nothing is drawn),
// Ray/RaycastHit/Physics (no colliders in the stand-in: a raycast hits nothing), LayerMask, the
// renderers (hold sprite/colour/materials; a renderer starts with PlaceholderMaterialCount
// blank materials, standing for a prefab's material slots), ParticleSystem (play state and modules that
// hold their values), Light, Gradient, UnityEngine.Rendering (SortingGroup, ShadowCastingMode)
// and UnityEngine.Video.VideoPlayer (a blank video that "ends" after its length in game time).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        float? aspectValue;
        public float aspect { get => aspectValue ?? (float)pixelWidth / pixelHeight; set => aspectValue = value; }
        public void ResetAspect() => aspectValue = null;
        public int pixelWidth => (int)((targetTexture != null ? targetTexture.width : Screen.width) * rect.width);
        public int pixelHeight => (int)((targetTexture != null ? targetTexture.height : Screen.height) * rect.height);
        public Rect pixelRect => new Rect(0, 0, pixelWidth, pixelHeight);

        /// <summary>The enabled camera tagged MainCamera in an active object, else the first enabled camera, else null.</summary>
        public static Camera main
        {
            get
            {
                var cams = allCameras;
                // Unity returns null when no enabled camera carries the MainCamera tag, but here
                // the first enabled camera is used instead.
                return cams.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
            }
        }
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
        public static int allCamerasCount => allCameras.Length;

        /// <summary>
        /// Draws nothing, unlike Unity, which renders the camera into its target.
        /// </summary>
        public void Render() { }

        // Half extents of the view at distance 1 (perspective) or of the view box (orthographic).
        Vector2 HalfExtents(float distance)
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = HalfExtents(orthographic ? 1f : Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z);
            return new Vector3(local.x / half.x * 0.5f + 0.5f, local.y / half.y * 0.5f + 0.5f, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var half = HalfExtents(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
            return transform.rotation * local + transform.position;
        }
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
        public Ray ViewportPointToRay(Vector3 position)
        {
            var near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
            return new Ray(near, far - near);
        }
    }

    public struct Ray
    {
        Vector3 dir;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    /// <summary>No physics scene: rays hit nothing.</summary>
    public static class Physics
    {
        /// <summary>
        /// Colliders such as BoxCollider are never tested: every overload reports no hit and leaves
        /// hitInfo at its default.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity) => false;
        public static RaycastHit[] RaycastAll(Ray ray) => new RaycastHit[0];
    }

    public struct LayerMask
    {
        /// <summary>
        /// Only these built-in layers are known, so a layer added in a project's settings gives -1
        /// here where Unity would find it.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public int value { get; set; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] : "";
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public class Renderer : Component, Runtime.IPlaceholderFill
    {
        public const int PlaceholderMaterialCount = 4;
        Material[] mats = new Material[0];

        public bool enabled { get; set; } = true;
        /// <summary>
        /// True whenever the renderer is enabled and active, while Unity's isVisible means some
        /// camera currently sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        /// <summary>
        /// A unit box at the transform's position, not the world bounds of the mesh or sprite that
        /// Unity gives.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);

        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = value == null ? new Material[0] : (Material[])value.Clone(); }
        /// <summary>
        /// Unlike Unity, reading materials gives the shared materials themselves, not copies made
        /// for this renderer.
        /// </summary>
        public Material[] materials { get => (Material[])mats.Clone(); set => sharedMaterials = value; }
        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }
        public Material material
        {
            // Returns the shared first material and makes one only when the slot is empty, while
            // Unity gives this renderer its own copy of the shared material.
            get { if (mats.Length == 0 || mats[0] == null) sharedMaterial = new Material((Shader)null) { name = "Default-Material" }; return mats[0]; }
            set => sharedMaterial = value;
        }

        void Runtime.IPlaceholderFill.FillPlaceholders(GameObject owner)
        {
            if (mats.Length > 0) return;
            mats = new Material[this is SpriteRenderer || this is ParticleSystemRenderer ? 1 : PlaceholderMaterialCount];
            for (int i = 0; i < mats.Length; i++) mats[i] = new Material((Shader)null) { name = "Material" + i };
            FillMore(owner);
        }
        internal virtual void FillMore(GameObject owner) { }
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteDrawMode drawMode { get; set; }
        internal override void FillMore(GameObject owner) { if (sprite == null) sprite = new Sprite { name = "Sprite" }; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
    }

    public class ParticleSystemRenderer : Renderer { }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    /// <summary>Plays for main.duration of game time (or until stopped when main.loop).</summary>
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float value) => new MinMaxCurve(value);
        }
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color value) => new MinMaxGradient(value);
        }
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.durationValue; set => ps.durationValue = value; }
            public bool loop { get => ps.loopValue; set => ps.loopValue = value; }
            public MinMaxGradient startColor { get => ps.startColorValue; set => ps.startColorValue = value; }
            public MinMaxCurve startSize { get => ps.startSizeValue; set => ps.startSizeValue = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetimeValue; set => ps.startLifetimeValue = value; }
            public float simulationSpeed { get => ps.simulationSpeedValue; set => ps.simulationSpeedValue = value; }
            public bool playOnAwake { get => ps.playOnAwakeValue; set => ps.playOnAwakeValue = value; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.rateValue; set => ps.rateValue = value; }
        }

        float durationValue = 5f, simulationSpeedValue = 1f;
        bool loopValue, playOnAwakeValue = true, emissionEnabled = true;
        MinMaxGradient startColorValue = Color.white;
        MinMaxCurve startSizeValue = 1f, startLifetimeValue = 5f, rateValue = 10f;
        float playStart = -1f;
        bool paused;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying => playStart >= 0 && !paused && gameObject.activeInHierarchy && (loopValue || Time.time - playStart < durationValue);
        public bool isPaused => paused;
        public bool isStopped => !isPlaying && !paused;
        public bool isEmitting => isPlaying && emissionEnabled;
        /// <summary>
        /// Counts seconds since Play and never wraps, while Unity's time for a looping system stays
        /// within duration.
        /// </summary>
        public float time => playStart < 0 ? 0 : Time.time - playStart;
        /// <summary>
        /// Gives 1 or 0 in place of a real count of live particles.
        /// </summary>
        public int particleCount => isEmitting ? 1 : 0;

        public void Play() => Play(true);
        public void Play(bool withChildren) { ForEach(withChildren, p => { if (!p.paused || p.playStart < 0) p.playStart = Time.time; p.paused = false; }); }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        /// <summary>
        /// stopBehavior is ignored and the stop is immediate, while in Unity StopEmitting lets live
        /// particles finish.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => ForEach(withChildren, p => { p.playStart = -1f; p.paused = false; });
        public void Pause(bool withChildren = true) => ForEach(withChildren, p => { if (p.isPlaying) p.paused = true; });
        /// <summary>
        /// Clear and Simulate do nothing here.
        /// </summary>
        public void Clear(bool withChildren = true) { }
        public void Simulate(float t) { }
        /// <summary>
        /// withChildren is ignored and the result is just isPlaying, while Unity's IsAlive stays
        /// true as long as particles remain.
        /// </summary>
        public bool IsAlive(bool withChildren = true) => isPlaying;

        void ForEach(bool withChildren, Action<ParticleSystem> a)
        {
            if (!withChildren) { a(this); return; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) a(p);
        }
    }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Directional;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public enum GradientMode { Blend, Fixed }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] colors = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        GradientAlphaKey[] alphas = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public GradientMode mode { get; set; }
        public GradientColorKey[] colorKeys { get => (GradientColorKey[])colors.Clone(); set => colors = value.OrderBy(k => k.time).ToArray(); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])alphas.Clone(); set => alphas = value.OrderBy(k => k.time).ToArray(); }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        public Color Evaluate(float time)
        {
            var c = Sample(colors.Select(k => (k.time, k.color)).ToArray(), time, (a, b, t) => Color.Lerp(a, b, t), Color.white);
            c.a = Sample(alphas.Select(k => (k.time, k.alpha)).ToArray(), time, Mathf.Lerp, 1f);
            return c;
        }

        T Sample<T>((float time, T value)[] keys, float time, Func<T, T, float, T> lerp, T none)
        {
            if (keys.Length == 0) return none;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    if (mode == GradientMode.Fixed) return keys[i].value;
                    float span = keys[i].time - keys[i - 1].time;
                    return lerp(keys[i - 1].value, keys[i].value, span <= 0 ? 1 : (time - keys[i - 1].time) / span);
                }
            return keys[keys.Length - 1].value;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public class SortingGroup : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public class VideoClip : Object
    {
        public double length { get; set; } = 1.0;
    }

    /// <summary>
    /// No decoder: a video plays for its length (clip.length, else BlankLength seconds) of game time, then raises
    /// loopPointReached and stops (or starts over when isLooping).
    /// </summary>
    public class VideoPlayer : Behaviour
    {
        public const double BlankLength = 1.0;
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler loopPointReached;
        public event EventHandler prepareCompleted;
        public event EventHandler started;
        /// <summary>
        /// Never raised in this stub.
        /// </summary>
        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; }
        public VideoClip clip { get; set; }
        public string url { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPrepared { get; private set; }
        public float playbackSpeed { get; set; } = 1f;
        public RenderTexture targetTexture { get; set; }
        public double length => clip != null ? clip.length : BlankLength;
        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public double time { get => playing ? Math.Min(Time.time - startTime, length) : 0; set { if (playing) startTime = Time.time - (float)value; } }
        /// <summary>
        /// Assumes 30 frames per second, while Unity uses the clip's frame rate.
        /// </summary>
        public long frame => (long)(time * 30);

        bool playing, paused, hooked;
        float startTime, pauseAt;
        readonly Dictionary<ushort, float> volumes = new Dictionary<ushort, float>();

        public void SetDirectAudioVolume(ushort trackIndex, float volume) => volumes[trackIndex] = volume;
        public float GetDirectAudioVolume(ushort trackIndex) => volumes.TryGetValue(trackIndex, out var v) ? v : 1f;

        /// <summary>
        /// Completes at once and raises prepareCompleted before returning, while Unity prepares
        /// asynchronously.
        /// </summary>
        public void Prepare() { isPrepared = true; prepareCompleted?.Invoke(this); }
        public void Play()
        {
            if (paused) { startTime += Time.time - pauseAt; paused = false; return; }
            if (!isPrepared) Prepare();
            playing = true; startTime = Time.time;
            if (!hooked) { hooked = true; Runtime.OnFrame += OnFrame; }
            started?.Invoke(this);
        }
        public void Pause() { if (playing && !paused) { paused = true; pauseAt = Time.time; } }
        public void Stop() { playing = paused = false; Unhook(); }

        void Unhook() { if (hooked) { hooked = false; Runtime.OnFrame -= OnFrame; } }

        void OnFrame()
        {
            if (destroyed || gameObject == null) { Unhook(); return; }
            if (!playing || paused || !isActiveAndEnabled || Time.time - startTime < length) return;
            if (isLooping) startTime = Time.time; else { playing = false; Unhook(); }
            loopPointReached?.Invoke(this);
        }
    }
}
