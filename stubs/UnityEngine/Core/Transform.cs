// Stand-in for the Unity engine: Transform and RectTransform (every object carries a RectTransform).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        private Vector3 euler;

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return parentTransform == null ? this : parentTransform.root; }
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        // The hierarchy stays a tree: a transform set under itself or its own child keeps its parent, with an error.
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            for (Transform t = newParent; t != null; t = t.parentTransform)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot set the parent of '" + gameObject.name + "' to itself or its child");
                    return;
                }
            }
            Vector3 world = position;
            bool wasActive = gameObject.activeInHierarchy;
            var behaviours = GameObject.Behaviours(gameObject).ToList();
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = world;
            }
            if (gameObject.isPrefab || (newParent != null && newParent.gameObject.isPrefab))
            {
                return;
            }
            bool isActive = gameObject.activeInHierarchy;
            foreach (var b in behaviours)
            {
                if (!wasActive && isActive)
                {
                    LifeCycle.Activate(b);
                }
                else if (wasActive && !isActive)
                {
                    LifeCycle.Deactivate(b);
                }
            }
        }

        /// <summary>
        /// Only the parents' positions are added here; Unity also applies each parent's rotation
        /// and scale.
        /// </summary>
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Vector3 localEulerAngles
        {
            get { return euler; }
            set { euler = value; }
        }

        public Vector3 eulerAngles
        {
            // The angles are added axis by axis, whereas Unity combines the parent's rotation with
            // this one as quaternions, so the two agree only for simple cases such as turns about
            // one axis.
            get { return parentTransform == null ? euler : parentTransform.eulerAngles + euler; }
            set { euler = parentTransform == null ? value : value - parentTransform.eulerAngles; }
        }

        public Quaternion localRotation
        {
            get { return Quaternion.Euler(euler); }
            set { euler = value.eulerAngles; }
        }

        public Quaternion rotation
        {
            get { return Quaternion.Euler(eulerAngles); }
            set { eulerAngles = value.eulerAngles; }
        }

        public void Rotate(Vector3 eulers)
        {
            // Unity's Rotate composes the turn with the current rotation in local space; adding
            // Euler components gives the same result only for a turn about one axis.
            euler += eulers;
        }

        public void Rotate(float x, float y, float z)
        {
            Rotate(new Vector3(x, y, z));
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        // A child the missing prefab would hold is made on first ask.
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = current.children.FirstOrDefault(c => c.name == part);
                if (next == null)
                {
                    // Unity's Find returns null for a missing child instead of creating it.
                    next = new GameObject(part, current).transform;
                }
                current = next;
            }
            return current;
        }

        public int GetSiblingIndex()
        {
            return parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null)
            {
                return;
            }
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(System.Math.Max(0, System.Math.Min(index, list.Count)), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            // In Unity, anchoredPosition is measured from the anchor reference point; here it is
            // the local position, whatever the anchors and pivot.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect
        {
            // Unity's rect also widens by (anchorMax - anchorMin) times the parent's size; here
            // anchors are ignored and the size is sizeDelta alone.
            get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); }
        }
    }
}
