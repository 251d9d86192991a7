/*
 * Identifies one food icon by resource id and supplies ImageSettingBase with the Food texture type
 * and with the bundle and asset names FoodImageConfig derives from that id.
 */
using Gemini.Config;
using Gemini.Resource;
using UnityEngine;

namespace Gemini
{
public class FoodImageSetting : ImageSettingBase
{
    public string iconResourceId;
    
    private FoodImageSetting()
    {
    }

    /// <summary>
    /// The constructor is private, so outside code builds instances only through this factory.
    /// </summary>
    public static FoodImageSetting CreateInstance(string iconResourceId)
    {
        FoodImageSetting instance = CreateInstance<FoodImageSetting>();
        instance.iconResourceId = iconResourceId;

        return instance;
    }

    protected override ImageManager.TextureType GetTextureType()
    {
        return ImageManager.TextureType.Food;
    }

    protected override string GetAssetBundleName()
    {
        return FoodImageConfig.GetFoodBundleName(iconResourceId);
    }

    protected override string GetAssetName()
    {
        return FoodImageConfig.GetFoodAssetName(iconResourceId);
    }
}
}
