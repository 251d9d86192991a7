/*
 * Identifies one extra face image by a path and supplies ImageSettingBase with the ExtraFace
 * texture type and with the bundle and asset names ExtraFaceImageConfig derives from that path.
 */
using Gemini.Config;
using Gemini.Resource;
using UnityEngine;

namespace Gemini
{
public class ExtraFaceImageSetting : ImageSettingBase
{
    //シリアライズ外す
    private string imagePath = "";

    private ExtraFaceImageSetting()
    {
    }

    /// <summary>
    /// The constructor is private, so this factory is the only outside route and the only setter of
    /// imagePath.
    /// </summary>
    public static ExtraFaceImageSetting CreateInstance(string imagePath)
    {
        var instance = CreateInstance<ExtraFaceImageSetting>();
        instance.imagePath = imagePath;
        return instance;
    }

    protected override string GetAssetBundleName()
    {
        return ExtraFaceImageConfig.GetExtraAssetBundleName(imagePath);
    }

    protected override string GetAssetName()
    {
        return ExtraFaceImageConfig.GetExtraAssetName(imagePath);
    }

    protected override ImageManager.TextureType GetTextureType()
    {
        return ImageManager.TextureType.ExtraFace;
    }
}
}
