using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects every object below a parent, children before their own children, in sibling order.
/// </summary>
public static class GetAllChildObjects
{
	/// <summary>
	/// All descendants of obj, not obj itself. A chat cell's "MessageBox/Name" is found as well as
	/// the cell, and a parent whose children have no children of their own gives just its children.
	/// </summary>
	public static List<GameObject> GetAll(GameObject obj)
	{
		List<GameObject> allChildren = new List<GameObject>();
		AddChildren(obj.transform, allChildren);
		return allChildren;
	}

	private static void AddChildren(Transform parent, List<GameObject> allChildren)
	{
		foreach (Transform child in parent)
		{
			allChildren.Add(child.gameObject);
			AddChildren(child, allChildren);
		}
	}
}
