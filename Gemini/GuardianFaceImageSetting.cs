/*
 * Identifies one guardian face image by icon resource id and supplies ImageSettingBase with the
 * GuardianFace texture type and with the bundle and asset names GuardianImageConfig derives from
 * that id.
 */
using Gemini.Config;
using Gemini.Resource;
using UnityEngine;
namespace Gemini
{
public class GuardianFaceImageSetting : ImageSettingBase
{
    [SerializeField]
    public string iconResourceId;
    
    private GuardianFaceImageSetting()
    {
    }

    /// <summary>
    /// The constructor is private, so outside code builds instances only through this factory.
    /// </summary>
    public static GuardianFaceImageSetting CreateInstance(string iconResourceId)
    {
        GuardianFaceImageSetting instance = CreateInstance<GuardianFaceImageSetting>();
        instance.iconResourceId = iconResourceId;

        return instance;
    }
    
    protected override ImageManager.TextureType GetTextureType()
    {
        return ImageManager.TextureType.GuardianFace;
    }

    protected override string GetAssetBundleName()
    {
        return GuardianImageConfig.GetFaceAssetBundleName(iconResourceId);
    }

    protected override string GetAssetName()
    {
        return GuardianImageConfig.GetFaceAssetName(iconResourceId);
    }
}
}
