/*
 * Extension helpers that walk a transform hierarchy recursively, depth-first and in child order,
 * to find the first or all objects matching a tag, name, name fragment or component, or to lazily
 * enumerate descendants. The search methods test the starting object before its children, while
 * the Enumerate iterators yield only descendants. Other helpers reparent without changing local
 * offsets, get or add a component, apply an alpha to every UIWidget in a subtree, and format a
 * colour as hex.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace UnityHelpers
{
    public static class GameObjectExtensions
    {

        /// <summary>
        /// Returns the first match in pre-order, self included, or null when nothing in the subtree
        /// carries the tag.
        /// </summary>
        public static GameObject FindGameObjectWithTagInChilds(this GameObject gameObject, string tag)
        {
            if (gameObject.tag.Equals(tag))
            {
                return gameObject;
            }

            // Iterating a Transform visits its direct children, active or not; the recursion
            // handles deeper levels.
            foreach (Transform childTransform in gameObject.transform)
            {
                GameObject requestedObject = childTransform.gameObject.FindGameObjectWithTagInChilds(tag);
                if (requestedObject != null)
                {
                    return requestedObject;
                }
            }

            return null;
        }

        public static GameObject FindGameObjectWithNameInChilds(this GameObject gameObject, string name)
        {
            if (gameObject.name.Equals(name))
            {
                return gameObject;
            }

            foreach (Transform childTransform in gameObject.transform)
            {
                GameObject requestedObject = childTransform.gameObject.FindGameObjectWithNameInChilds(name);
                if (requestedObject != null)
                {
                    return requestedObject;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns an empty list, never null, when nothing matches; self comes first, then each
        /// child's subtree in order.
        /// </summary>
        public static List<GameObject> FindAllGameObjectsWithNameInChilds(this GameObject gameObject, string name)
        {
            List<GameObject> go = new List<GameObject>();
            if (gameObject.name.Equals(name))
            {
                go.Add(gameObject);
            }

            foreach (Transform childTransform in gameObject.transform)
            {
				go.AddRange(childTransform.gameObject.FindAllGameObjectsWithNameInChilds(name));
            }

            return go;
        }

		public static List<GameObject> FindAllGameObjectsContainingStringInChilds(this GameObject gameObject, string name)
		{
			List<GameObject> go = new List<GameObject>();
			// Case-sensitive substring test; an empty string matches every object in the subtree.
			if (gameObject.name.Contains(name))
			{
				go.Add(gameObject);
			}
			
			foreach (Transform childTransform in gameObject.transform)
			{
				go.AddRange(childTransform.gameObject.FindAllGameObjectsContainingStringInChilds(name));
			}
			
			return go;
		}


        /// <summary>
        /// Despite the name, returns the components themselves, at most one per object, since
        /// GetComponent yields only the first.
        /// </summary>
        public static List<T> FindAllGameObjectsWithComponentInChilds<T>(this GameObject gameObject) where T : Component
        {
            List<T> go = new List<T>();

            T component = (T)gameObject.GetComponent(typeof(T));
            if (component != null)
            {
                go.Add(component);
            }

            foreach (Transform childTransform in gameObject.transform)
            {
                go.AddRange(childTransform.gameObject.FindAllGameObjectsWithComponentInChilds<T>());
            }

            return go;
        }

        /// <summary>
        /// Like the tag search: self first, then each child's subtree, returning the first
        /// component found or null.
        /// </summary>
        public static T FindGameObjectWithComponentInChilds<T>(this GameObject gameObject) where T : Component
        {
            T component = (T)gameObject.GetComponent(typeof(T));
            if (component != null)
            {
                return component;
            }

            foreach (Transform childTransform in gameObject.transform)
            {
                component = childTransform.gameObject.FindGameObjectWithComponentInChilds<T>();
                if (component != null)
                {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Assigning parent keeps the world pose and recomputes the locals, so saving and restoring
        /// them keeps the child's old offsets relative to the new parent: a local position of
        /// (1,0,0) stays (1,0,0) and the world position moves.
        /// </summary>
        public static void SetParentWithoutChangingLocalTransformations(Transform parent, Transform child)
        {
            Vector3 localPos = child.localPosition;
            Vector3 localScale = child.localScale;
            Quaternion localRotation = child.localRotation;

            child.parent = parent;
            child.localPosition = localPos;
            child.localScale = localScale;
            child.localRotation = localRotation;
        }

        //safe method returning given component, creates it if is not existing
        public static T SafeComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                // Adds the component only when none exists, so a second call returns the one added
                // by the first.
                component = gameObject.AddComponent<T>();
            }

            return component;
        }

        //Method Get On Self (if is not existing will search in childs)
        public static T GetComponentOnSelfOrInChilds<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                // GetComponentInChildren also checks the object itself and by default skips
                // inactive objects, unlike the Transform walks in this class.
                component = gameObject.GetComponentInChildren<T>();
            }

            return component;
        }

        /// <summary>
        /// Same result as FindAllGameObjectsWithComponentInChilds, inactive children included.
        /// </summary>
        public static List<T> GetComponentSOnSelfOrInChilds<T>(this GameObject gameObject) where T : Component
        {
            List<T> go = new List<T>();

            T component = gameObject.GetComponent<T>();
            if (component != null)
            {
                go.Add(component);
            }

            foreach (Transform childTransform in gameObject.transform)
            {
                go.AddRange(childTransform.gameObject.GetComponentSOnSelfOrInChilds<T>());
            }

            return go;
        }

        /// <summary>
        /// Lazy pre-order walk that leaves out the root: for A with children B (which has child C)
        /// and D, it yields B, C, D.
        /// </summary>
        public static IEnumerable<Transform> Enumerate(this Transform transform)
        {
            foreach (Transform child in transform)
            {
                yield return child;
                foreach (var grandchild in Enumerate(child))
                {
                    yield return grandchild;
                }
            }
        }

        public static IEnumerable<GameObject> Enumerate(this GameObject gameObject)
        {
            foreach (Transform child in gameObject.transform)
            {
                yield return child.gameObject;
                // Reuses the Transform overload for deeper levels and maps each result to its
                // GameObject.
                foreach (var grandchild in Enumerate(child))
                {
                    yield return grandchild.gameObject;
                }
            }
        }

        public static IEnumerable<GameObject> Enumerate(this Component component)
        {
            return component.gameObject.Enumerate();
        }

        /// <summary>
        /// Objects without T are not yielded, but their children are still searched.
        /// </summary>
        public static IEnumerable<GameObject> Enumerate<T>(this GameObject gameObject) where T:Component
        {
            foreach (Transform child in gameObject.transform)
            {
                var childGO = child.gameObject;
                var component = childGO.GetComponent<T>();
                if (component != null)
                {
                    yield return childGO;
                }

                foreach (var grandchild in childGO.Enumerate<T>())
                {
                    yield return grandchild;
                }
            }
        }

        public static IEnumerable<GameObject> Enumerate<T>(this Component component) where T:Component
        {
            return component.gameObject.Enumerate<T>();
        }

        public static void SetAlphaRecirsive(this GameObject gameObject, float alpha)
        {
            // Objects without a UIWidget are skipped, but their children still get the alpha.
            UIWidget widget = gameObject.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.alpha = alpha;
            }

            foreach (Transform childTransform in gameObject.transform)
            {
                childTransform.gameObject.SetAlphaRecirsive(alpha);
            }
        }

        public static string ToHexString(this Color color)
        {
            // The Color32 conversion clamps each channel to 0–255; the output is uppercase RRGGBB
            // with alpha dropped, so (1, 0, 0) gives "FF0000".
            var col32 = (Color32)color;
            string hexStr;
            hexStr = col32.r.ToString("X2") + col32.g.ToString("X2") + col32.b.ToString("X2");
            return hexStr;
        }
    }
}
