// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour and Transform,
// written for this project. Objects live in the stand-in's Engine (Engine.cs), which runs their
// life cycle in Unity's order.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceID;
        readonly int instanceID = ++nextInstanceID;
        string objectName = string.Empty;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID()
        {
            return instanceID;
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
                return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return instanceID;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
                Engine.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// A component or child object moves its whole root hierarchy into the DontDestroyOnLoad
        /// scene here, unlike Unity, which does this only for root objects and just logs a warning
        /// for the others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
                go.transform.root.gameObject.scene = Engine.DontDestroyOnLoadScene;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        /// <summary>Instantiates a prefab loaded by Resources.Load: a fresh copy built from its data.</summary>
        public static Object Instantiate(Object original)
        {
            GameObject prefab = original as GameObject ?? (original as Component)?.gameObject;
            // Anything but a prefab loaded through Resources throws here, unlike Unity, which also
            // clones objects already in a scene and objects made with new GameObject.
            if (prefab == null || prefab.prefabData == null)
                throw new ArgumentException("Only prefabs loaded through Resources can be instantiated", nameof(original));
            GameObject copy = PrefabLoader.Build(prefab.prefabData, prefab.prefabPath, false);
            copy.name = prefab.name + "(Clone)";
            if (original is Component)
                return copy.GetComponent(original.GetType());
            return copy;
        }

        public static Object FindObjectOfType(Type type)
        {
            // Only components are searched, so asking for GameObject gives null here, unlike
            // Unity, which also finds game objects.
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                        return c;
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            // As in FindObjectOfType, only components are collected, so the GameObject type gives
            // an empty array here, unlike Unity.
            foreach (GameObject go in Engine.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is T t && !c.destroyed)
                            found.Add(t);
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene scene;
        internal bool isPrefabAsset;
        internal PrefabLoader.Node prefabData;
        internal string prefabPath;
        bool activeSelfValue = true;

        /// <summary>
        /// Any string is taken as the tag and any number as the layer, unlike Unity, which throws
        /// for a tag not defined in its tag manager and logs an error for a layer outside 0 to 31.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isPrefabAsset = PrefabLoader.BuildingAsset;
            scene = Engine.SceneForNewObjects;
            AddComponentInternal(new Transform());
            if (!isPrefabAsset)
                Engine.Register(this);
            foreach (Type t in components)
                AddComponent(t);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isPrefabAsset)
                    return false;
                for (Transform t = transform; t != null; t = t.parentInternal)
                    if (!t.gameObject.activeSelfValue)
                        return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue)
                return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive)
                Engine.OnActiveChanged(this, isActive);
        }


        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            // Nothing stops a second Transform from being added here, unlike Unity, which refuses
            // to add a second Transform to a game object.
            Component c = (Component)Activator.CreateInstance(componentType, true);
            SerializedDefaults(c);
            AddComponentInternal(c);
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1 })
                    if (t != null && GetComponent(t) == null)
                        AddComponent(t);
            Engine.OnComponentAdded(c);
            return c;
        }

        /// <summary>As Unity's serialization does, a serialized string, array, list or serializable class field is never null.</summary>
        static void SerializedDefaults(object target)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.IsNotSerialized || f.GetValue(target) != null)
                        continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string))
                        f.SetValue(target, string.Empty);
                    else if (ft.IsArray && ft.GetArrayRank() == 1 && !ft.GetElementType().IsArray)
                        f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                        f.SetValue(target, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
                             && (ft.IsSerializable || ft == typeof(AnimationCurve)) && ft.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(target, Activator.CreateInstance(ft));
                }
        }

        void AddComponentInternal(Component c)
        {
            c.gameObjectInternal = this;
            components.Add(c);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
                if (c is T t && !c.destroyed)
                    found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(this, includeInactive, found);
            return found.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy && !go.isPrefabAsset)
                return;
            foreach (Component c in go.components)
                if (c is T t && !c.destroyed)
                    found.Add(t);
            foreach (Transform child in go.transform.children)
                CollectInChildren(child.gameObject, includeInactive, found);
        }

        /// <summary>Finds an active game object by name, or by a path of names separated by '/'.</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.name != path[path.Length - 1] || !go.activeInHierarchy)
                    continue;
                Transform t = go.transform;
                int i = path.Length - 1;
                while (i > 0 && t.parentInternal != null && t.parentInternal.gameObject.name == path[i - 1])
                {
                    t = t.parentInternal;
                    i--;
                }
                if (i == 0 && (!name.StartsWith("/") || t.parentInternal == null))
                    return go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectInternal;

        public GameObject gameObject { get { return gameObjectInternal; } }
        public Transform transform { get { return gameObjectInternal.transform; } }

        public override string name
        {
            get { return gameObjectInternal.name; }
            set { gameObjectInternal.name = value; }
        }

        public string tag
        {
            get { return gameObjectInternal.tag; }
            set { gameObjectInternal.tag = value; }
        }


        public Component GetComponent(Type type) { return gameObjectInternal.GetComponent(type); }
        public T GetComponent<T>() { return gameObjectInternal.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObjectInternal.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObjectInternal.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectInternal.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObjectInternal.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectInternal.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (value == enabledValue)
                    return;
                enabledValue = value;
                Engine.OnEnabledChanged(this, value);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledValue && !destroyed && gameObject.activeInHierarchy; }
        }
    }

    public enum Space { World, Self }

    public class Transform : Component
    {
        internal Transform parentInternal;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentInternal; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentInternal)
                return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentInternal != null)
                parentInternal.children.RemoveAll(x => ReferenceEquals(x, this));
            parentInternal = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                gameObject.scene = newParent.gameObject.scene;
            }
            else if (!gameObject.isPrefabAsset)
            {
                gameObject.scene = Engine.SceneForNewObjects;
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent != null ? newParent.lossyScale : Vector3.one;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive)
                Engine.OnActiveChanged(gameObject, isActive);
        }

        static float Divide(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentInternal != null)
                    t = t.parentInternal;
                return t;
            }
        }


        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                t = t.children.Find(c => c.gameObject.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public Vector3 position
        {
            get { return parentInternal != null ? parentInternal.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parentInternal != null ? parentInternal.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return parentInternal != null ? parentInternal.rotation * localRotation : localRotation; }
            set { localRotation = parentInternal != null ? Quaternion.Inverse(parentInternal.rotation) * value : value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentInternal != null ? Vector3.Scale(parentInternal.lossyScale, localScale) : localScale; }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentInternal != null ? parentInternal.TransformPoint(p) : p;
        }

        public Vector3 TransformPoint(float x, float y, float z)
        {
            return TransformPoint(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parentInternal != null)
                point = parentInternal.InverseTransformPoint(point);
            Vector3 p = Quaternion.Inverse(localRotation) * (point - localPosition);
            return new Vector3(Divide(p.x, localScale.x), Divide(p.y, localScale.y), Divide(p.z, localScale.z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 TransformDirection(float x, float y, float z)
        {
            return rotation * new Vector3(x, y, z);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
                localRotation = localRotation * q;
            else
                rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        }
    }
}
