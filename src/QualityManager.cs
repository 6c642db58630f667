/*
 * Switches quality presets and swaps listed materials over to low quality textures.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityHelpers;

public class QualityManager : MonoSingleton<QualityManager>
{	
	public List<Texture> LowQualityTextures = new List<Texture>();
	public List<Material> ChangeTextureOnThisMaterial = new List<Material>();

	public override void Init()
	{
	}
	
	void SetLowQualitySetting()
	{
		QualitySettings.SetQualityLevel(1, true);
	}
	
	void SetUltraLowQualitySetting()
	{
		QualitySettings.SetQualityLevel(2, true);
	}
	
	void DecreaseTexturesQuality()
	{
		int i = 0;
		Material mat = null;
		int multipleIndex = 0;
		// Textures are consumed in list order, one per entry; a material repeated in a row sets
		// property IDs 1, 2 and so on instead of its main texture, so [A, A, B] gives A main T0, A
		// ID 1 T1 and B main T2.
		foreach (Material e in ChangeTextureOnThisMaterial)
		{
			if (mat == e)
			{
				e.SetTexture(++multipleIndex, LowQualityTextures[i++]);
				continue;
			}
			e.mainTexture = LowQualityTextures[i++];
			multipleIndex = 0;
			mat = e;
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
	}
}
