/*
 * Resolves facility and facility-icon sprites for a HeadQuarterModel. It tries the atlas setting
 * first, which Initialize must prepare, and falls back to an async load when the atlas returns
 * null.
 */
using System;
using System.Threading.Tasks;
using Gemini;
using UnityEngine;

public class FacilityImageManager
{
	public FacilityImageManager(HeadQuarterModel model)
	{
		this.model = model;
		this.atlasSetting = new FacilityAtlasSetting();
	}

	public async Task Initialize()
	{
		await this.atlasSetting.Initialize(this.model);
	}

	public async Task<Sprite> GetFacilitySprite(string resouceId)
	{
		Sprite sprite = this.atlasSetting.GetFacilitySprite(resouceId);
		if (sprite == null)
		{
            sprite = await FacilityImageSetting.LoadAsync(resouceId);
		}
        return sprite;
	}

	public async Task<Sprite> GetFacilityIconSprite(string resouceId)
	{
		Sprite sprite = this.atlasSetting.GetFacilityIconSprite(resouceId);
		if (sprite == null)
		{
			// The icon loader is created on the first atlas miss and reused afterwards.
			if (this.iconSetting == null)
			{
				this.iconSetting = new FacilityIconImageSetting();
			}
			sprite = await this.iconSetting.LoadAsync(resouceId);
		}
		return sprite;
	}

	private HeadQuarterModel model;
	private FacilityAtlasSetting atlasSetting;
	private FacilityIconImageSetting iconSetting;
}
