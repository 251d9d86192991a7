/*
 * Identifies one emote image by face type and supplies ImageSettingBase with the Emotion texture
 * type and with the bundle and asset names EmotionImageConfig derives from it.
 */
using Gemini.Config;
using Gemini.Resource;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;

namespace Gemini
{
public class EmotionImageSetting : ImageSettingBase
{
    private EmoteFaceType _faceType;
    
    /// <summary>
    /// The only place _faceType is set; a bare CreateInstance&lt;T&gt;() keeps the enum's default
    /// value.
    /// </summary>
    public static EmotionImageSetting Instance(EmoteFaceType faceType)
    {
        var instance = CreateInstance<EmotionImageSetting>();
        instance._faceType = faceType;
        return instance;
    }
    
    protected override string GetAssetBundleName()
    {
        return EmotionImageConfig.GetAssetBundleName(_faceType);
    }

    protected override string GetAssetName()
    {
        return EmotionImageConfig.GetAssetName(_faceType);
    }

    protected override ImageManager.TextureType GetTextureType()
    {
        return ImageManager.TextureType.Emotion;
    }
}
}
