// Stand-in for Unity's UnityEngine.Transform and RectTransform: local position/rotation/scale with
// world values computed through the parents, the parent/child hierarchy, Find, sibling order,
// LookAt/Rotate and point conversions. RectTransform keeps its layout values as plain data.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        internal virtual void CopyLocal(Transform other)
        {
            localPos = other.localPos;
            localRot = other.localRot;
            localScl = other.localScl;
        }

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 position
        {
            get { return parentRef == null ? localPos : parentRef.TransformPoint(localPos); }
            set { localPos = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentRef == null ? localRot : parentRef.rotation * localRot; }
            set { localRot = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRot = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentRef == null ? localScl : Vector3.Scale(parentRef.lossyScale, localScl); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPos + localRot * Vector3.Scale(localScl, point);
            return parentRef == null ? p : parentRef.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parentRef != null)
            {
                point = parentRef.InverseTransformPoint(point);
            }
            Vector3 p = Quaternion.Inverse(localRot) * (point - localPos);
            return new Vector3(Divide(p.x, localScl.x), Divide(p.y, localScl.y), Divide(p.z, localScl.z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        private static float Divide(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 1e-10f)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        /// <summary>Rotates by angle degrees around an axis in local space.</summary>
        public void Rotate(Vector3 axis, float angle)
        {
            localRot = localRot * Quaternion.AngleAxis(angle, axis);
        }

        public void Rotate(Vector3 eulers)
        {
            localRot = localRot * Quaternion.Euler(eulers);
        }

        // ---- Hierarchy ----

        public Transform parent
        {
            get { return parentRef; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentRef != null)
                {
                    t = t.parentRef;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (SetParentRaw(parent, worldPositionStays))
            {
                EngineLoop.RefreshHierarchy(go);
            }
        }

        internal bool SetParentRaw(Transform newParent, bool worldPositionStays)
        {
            if (newParent == (object)parentRef)
            {
                return false;
            }
            for (Transform t = newParent; t != null; t = t.parentRef)
            {
                if (t == (object)this)
                {
                    Debug.LogError("Can't parent '" + name + "' under itself or its children.");
                    return false;
                }
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            parentRef?.children.Remove(this);
            parentRef = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScl = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
            }
            return true;
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return children[index];
        }

        /// <summary>A direct child by name, or a path of names "a/b/c".</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.children)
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
                t = next;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentRef)
            {
                if (t == (object)parent)
                {
                    return true;
                }
            }
            return false;
        }

        public int GetSiblingIndex()
        {
            // Every root object gives 0 here, while Unity numbers root objects by their order in
            // the scene.
            return parentRef == null ? 0 : parentRef.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // A root object stays where it is, whereas Unity would move it among the scene's root
            // objects.
            if (parentRef == null)
            {
                return;
            }
            List<Transform> list = parentRef.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public IEnumerator GetEnumerator()
        {
            // Walks a copy of the child list, so reparenting or destroying children inside a
            // foreach doesn't change what it visits. Unity's enumerator reads the live children by
            // index.
            return children.ToArray().GetEnumerator();
        }
    }

    public sealed class RectTransform : Transform
    {
        private Vector2 size;
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);

        internal override void CopyLocal(Transform other)
        {
            base.CopyLocal(other);
            if (other is RectTransform r)
            {
                size = r.size;
                anchorMinValue = r.anchorMinValue;
                anchorMaxValue = r.anchorMaxValue;
                pivotValue = r.pivotValue;
            }
        }

        /// <summary>The position relative to the anchors: kept as the local x and y.</summary>
        public Vector2 anchoredPosition
        {
            // Unity measures anchoredPosition from the anchor reference point, so it equals the
            // local x and y only when that point sits at the parent's pivot. Here the anchors are
            // never used.
            get { return new Vector2(localPos.x, localPos.y); }
            set { localPos = new Vector3(value.x, value.y, localPos.z); }
        }

        public Vector2 sizeDelta
        {
            get { return size; }
            set { size = value; }
        }

        public Vector2 anchorMin
        {
            get { return anchorMinValue; }
            set { anchorMinValue = value; }
        }

        public Vector2 anchorMax
        {
            get { return anchorMaxValue; }
            set { anchorMaxValue = value; }
        }

        public Vector2 pivot
        {
            get { return pivotValue; }
            set { pivotValue = value; }
        }

        public Rect rect
        {
            // Built from sizeDelta alone. Unity adds (anchorMax - anchorMin) times the parent's
            // size, so stretched anchors give a larger rect there. For example, sizeDelta (100,
            // 50) with the default pivot gives x -50, y -25, width 100, height 50.
            get { return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y); }
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
