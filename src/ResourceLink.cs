/*
 * Inspector attribute that carries a type and a GameObject reference for the field it marks.
 */
using System;
using UnityEngine;

public class ResourceLink : PropertyAttribute
{
	public Type _type = typeof(GameObject);
	private GameObject _object;

	public ResourceLink (Type type = null)
	{
		_type = type;
	}

	public GameObject Object {
		get { return _object; }
		set { _object = value; }
	}
}
