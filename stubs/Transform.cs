// A stand-in for the Unity engine (not Unity's own code): the transform hierarchy and its world and
// local poses.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// Setting the parent keeps the world pose.
        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = newParent == null ? scale : Vector3.Scale(scale, Inverse(newParent.lossyScale));
            }
            gameObject.ActiveChanged(wasActive);
        }

        static Vector3 Inverse(Vector3 s) => new Vector3(1f / s.x, 1f / s.y, 1f / s.z);

        public Vector3 position
        {
            get { Alive(); return parent == null ? localPosition : parent.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
            set { Alive(); localPosition = parent == null ? value : parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            // Rotation, scale and parent never call Alive, so they still work on a destroyed
            // transform, while Unity throws MissingReferenceException for any of them.
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parent == null ? local : parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                var local = Matrix4x4.InverseTRS(localPosition, localRotation, localScale);
                return parent == null ? local : local * parent.worldToLocalMatrix;
            }
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            var euler = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) localRotation = localRotation * euler;
            else rotation = euler * rotation;
        }

        /// True for the transform itself and for any transform below parent.
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.parentTransform)
                if (t == parent) return true;
            return false;
        }

        // Takes the place of another transform on the same object (a UI component was added).
        internal void CopyFrom(Transform old)
        {
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
            parentTransform = old.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var child in children) child.parentTransform = this;
            old.destroyed = true;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// These fields are independent here, while in Unity the offsets, anchored position and
        /// size delta are derived from one another and from the anchors.
        /// </summary>
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax, anchoredPosition, sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
    }
}
