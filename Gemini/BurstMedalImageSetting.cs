/*
 * Identifies one burst medal image by its icon resource id and supplies ImageSettingBase with the
 * BurstMedal texture type and with the bundle and asset names BattleMedalImageConfig derives from
 * that id.
 */
using Gemini.Config;
using Gemini.Resource;
using UnityEngine;

namespace Gemini
{
public class BurstMedalImageSetting : ImageSettingBase
{
    public string iconResourceId;
    
    private BurstMedalImageSetting()
    {
    }

    /// <summary>
    /// The constructor is private, so outside code builds instances only through this factory.
    /// </summary>
    public static BurstMedalImageSetting CreateInstance(string iconResourceId)
    {
        BurstMedalImageSetting instance = CreateInstance<BurstMedalImageSetting>();
        instance.iconResourceId = iconResourceId;

        return instance;
    }
    
    protected override ImageManager.TextureType GetTextureType()
    {
        return ImageManager.TextureType.BurstMedal;
    }

    protected override string GetAssetBundleName()
    {
        return BattleMedalImageConfig.GetBurstMedalAssetBundleName(iconResourceId);
    }

    protected override string GetAssetName()
    {
        return BattleMedalImageConfig.GetBurstMedalAssetName(iconResourceId);
    }
}
}
