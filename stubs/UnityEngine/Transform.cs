// Stand-in for UnityEngine's Transform and RectTransform: position and scale through the parent
// chain. Rotation is kept per object and does not move children.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion rotation = Quaternion.identity;

        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Matches only direct children by exact name. Unity's Transform.Find also takes a path
        /// such as "a/b" and walks down it, which finds nothing here.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);

        public Vector3 lossyScale => parent == null ? localScale : Multiply(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : Divide(value - parent.position, parent.lossyScale);
        }

        public Vector3 TransformPoint(Vector3 point) => position + Multiply(lossyScale, point);

        // Keeps the world position and scale.
        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position, worldScale = lossyScale;
            Link(newParent);
            position = worldPosition;
            localScale = newParent == null ? worldScale : Divide(worldScale, newParent.lossyScale);
            Engine.Wake(gameObject);
        }

        internal void Link(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public void Rotate(Vector3 eulers) => rotation = rotation * Quaternion.Euler(eulers);

        // Puts a RectTransform in this one's place, as Unity does when a UI component is added.
        internal Transform ToRect()
        {
            if (this is RectTransform) return this;
            var rect = new RectTransform { localPosition = localPosition, localScale = localScale, rotation = rotation };
            gameObject.Attach(rect);
            if (parent != null) parent.children[parent.children.IndexOf(this)] = rect;
            rect.parentTransform = parentTransform;
            rect.children.AddRange(children);
            foreach (var child in children) child.parentTransform = rect;
            return rect;
        }

        static Vector3 Multiply(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(Divide(a.x, b.x), Divide(a.y, b.y), Divide(a.z, b.z));
        static float Divide(float a, float b) => b == 0 ? 0 : a / b;
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Holds only the two anchors; Unity's RectTransform also has pivot, sizeDelta and
        /// anchoredPosition, none of which exist here.
        /// </summary>
        public Vector2 anchorMin, anchorMax;
    }
}
