// Stand-in for UnityEngine, which can't run here: a plain object tree with only the members that
// the mod and its host call. It renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";

        private bool destroyed;

        public virtual string name
        {
            get { return this.objectName; }
            set { this.objectName = value; }
        }

        public static implicit operator bool(Object _object)
        {
            return !ReferenceEquals(_object, null) && !_object.destroyed;
        }

        /// <summary>
        /// Unity copies any Object and throws ArgumentException on null; this stub copies only
        /// GameObjects, so other types fail the cast and null throws NullReferenceException.
        /// </summary>
        public static T Instantiate<T>(T _original) where T : Object
        {
            GameObject copy = ((GameObject)(object)_original).Copy();
            copy.name = _original.name + "(Clone)";
            return (T)(object)copy;
        }

        public static void DestroyImmediate(Object _object)
        {
            // Unity also destroys a GameObject's components and children and detaches it; here a
            // GameObject is only flagged and stays among its parent's children.
            _object.destroyed = true;
            if (_object is Component component)
            {
                component.gameObject.components.Remove(component);
            }
        }
    }

    public class GameObject : Object
    {
        public readonly List<Component> components = new List<Component>();

        public readonly Transform transform;

        /// <summary>
        /// In Unity this is read-only and set through SetActive; here code may also write the
        /// field.
        /// </summary>
        public bool activeSelf = true;

        public GameObject(string _name)
        {
            this.name = _name;
            this.transform = this.AddComponent<Transform>();
        }

        public void SetActive(bool _value)
        {
            this.activeSelf = _value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            this.components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            return this.components.Find(c => c is T) as T;
        }

        /// <summary>
        /// Copies this object, its components and its children; the copy's Transform stands where
        /// this one does, with no parent.
        /// </summary>
        internal GameObject Copy()
        {
            GameObject copy = new GameObject(this.name);
            copy.activeSelf = this.activeSelf;
            copy.transform.localPosition = this.transform.localPosition;
            copy.transform.localRotation = this.transform.localRotation;
            foreach (Component component in this.components)
            {
                if (!(component is Transform))
                {
                    // Unity redirects references inside the copied hierarchy to the copies; this
                    // shallow clone keeps them pointing at the original's objects.
                    Component clone = component.Clone();
                    clone.gameObject = copy;
                    copy.components.Add(clone);
                }
            }
            foreach (Transform child in this.transform.children)
            {
                child.gameObject.Copy().transform.parent = copy.transform;
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public override string name
        {
            get { return this.gameObject.name; }
            set { this.gameObject.name = value; }
        }

        public Transform transform
        {
            get { return this.gameObject.transform; }
        }

        public T GetComponent<T>() where T : class
        {
            return this.gameObject.GetComponent<T>();
        }

        /// <summary>
        /// The components of type T on this object and its children, leaving out inactive objects and
        /// all that is below them.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : class
        {
            List<T> found = new List<T>();
            this.transform.Collect(found);
            return found.ToArray();
        }

        internal Component Clone()
        {
            return (Component)this.MemberwiseClone();
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;

        public readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;

        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return this.parentTransform; }
            // Unity keeps the world position when the parent changes; here localPosition stays as
            // it was.
            set
            {
                this.parentTransform?.children.Remove(this);
                this.parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform Find(string _name)
        {
            // Unity also accepts paths such as "a/b"; here only a direct child with exactly this
            // name is found.
            return this.children.Find(c => c.name == _name);
        }

        public void SetLocalPositionAndRotation(Vector3 _position, Quaternion _rotation)
        {
            this.localPosition = _position;
            this.localRotation = _rotation;
        }

        internal void Collect<T>(List<T> _found) where T : class
        {
            if (!this.gameObject.activeSelf)
            {
                return;
            }
            foreach (Component component in this.gameObject.components)
            {
                if (component is T match)
                {
                    _found.Add(match);
                }
            }
            foreach (Transform child in this.children)
            {
                child.Collect(_found);
            }
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the routine through at once, nested routines included: nothing here waits for a frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator _routine)
        {
            while (_routine.MoveNext())
            {
                if (_routine.Current is IEnumerator nested)
                {
                    this.StartCoroutine(nested);
                }
            }
            return new Coroutine();
        }
    }

    public class Coroutine
    {
    }

    public class Renderer : Component
    {
        private Material[] materialArray = new Material[0];

        public bool forceRenderingOff;

        public Material material
        {
            // Unity's getter gives a per-renderer copy of the material; here the shared object
            // itself comes back.
            get { return this.materialArray[0]; }
            set { this.materialArray = new Material[] { value }; }
        }

        public Material[] materials
        {
            get { return (Material[])this.materialArray.Clone(); }
            set { this.materialArray = value; }
        }
    }

    public class MeshFilter : Component
    {
    }

    public class Collider : Component
    {
    }

    public class HingeJoint : Component
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Animator : Component
    {
        public RuntimeAnimatorController runtimeAnimatorController;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public Material(string _name)
        {
            this.name = _name;
        }

        public Material(Material _source)
        {
            this.name = _source.name;
            this.colors = new Dictionary<string, Color>(_source.colors);
            this.vectors = new Dictionary<string, Vector4>(_source.vectors);
        }

        public void SetColor(string _property, Color _color)
        {
            this.colors[_property] = _color;
        }

        public Color GetColor(string _property)
        {
            Color color;
            return this.colors.TryGetValue(_property, out color) ? color : default(Color);
        }

        public void SetVector(string _property, Vector4 _vector)
        {
            this.vectors[_property] = _vector;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float _r, float _g, float _b, float _a = 1f)
        {
            this.r = _r;
            this.g = _g;
            this.b = _b;
            this.a = _a;
        }

        public static implicit operator Vector4(Color _color)
        {
            return new Vector4(_color.r, _color.g, _color.b, _color.a);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float _x, float _y, float _z)
        {
            this.x = _x;
            this.y = _y;
            this.z = _z;
        }
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float _x, float _y, float _z, float _w)
        {
            this.x = _x;
            this.y = _y;
            this.z = _z;
            this.w = _w;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static readonly Quaternion identity = new Quaternion { w = 1f };
    }
}
