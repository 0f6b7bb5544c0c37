// Stand-in for Unity's Transform: a parent/child tree whose world values follow the parent's
// position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        /// <summary>
        /// Internal in this stub, so scripts can't assign localRotation, which Unity exposes
        /// publicly.
        /// </summary>
        [SerializeField] internal Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// No setter here, unlike Unity, where assigning parent reparents the transform.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Vector3 position
        {
            get { return ReferenceEquals(parentTransform, null) ? localPosition : parentTransform.ToWorld(localPosition); }
            set { localPosition = ReferenceEquals(parentTransform, null) ? value : parentTransform.ToLocal(value); }
        }

        public Quaternion rotation
        {
            get { return ReferenceEquals(parentTransform, null) ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = ReferenceEquals(parentTransform, null) ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return ReferenceEquals(parentTransform, null) ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }

        /// <summary>
        /// Matches only a direct child's exact name; Unity's Find also follows slash-separated
        /// paths deeper into the hierarchy.
        /// </summary>
        public Transform Find(string n)
        {
            foreach (Transform child in children)
            {
                if (child.name == n)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Internal here, while Unity's SetParent is public to scripts.
        /// </summary>
        internal void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            Engine.ChangeHierarchy(gameObject, () =>
            {
                Attach(newParent);
                if (worldPositionStays)
                {
                    position = worldPosition;
                    rotation = worldRotation;
                    localScale = ReferenceEquals(newParent, null) ? worldScale : Divide(worldScale, newParent.lossyScale);
                }
            });
        }

        internal void Attach(Transform newParent)
        {
            if (!ReferenceEquals(parentTransform, null))
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = newParent;
            if (!ReferenceEquals(newParent, null))
            {
                newParent.children.Add(this);
            }
        }

        private Vector3 ToWorld(Vector3 point)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return ReferenceEquals(parentTransform, null) ? inParent : parentTransform.ToWorld(inParent);
        }

        private Vector3 ToLocal(Vector3 point)
        {
            Vector3 inParent = ReferenceEquals(parentTransform, null) ? point : parentTransform.ToLocal(point);
            return Divide(Quaternion.Inverse(localRotation) * (inParent - localPosition), localScale);
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);
        }
    }
}
