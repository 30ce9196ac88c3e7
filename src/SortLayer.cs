/*
 * Applies the serialized sortingLayer ID in Awake to the sibling SpriteRenderer or MeshRenderer
 * chosen by rendererTypeInUse; the chosen component must be present.
 */
using UnityEngine;

public class SortLayer : MonoBehaviour 
{
	public int sortingLayer;
	public enum RendererType
	{
		meshRenderer = 0,
		sprite
	}
	public RendererType rendererTypeInUse;



	void Awake () {
		switch (rendererTypeInUse) 
		{
		case RendererType.sprite:
			SpriteRenderer sr = GetComponent<SpriteRenderer>();
			sr.sortingLayerID = sortingLayer;
			break;
		case RendererType.meshRenderer:
			MeshRenderer mr = GetComponent<MeshRenderer>();
			mr.sortingLayerID = sortingLayer;
			break;
		}
	}
}
