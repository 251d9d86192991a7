/*
 * Loads a facility icon sprite: FacilityIconImageConfig turns the resource id into bundle and
 * asset names, and ImageManager loads it as FacilityIcon; the class holds no state.
 */
using System;
using System.Threading.Tasks;
using Gemini.Config;
using Gemini.Resource;
using UnityEngine;

namespace Gemini
{
public class FacilityIconImageSetting
{
    public async Task<Sprite> LoadAsync(string resourceId)
    {
        var bundleName = FacilityIconImageConfig.GetAssetBundleName(resourceId); 
        var assetName = FacilityIconImageConfig.GetAssetName(resourceId);

        return await ImageManager.Instance.LoadSprite(
            bundleName, assetName, true, ImageManager.TextureType.FacilityIcon);
    }
}
}
