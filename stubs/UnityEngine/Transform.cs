// Stand-in for the engine's transforms, geometry and small value types: Transform and
// RectTransform (parent, children, Find, IsChildOf, position, rect), Vector3, Rect, Bounds,
// Color, LayerMask, Mathf and RectTransformUtility, with plain arithmetic only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;

        public Vector3 position { get; set; }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value); }
        }

        public Transform root { get { return _parent == null ? this : _parent.root; } }
        public int childCount { get { return Children.Count; } }

        public Transform GetChild(int index) { return Children[index]; }

        /// <summary>
        /// worldPositionStays is ignored and position is left as it is. In Unity, false keeps the
        /// local position, so the world position moves with the new parent.
        /// </summary>
        public void SetParent(Transform value, bool worldPositionStays = true)
        {
            bool before = gameObject.activeInHierarchy;
            _parent?.Children.Remove(this);
            _parent = value;
            value?.Children.Add(this);
            if (value == null && !gameObject.Destroyed) gameObject.SceneHandle = SceneManagement.SceneManager.GetActiveScene().handle;
            gameObject.NotifyActivation(before);
        }

        /// <summary>A path of child names separated by '/', such as "Headline/Text".</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.Children.Find(child => child.name == part);
                if (current == null) return null;
            }
            return current;
        }

        /// <summary>True for the transform itself and for any descendant of parent.</summary>
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
                if (t == parent) return true;
            return false;
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in Children)
                foreach (Transform nested in child.SelfAndDescendants())
                    yield return nested;
        }

        public IEnumerator GetEnumerator() { return Children.GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Rect rect { get; set; }
    }

    public static class RectTransformUtility
    {
        /// <summary>The child's rect placed at its position relative to the root's position.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            // Unity encloses the corners of every RectTransform under child, in root's local space
            // with rotation and scale. This stub uses child's own rect alone, shifted by the
            // difference of positions, and a plain Transform gives a zero-size box.
            Rect rect = child is RectTransform rectTransform ? rectTransform.rect : default(Rect);
            Vector3 offset = child.position - root.position;
            return new Bounds(new Vector3(offset.x + rect.center.x, offset.y + rect.center.y, 0f),
                new Vector3(rect.width, rect.height, 0f));
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
        public Vector3 center { get { return new Vector3(x + width / 2f, y + height / 2f, 0f); } }
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; }
        public Vector3 size { get; }
        public Vector3 extents { get { return size * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1f, 1f, 1f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
    }

    public struct LayerMask
    {
        public int value { get; set; }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) { return Math.Max(min, Math.Min(max, value)); }
        public static float Clamp(float value, float min, float max) { return Math.Max(min, Math.Min(max, value)); }
        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
    }
}
