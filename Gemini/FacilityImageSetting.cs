/*
 * Loads a facility sprite statically: FacilityImageConfig turns the resource id into bundle and
 * asset names, and ImageManager loads it under the Facility texture type.
 */
using System.Threading.Tasks;
using Gemini.Config;
using Gemini.Resource;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;

namespace Gemini
{
public class FacilityImageSetting
{
    public static async Task<Sprite> LoadAsync(string resourceId)
    {
        var bundleName = FacilityImageConfig.GetAssetBundleName(resourceId); 
        var assetName = FacilityImageConfig.GetAssetName(resourceId);

        return await ImageManager.Instance.LoadSprite(
            bundleName, assetName, true, ImageManager.TextureType.Facility);
    }
}
}
