/*
 * Identifies one day-of-week quest image by a path and supplies ImageSettingBase with its texture
 * type and with the bundle and asset names DayOfWeekQuestImageConfig derives from that path.
 */
using Gemini.Config;
using Gemini.Resource;

namespace Gemini
{
public class DayOfWeekQuestImageSetting : ImageSettingBase
{
    public string imagePath;
    
    /// <summary>
    /// Protected rather than private, so derived classes can still construct through it.
    /// </summary>
    protected DayOfWeekQuestImageSetting()
    {
    }

    public static DayOfWeekQuestImageSetting CreateInstance(string imagePath)
    {
        DayOfWeekQuestImageSetting instance = CreateInstance<DayOfWeekQuestImageSetting>();
        instance.imagePath = imagePath;
        return instance;
    }
    
    protected override ImageManager.TextureType GetTextureType()
    {
        return ImageManager.TextureType.DayOfWeekQuestImage;
    }

    protected override string GetAssetBundleName()
    {
        return DayOfWeekQuestImageConfig.GetAssetBundleName(imagePath);
    }

    protected override string GetAssetName()
    {
        return DayOfWeekQuestImageConfig.GetAssetName(imagePath);
    }
}
}
