/*
 * Static helpers that clone a prefab under a parent, keeping the prefab's local position, with
 * small or full scale, and that search a GameObject and its ancestors for a component.
 */
using System;
using UnityEngine;

public class GuiHelpers
{
	public static GameObject AddFeedbackAtOwnPosition(GameObject parent, GameObject prefab)
	{
		var go = UnityEngine.Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null) {
			var t = go.transform;
			// Assigning parent keeps the world position, so the prefab's local position is copied
			// afterwards; with a null parent the clone keeps the prefab's own transform.
			t.parent = parent.transform;
			t.transform.localPosition = prefab.transform.localPosition;
			t.localRotation = Quaternion.identity;
			t.localScale = new Vector3(0.05f, 0.05f, 1f);
			go.layer = parent.layer;
		}
		return go;
	}

	public static GameObject AddFullscreenAtOwnPosition(GameObject parent, GameObject prefab)
	{
		var go = UnityEngine.Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null) {
			var t = go.transform;
			t.parent = parent.transform;
			t.transform.localPosition = prefab.transform.localPosition;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)	{
			return default(T);
		}

		// Checks the object itself first, then walks up until a match or the root; no match
		// returns null.
		var comp = go.GetComponent<T>();
		if (comp == null) {

			Transform t = go.transform.parent;
			while (t != null && comp == null) {
				comp = t.gameObject.GetComponent<T>();
				t = t.parent;
			}
		}

		return comp;
	}
}
