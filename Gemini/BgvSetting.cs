/*
 * Picks one unit's voice asset and loads it through VoiceManager, handing the clip to a callback.
 * SetParam must run first, because the asset name is built from the unit id and voice type it
 * sets.
 */
using System.Threading.Tasks;
using Gemini.Config;
using Gemini.Resource.Sound;
using UnityEngine;

namespace Gemini
{
public class BgvSetting : ScriptableObject
{
    /// <summary>
    /// keyIdとして使用する
    /// </summary>
    public long UnitId => _unitId;

    /// <summary>
    /// アセットバンドル名を取得する
    /// </summary>
    private string AssetbundleName =>
        VoiceConfig.GetAssetPath(
            $"{_unitId}", // フォルダ名はキャストIDを使用する. 
            _voiceType);

    /// <summary>
    /// アセット名を取得する
    /// </summary>
    private string AssetName => VoiceConfig.GetVoiceAssetUrl(
        $"{_unitId}", // ファイル名はキャストIDを使用する.
        _voiceType, 
        false);
    
    /// <summary>
    /// Stays -1 until SetParam runs, so an earlier load builds its name from "-1".
    /// </summary>
    private long _unitId = -1;
    private GeServerAgent.Model.Entity.Define.VoiceType _voiceType = GeServerAgent.Model.Entity.Define.VoiceType.Pants;

    public static BgvSetting CreateInstance()
    {
        return CreateInstance<BgvSetting>();
    }

    /// <summary>
    /// Returns this so creation and setup chain: CreateInstance().SetParam(id, true) selects
    /// HighSpeed, and false selects Pants.
    /// </summary>
    public BgvSetting SetParam(long unitId, bool isPantHigh)
    {
        _unitId    = unitId;
        _voiceType = isPantHigh ?
            GeServerAgent.Model.Entity.Define.VoiceType.HighSpeed : 
            GeServerAgent.Model.Entity.Define.VoiceType.Pants;
        return this;
    }

    /// <summary>
    /// With a null callback nothing is loaded at all; otherwise the awaited clip is passed on
    /// unchanged.
    /// </summary>
    public async Task LoadBgvClip(System.Action<AudioClip> callBack)
    {
        if (callBack != null)
        {
            callBack.Invoke(await VoiceManager.Instance.LoadVoice(AssetName));
        }
    }
}
}
