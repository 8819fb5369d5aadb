using UnityEngine;

/// <summary>A SpriteText that can fit its BoxCollider to the text.</summary>
public class SpriteTextExtended : SpriteText
{
	/// <summary>Sets the BoxCollider on this object (if any) to the text's bounds in local units; its depth is kept.</summary>
	public void UpdateCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null)
			return;
		Rect rect = LocalRect;
		box.center = new Vector3(rect.x + rect.width / 2f, rect.y + rect.height / 2f, box.center.z);
		box.size = new Vector3(rect.width, rect.height, box.size.z);
	}
}
