// Stand-in for the engine's Transform: the hierarchy with a stable sibling order, local
// position/rotation/scale, and world values composed through the parents' matrices.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 lPosition = position;
            Quaternion lRotation = rotation;
            Vector3 lScale = lossyScale;
            bool lWasActive = m_GameObject.activeInHierarchy;
            SetParentRaw(parent);
            if (worldPositionStays)
            {
                position = lPosition;
                rotation = lRotation;
                Vector3 lParentScale = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(Divide(lScale.x, lParentScale.x), Divide(lScale.y, lParentScale.y), Divide(lScale.z, lParentScale.z));
            }
            bool lIsActive = m_GameObject.activeInHierarchy;
            if (lIsActive && !lWasActive)
            {
                Engine.Activate(m_GameObject);
            }
            else if (!lIsActive && lWasActive)
            {
                Engine.Deactivate(m_GameObject);
            }
        }

        static float Divide(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        internal void SetParentRaw(Transform parent)
        {
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            else
            {
                Engine.RemoveRoot(m_GameObject);
            }
            m_Parent = parent;
            if (parent != null)
            {
                parent.m_Children.Add(this);
            }
            else if (!m_GameObject.m_Destroyed)
            {
                Engine.AddRoot(m_GameObject);
            }
        }

        public Transform root
        {
            get
            {
                Transform lTransform = this;
                while (lTransform.m_Parent != null)
                {
                    lTransform = lTransform.m_Parent;
                }
                return lTransform;
            }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_Children[index];
        }

        public IEnumerator GetEnumerator()
        {
            // Enumeration walks a copy of the child list taken when it starts, so children added
            // or reparented during a foreach do not change what is visited. Unity's enumerator
            // reads the live child list by index instead.
            return m_Children.ToArray().GetEnumerator();
        }

        public Transform Find(string name)
        {
            Transform lTransform = this;
            foreach (string lPart in name.Split('/'))
            {
                Transform lNext = null;
                foreach (Transform lChild in lTransform.m_Children)
                {
                    if (lChild.name == lPart)
                    {
                        lNext = lChild;
                        break;
                    }
                }
                if (lNext == null)
                {
                    return null;
                }
                lTransform = lNext;
            }
            return lTransform;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 lLocal = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return m_Parent == null ? lLocal : m_Parent.localToWorldMatrix * lLocal;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.localToWorldMatrix.MultiplyPoint(localPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale); }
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

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            return localToWorldMatrix.MultiplyPoint(position);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            return worldToLocalMatrix.MultiplyPoint(position);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public void Rotate(Vector3 eulerAngles)
        {
            localRotation = localRotation * Quaternion.Euler(eulerAngles);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle));
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 lForward = worldPosition - position;
            if (lForward != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(lForward);
            }
        }
    }
}
