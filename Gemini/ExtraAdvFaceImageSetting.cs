/*
 * Identifies one extra adventure face image by a path and supplies ImageSettingBase with the
 * ExtraAdvFace texture type and with the bundle and asset names ExtraAdvFaceImageConfig derives
 * from that path.
 */
using Gemini.Config;
using Gemini.Resource;

namespace Gemini
{
public class ExtraAdvFaceImageSetting : ImageSettingBase
{
    //シリアライズ外す
    private string _imagePath = "";
        
    /// <summary>
    /// The only setter of _imagePath; otherwise the config receives the empty string.
    /// </summary>
    public static ExtraAdvFaceImageSetting CreateInstance(string imagePath)
    {
        var instance = CreateInstance<ExtraAdvFaceImageSetting>();
        instance._imagePath = imagePath;
        return instance;
    }

    protected override string GetAssetBundleName()
    {
        return ExtraAdvFaceImageConfig.GetAssetBundleName(_imagePath);
    }

    protected override string GetAssetName()
    {
        return ExtraAdvFaceImageConfig.GetAssetName(_imagePath);
    }

    protected override ImageManager.TextureType GetTextureType()
    {
        return ImageManager.TextureType.ExtraAdvFace;
    }
}
}
