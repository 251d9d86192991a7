/*
 * Identifies a gacha button image by resource id, supplying ImageSettingBase with the GachaButton
 * texture type and names from GachaButtonImageConfig, and can put the loaded sprite onto a Button.
 */
using System.Threading;
using System.Threading.Tasks;
using Gemini.Config;
using Gemini.Resource;
using GeServerAgent.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
public class GachaButtonImageSetting : ImageSettingBase
{
    private string resourceId;
    private CancellationToken token;

    public static GachaButtonImageSetting CreateInstance(string resourceId)
    {
        GachaButtonImageSetting instance = CreateInstance<GachaButtonImageSetting>();
        instance.resourceId = resourceId;

        return instance;
    }

    protected override ImageManager.TextureType GetTextureType()
    {
        return ImageManager.TextureType.GachaButton;
    }

    protected override string GetAssetBundleName()
    {
        return GachaButtonImageConfig.GetGachaButtonBundleName(resourceId);
    }

    protected override string GetAssetName()
    {
        return GachaButtonImageConfig.GetGachaButtonAssetName(resourceId);
    }

    /// <summary>
    /// ガチャのボタンに画像を設定
    /// </summary>
    /// <param name="button"></param>
    public async Task SetButtonImage(Button button,  CancellationToken token)
    {
        // The token is not passed to Load, so the load runs to completion; cancellation is checked
        // only after it finishes, and a cancelled call leaves the button untouched.
        Sprite sprite = await Load();
 
        if (token.IsCancellationRequested)
        {
            GeLogger.Debug($"画像ロードがキャンセルされました id:{resourceId}");
            return;   
        }
        
        // A white tint keeps the sprite's own colors; the button is resized to the sprite and only
        // then shown.
        button.image.color  = Color.white;
        button.image.sprite = sprite;
        button.image.SetNativeSize();
        button.gameObject.SetActive(true);
    }
}
}
