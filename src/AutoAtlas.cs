/*
 * Keeps a UISprite's atlas matched to its sprite name, choosing the first listed atlas that
 * contains that sprite. This also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UISprite))]
public class AutoAtlas : MonoBehaviour
{
	public UIAtlas[] atlases;

	[System.NonSerialized]
	private UISprite sprite;
	[System.NonSerialized]
	private string lastSpriteName = string.Empty;

	void Awake ()
	{
		sprite = GetComponent<UISprite>();
		Refresh();
	}

	public bool Refresh ()
	{
		if (sprite == null) sprite = GetComponent<UISprite>();
		lastSpriteName = sprite.spriteName;
		
		foreach (var atlas in atlases)
		{
			if (atlas.GetSprite(lastSpriteName) != null)
			{
				sprite.atlas = atlas;
				return true;
			}
		}
		
		// Returns false when no atlas has the sprite, leaving the current atlas unchanged. Update
		// does not retry until the sprite name changes.
		return false;
	}
	
	void Update ()
	{
		if (lastSpriteName != sprite.spriteName)
			Refresh();
	}
}
