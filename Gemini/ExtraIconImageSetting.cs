/*
 * Identifies one extra icon image by a path and supplies ImageSettingBase with the ExtraIcon
 * texture type and with the bundle and asset names ExtraIconImageConfig derives from that path.
 */
using Gemini.Config;
using Gemini.Resource;
using UnityEngine;

namespace Gemini
{
public class ExtraIconImageSetting : ImageSettingBase
{
    //シリアライズ外す
    private string imagePath = "";
    
    private ExtraIconImageSetting()
    {
    }

    /// <summary>
    /// The constructor is private, so this factory is the only outside route and the only setter of
    /// imagePath.
    /// </summary>
    public static ExtraIconImageSetting CreateInstance(string imagePath)
    {
        var instance = CreateInstance<ExtraIconImageSetting>();
        instance.imagePath = imagePath;
        return instance;
    }
    
    protected override string GetAssetBundleName()
    {
        return ExtraIconImageConfig.GetExtraAssetBundleName(imagePath);
    }

    protected override string GetAssetName()
    {
        return ExtraIconImageConfig.GetExtraAssetName(imagePath);
    }

    protected override ImageManager.TextureType GetTextureType()
    {
        return ImageManager.TextureType.ExtraIcon;
    }
}
}
