// Stand-in for Unity's rendering side: renderers, Material, Sprite, sorting layers, Animator,
// Animation, Camera and the DepthOfField image effect, written for this project. Nothing is drawn:
// these keep the values set on them (colour, enabled, sorting, positions, parameters, text) so that
// the start program can show them, and the Camera converts screen points to the world.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        Shader()
        {
        }

        /// <summary>Every name gives a shader here (one per name): nothing is compiled.</summary>
        public static Shader Find(string name)
        {
            return (Shader)Resources.SharedAsset(typeof(Shader), name);
        }
    }

    /// <summary>A sprite asset, named in prefab data.</summary>
    public class Sprite : Object
    {
        Sprite()
        {
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal Renderer owner;

        public Shader shader;
        public Color color = Color.white;
        public Vector2 mainTextureScale = new Vector2(1f, 1f);
        public Vector2 mainTextureOffset = Vector2.zero;

        // Materials named in prefab data are made by Resources.SharedAsset with this one.
        Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            foreach (KeyValuePair<string, float> p in source.floats)
                floats[p.Key] = p.Value;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float value) ? value : 0f;
        }
    }

    /// <summary>The project's sorting layers, in order: "Default" then "Layer1" ... "Layer20".</summary>
    public struct SortingLayer
    {
        // Unity's sorting layer ids are unique ids, not the order value; Default is 0, "Layer<n>" has id 1000 + n.
        const int LayerCount = 20;
        const int IdBase = 1000;

        static int ValueFromID(int id)
        {
            if (id == 0)
                return 0;
            return id > IdBase && id <= IdBase + LayerCount ? id - IdBase : -1;
        }

        public static int NameToID(string name)
        {
            int value = ValueFromName(name);
            return value > 0 ? IdBase + value : 0;
        }

        public static string IDToName(int id)
        {
            int value = ValueFromID(id);
            if (value < 0)
                return "<unknown layer>";
            return value == 0 ? "Default" : "Layer" + value;
        }

        public static int GetLayerValueFromName(string name)
        {
            return Math.Max(ValueFromName(name), 0);
        }

        static int ValueFromName(string name)
        {
            if (name == "Default")
                return 0;
            if (name != null && name.StartsWith("Layer", StringComparison.Ordinal)
                && int.TryParse(name.Substring(5), out int n) && n >= 1 && n <= LayerCount && name == "Layer" + n)
                return n;
            return -1;
        }

        internal static bool IsValidID(int id)
        {
            return ValueFromID(id) >= 0;
        }
    }

    /// <summary>A Component (not a Behaviour) with its own enabled flag, as in Unity.</summary>
    public class Renderer : Component
    {
        Material materialValue;
        int layerID;

        public bool enabled = true;
        public int sortingOrder;

        public Material sharedMaterial
        {
            get { return materialValue; }
            set { materialValue = value; }
        }

        /// <summary>As in Unity, reading it gives this renderer its own copy of the material, made once.</summary>
        public Material material
        {
            get
            {
                if (materialValue != null && materialValue.owner != this)
                {
                    materialValue = new Material(materialValue) { owner = this };
                    materialValue.name += " (Instance)";
                }
                return materialValue;
            }
            set { materialValue = value; }
        }

        /// <summary>An id that is not one of the sorting layers puts the renderer on Default.</summary>
        public int sortingLayerID
        {
            get { return layerID; }
            set { layerID = SortingLayer.IsValidID(value) ? value : 0; }
        }

        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(layerID); }
            set { layerID = SortingLayer.NameToID(value); }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public float startWidth = 1f;
        public float endWidth = 1f;

        /// <summary>Growing keeps the points already set; new ones are at the origin.</summary>
        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, Math.Max(value, 0)); }
        }

        public void SetVertexCount(int count)
        {
            positionCount = count;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return index >= 0 && index < positions.Length ? positions[index] : Vector3.zero;
        }
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
    }

    public struct AnimatorStateInfo
    {
        internal string tag;

        public bool IsTag(string tag)
        {
            return this.tag != null && this.tag == tag;
        }
    }

    /// <summary>
    /// Keeps its parameters (bools, floats, triggers fired). There is no animator controller here: a
    /// prefab may give it one bool parameter (stateParameter) whose value picks the current state's
    /// tag (trueStateTag or falseStateTag), at once, without transition time. With none, no state has a tag.
    /// Triggers stay set, as nothing consumes them; each one counts the times it was fired.
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> triggers = new Dictionary<string, int>();

        public string stateParameter;
        public string trueStateTag;
        public string falseStateTag;

        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool value) && value; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float value) ? value : 0f; }

        public void SetTrigger(string name)
        {
            triggers.TryGetValue(name, out int count);
            triggers[name] = count + 1;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            if (layerIndex == 0 && !string.IsNullOrEmpty(stateParameter))
                info.tag = GetBool(stateParameter) ? trueStateTag : falseStateTag;
            return info;
        }
    }

    /// <summary>Plays one clip of clipLength seconds: isPlaying from Play until that time has passed.</summary>
    public class Animation : Behaviour
    {
        float playStart = float.NegativeInfinity;

        public float clipLength;

        public bool isPlaying { get { return Time.time < playStart + clipLength; } }

        public bool Play()
        {
            if (clipLength <= 0f)
                return false;
            playStart = Time.time;
            return true;
        }
    }

    public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2 }

    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public TransparencySortMode transparencySortMode = TransparencySortMode.Default;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object, or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.SceneObjects())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy)
                        continue;
                    foreach (Component c in go.components)
                        if (c is Camera cam && cam.enabled && !cam.destroyed)
                            return cam;
                }
                return null;
            }
        }

        /// <summary>Screen pixels (bottom-left origin) and a distance z in front of the camera to a world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = Screen.height * 0.5f;
            float x = (position.x - Screen.width * 0.5f) / halfHeight;
            float y = (position.y - halfHeight) / halfHeight;
            float extent = orthographic ? orthographicSize : position.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Transform t = transform;
            return t.position + t.right * (x * extent) + t.up * (y * extent) + t.forward * position.z;
        }

        /// <summary>A ray from the near plane through the screen point: along forward when orthographic, from the eye otherwise.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    using UnityEngine;

    public class DepthOfField : MonoBehaviour
    {
        public float aperture = 0.5f;
        public Transform focalTransform;
    }
}
