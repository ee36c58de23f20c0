// Stand-in for the Unity engine: Transform (hierarchy and world/local position, rotation, scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform m_parent;
        private Vector3 m_localPosition;
        private Quaternion m_localRotation = Quaternion.identity;
        private Vector3 m_localScale = Vector3.one;

        protected Transform()
        {
        }

        /// <summary>Takes the place of another transform of the same GameObject (hierarchy and local values).</summary>
        internal void TakeOver(Transform other)
        {
            m_localPosition = other.m_localPosition;
            m_localRotation = other.m_localRotation;
            m_localScale = other.m_localScale;
            m_parent = other.m_parent;
            if (m_parent != null)
            {
                m_parent.children[m_parent.children.IndexOf(other)] = this;
            }
            children.AddRange(other.children);
            foreach (Transform child in children)
            {
                child.m_parent = this;
            }
            other.children.Clear();
            other.isDestroyed = true;
        }

        #region Hierarchy

        public Transform parent
        {
            get => m_parent;
            set => SetParent(value, true);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves under the parent; with worldPositionStays the world position, rotation and scale are kept.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == m_parent)
            {
                return;
            }
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            GameObject oldRoot = root.gameObject;
            m_parent?.children.Remove(this);
            m_parent = parent;
            if (parent != null)
            {
                parent.children.Add(this);
                gameObject.isPrefab = parent.gameObject.isPrefab;
            }
            else
            {
                gameObject.sceneHandle = oldRoot.sceneHandle;
            }
            if (worldPositionStays)
            {
                this.rotation = rotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                m_localScale = Divide(scale, parentScale);
                this.position = position;
            }
            bool isActive = gameObject.activeInHierarchy;
            if (isActive && !wasActive)
            {
                Lifecycle.Activate(gameObject);
            }
            else if (wasActive && !isActive)
            {
                Lifecycle.Deactivate(gameObject);
            }
        }

        public Transform root => m_parent == null ? this : m_parent.root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>The child with the name; a path ("a/b") goes down through the children.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A root transform always gives 0 here, whereas Unity gives its index among the root
        /// objects of its scene.
        /// </summary>
        public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place in this stub, unlike Unity, where SetSiblingIndex
            // also reorders the root objects of a scene.
            if (m_parent == null)
            {
                return;
            }
            m_parent.children.Remove(this);
            m_parent.children.Insert(System.Math.Clamp(index, 0, m_parent.children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }

        #endregion

        #region Position, rotation, scale

        public Vector3 localPosition
        {
            get => m_localPosition;
            set => m_localPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_localRotation;
            set => m_localRotation = value;
        }

        public Vector3 localScale
        {
            get => m_localScale;
            set => m_localScale = value;
        }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        /// <summary>
        /// Unity exposes lossyScale as a public property, but it is internal here. It multiplies
        /// the scales component by component and ignores the skew that rotated parents add.
        /// </summary>
        internal Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => m_localRotation.eulerAngles;
            set => m_localRotation = Quaternion.Euler(value);
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value, Vector3.up);
        }

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.rotation = rotation;
            this.position = position;
        }

        #endregion

        #region Conversions

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 inParent = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, position);
            return m_parent == null ? inParent : m_parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 inParent = m_parent == null ? position : m_parent.InverseTransformPoint(position);
            return Divide(Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition), m_localScale);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 inParent = m_localRotation * Vector3.Scale(m_localScale, vector);
            return m_parent == null ? inParent : m_parent.TransformVector(inParent);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 inParent = m_parent == null ? vector : m_parent.InverseTransformVector(vector);
            return Divide(Quaternion.Inverse(m_localRotation) * inParent, m_localScale);
        }

        private static Vector3 Divide(Vector3 v, Vector3 scale) =>
            new Vector3(scale.x == 0f ? 0f : v.x / scale.x, scale.y == 0f ? 0f : v.y / scale.y, scale.z == 0f ? 0f : v.z / scale.z);

        #endregion

        #region Movement

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion turn = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                m_localRotation = m_localRotation * turn;
            }
            else
            {
                rotation = turn * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        private void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction.x != 0f || direction.y != 0f || direction.z != 0f)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        #endregion
    }
}
