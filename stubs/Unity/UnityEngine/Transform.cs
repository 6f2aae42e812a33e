// Stand-in for Unity's Transform and RectTransform: the hierarchy and local/world placement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each transform's local position, rotation and scale, with a parent link and an ordered
    /// child list. World values are worked out on every read by walking up the parents, and the
    /// world setters turn a value back into the parent's space. SetParent keeps the old and new
    /// parents' child lists in step, and it passes any change of activity to
    /// Engine.PropagateActivation.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        #region Fields
        [SerializeField] internal Vector3 mLocalPosition = Vector3.zero;
        [SerializeField] internal Quaternion mLocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 mLocalScale = Vector3.one;
        [NonSerialized] internal Transform mParent;
        [NonSerialized] internal List<Transform> mChildren = new List<Transform>();
        #endregion

        #region Hierarchy
        public Transform parent
        {
            get { return mParent; }
            set { SetParent(value, true); }
        }

        public int childCount { get { return mChildren.Count; } }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == mParent)
            {
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;

            if (mParent != null)
            {
                mParent.mChildren.Remove(this);
            }
            mParent = p;
            if (p != null)
            {
                p.mChildren.Add(this);
            }

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = p == null ? Vector3.one : p.lossyScale;
                mLocalScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
            }

            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive)
            {
                Engine.PropagateActivation(gameObject, isActive);
            }
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        public Transform GetChild(int index)
        {
            return mChildren[index];
        }

        public IEnumerator GetEnumerator()
        {
            return mChildren.ToList().GetEnumerator();
        }

        /// <summary>
        /// A root transform reads 0 here, and SetSiblingIndex leaves it alone, unlike Unity, which
        /// orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex()
        {
            return mParent == null ? 0 : mParent.mChildren.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (mParent == null)
            {
                return;
            }
            List<Transform> siblings = mParent.mChildren;
            siblings.Remove(this);
            siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.mParent)
            {
                if (t == p)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Placement
        public Vector3 localPosition
        {
            get { return mLocalPosition; }
            set { mLocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return mLocalRotation; }
            set { mLocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return mLocalScale; }
            set { mLocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return mLocalRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
            set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            // Scale is applied per axis from lossyScale before rotation. Under rotated parents
            // that are scaled unevenly, this does not reproduce the skew that Unity's full matrix
            // gives.
            return position + rotation * Vector3.Scale(lossyScale, p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        public Vector3 TransformDirection(Vector3 d)
        {
            return rotation * d;
        }

        /// <summary>Moves along the transform's own axes (Space.Self).</summary>
        public void Translate(Vector3 translation)
        {
            position += TransformDirection(translation);
        }

        /// <summary>Rotates around an axis of the transform's own space (Space.Self).</summary>
        public void Rotate(Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            localRotation = mLocalRotation * q;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target)
        {
            Vector3 direction = target.position - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }
        #endregion
    }

    /// <summary>
    /// Every GameObject of the stand-in carries a RectTransform; for a UI element the size and pivot
    /// give its rectangle around the local position.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
    }
}
