/*
 * Identifies one extra standing image by a path and supplies ImageSettingBase with the ExtraStand
 * texture type and with the bundle and asset names ExtraStandImageConfig derives from that path.
 */
using Gemini.Resource;

namespace Gemini
{
public class ExtraStandImageSetting : ImageSettingBase
{
    //シリアライズ外す
    private string imagePath = "";

    private ExtraStandImageSetting()
    {
    }

    /// <summary>
    /// The constructor is private, so this factory is the only outside route and the only setter of
    /// imagePath.
    /// </summary>
    public static ExtraStandImageSetting CreateInstance(string imagePath)
    {
        var instance = CreateInstance<ExtraStandImageSetting>();
        instance.imagePath = imagePath;
        return instance;
    }

    protected override string GetAssetBundleName()
    {
        return ExtraStandImageConfig.GetExtraAssetBundleName(imagePath);
    }

    protected override string GetAssetName()
    {
        return ExtraStandImageConfig.GetExtraAssetName(imagePath);
    }

    protected override ImageManager.TextureType GetTextureType()
    {
        return ImageManager.TextureType.ExtraStand;
    }
}
}
