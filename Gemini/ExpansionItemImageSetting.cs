/*
 * Identifies one expansion item image by icon resource id and supplies ImageSettingBase with the
 * ExpansionItem texture type and with the bundle and asset names ExpansionItemImageConfig derives
 * from that id.
 */
using Gemini.Config;
using Gemini.Resource;
using UnityEngine;

namespace Gemini
{
public class ExpansionItemImageSetting : ImageSettingBase
{
    public string iconResourceId;
    
    private ExpansionItemImageSetting()
    {
    }

    /// <summary>
    /// The constructor is private, so outside code builds instances only here.
    /// </summary>
    public static ExpansionItemImageSetting CreateInstance(string iconResourceId)
    {
        var instance = CreateInstance<ExpansionItemImageSetting>();
        instance.iconResourceId = iconResourceId;

        return instance;
    }
    
    protected override ImageManager.TextureType GetTextureType()
    {
        return ImageManager.TextureType.ExpansionItem;
    }

    protected override string GetAssetBundleName()
    {
        return ExpansionItemImageConfig.GetExpansionItemBundleName(iconResourceId);
    }

    protected override string GetAssetName()
    {
        return ExpansionItemImageConfig.GetExpansionItemAssetName(iconResourceId);
    }
}
}
