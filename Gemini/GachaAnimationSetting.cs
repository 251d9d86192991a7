/*
 * Holds, as an inspector-edited asset, a timeline plus the scene objects and shaders of the gacha
 * animation, exposing them through read-only properties. A timeline comes from the serialized
 * timelineAsset if assigned, otherwise from a bundle load through GachaAnimationManager with
 * bundle and asset names that GachaAnimationConfig derives from path. SetTable groups the
 * per-rarity objects into RarityAnimationPrefabTable; CreateInstance runs it for runtime-built
 * instances, but Unity does not serialize a Dictionary, so an asset loaded from disk has an empty
 * table until SetTable is called.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Config;
using Gemini.Resource;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Utility;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Gemini
{
/// <summary>
/// C-00シーンのd_gacha_animation.asset用
/// </summary>
[CreateAssetMenu(menuName = "Gemini/GachaAnimation")]
public class GachaAnimationSetting : ScriptableObject
{
    /// <summary>
    /// Input to GachaAnimationConfig for both the bundle name and the asset name; set by
    /// CreateInstance(string) or in the inspector.
    /// </summary>
    [SerializeField]
    private string path;
    /// <summary>
    /// When assigned, Load and GetCachedTimelineAsset return it directly and path is never
    /// consulted.
    /// </summary>
    [SerializeField]
    private TimelineAsset timelineAsset;

    // マテリアルコンバート用シェーダ
    [SerializeField]
    private Shader additiveParticleShader;
    [SerializeField]
    private Shader alphaBlendParticleShader;

    // C-02
    [SerializeField]
    private GameObject gachaC02PosRoot;
    // C-04
    [SerializeField]
    private GameObject gachaC04Tama1PosRoot;

    // C-05
    [SerializeField]
    private GameObject gachaC05CutinPosRoot;
    [SerializeField]
    private GameObject gachaC05CutinEffect;
    [SerializeField]
    private GameObject gachaC05CutinCharacter;
    [SerializeField]
    private GameObject gachaC05RankupPillerPosRoot; 
    [SerializeField]
    private GameObject gachaC05RankupTamaPosRoot;
    [SerializeField]
    private GameObject gachaC05RankupTamaSr;
    [SerializeField]
    private GameObject gachaC05RankupTamaSsr1;
    [SerializeField]
    private GameObject gachaC05RankupTamaSsr2;
    [SerializeField]
    private GameObject gachaC05RankupTamaUr;
    [SerializeField]
    private GameObject gachaC05SuimenGlow;

    // C-06
    [SerializeField]
    private GameObject gachaC06Tama;
    [SerializeField]
    private GameObject gachaC06TamaC;
    [SerializeField]
    private GameObject gachaC06TamaR;
    [SerializeField]
    private GameObject gachaC06TamaSr;
    [SerializeField]
    private GameObject gachaC06TamaSsr;
    [SerializeField]
    private GameObject gachaC06TamaUr;

    // C-07
    [SerializeField]
    private GameObject gachaC07Root;

    // C-08
    [SerializeField]
    private GameObject gachaC08Root;

    // C-09
    [SerializeField]
    private GameObject gachaC09Root;
    [SerializeField]
    private GameObject gachaC09ResultArray;
    [SerializeField]
    private GameObject gachaC09TamaStayC;
    [SerializeField]
    private GameObject gachaC09IconC;
    [SerializeField]
    private GameObject gachaC09TamaStayR;
    [SerializeField]
    private GameObject gachaC09IconR;
    [SerializeField]
    private GameObject gachaC09TamaStaySr;
    [SerializeField]
    private GameObject gachaC09IconSr;
    [SerializeField]
    private GameObject gachaC09TamaStaySsr;
    [SerializeField]
    private GameObject gachaC09IconSsr;
    [SerializeField]
    private GameObject gachaC09TamaStayUr1;
    [SerializeField]
    private GameObject gachaC09TamaStayUr2;
    [SerializeField]
    private GameObject gachaC09IconUr;
    [SerializeField]
    private GameObject gachaC09CutinBgRoot;
    [SerializeField]
    private GameObject gachaC09CutinCamera;
    [SerializeField]
    private GameObject gachaC09Cutin1;
    [SerializeField]
    private GameObject gachaC09Cutin2;

    //C-09 レアリティに応じたカメラ
    [SerializeField]
    private GameObject gachaCamera1;
    [SerializeField]
    private GameObject gachaCamera2;
    [SerializeField]
    private GameObject gachaCamera3;

    // C-11
    [SerializeField]
    private GameObject gachaC11Cutin;
    [SerializeField]
    private GameObject gachaC11CutinBg;
    [SerializeField]
    private GameObject gachaC11CutinChara;
    [SerializeField]
    private GameObject gachaC11CutinEff;
    [SerializeField]
    private GameObject gachaC11CutinBlack;

    /// <summary>
    /// Each getter returns the serialized reference as it stands, so null means the inspector slot
    /// was left empty.
    /// </summary>
    public Shader AdditiveParticleShader =>
        additiveParticleShader;

    public Shader AlphaBlendParticleShader =>
        alphaBlendParticleShader;

    public GameObject GachaC02PosRoot =>
        gachaC02PosRoot;

    public GameObject GachaC04Tama1PosRoot =>
        gachaC04Tama1PosRoot;

    public GameObject GachaC05CutinPosRoot =>
        gachaC05CutinPosRoot;

    public GameObject GachaC05CutinEffect =>
        gachaC05CutinEffect;

    public GameObject GachaC05CutinCharacter =>
        gachaC05CutinCharacter;

    public GameObject GachaC05RankupPillerPosRoot =>
        gachaC05RankupPillerPosRoot;
    
    public GameObject GachaC05RankupTamaPosRoot =>
        gachaC05RankupTamaPosRoot;

    public GameObject GachaC05RankupTamaSr =>
        gachaC05RankupTamaSr;

    public GameObject GachaC05RankupTamaSsr1 =>
        gachaC05RankupTamaSsr1;

    public GameObject GachaC05RankupTamaSsr2 =>
        gachaC05RankupTamaSsr2;

    public GameObject GachaC05RankupTamaUr =>
        gachaC05RankupTamaUr;

    public GameObject GachaC05SuimenGlow =>
        gachaC05SuimenGlow;

    public GameObject GachaC06Tama =>
        gachaC06Tama;

    public GameObject GachaC06TamaC =>
        gachaC06TamaC;

    public GameObject GachaC06TamaR =>
        gachaC06TamaR;

    public GameObject GachaC06TamaSr =>
        gachaC06TamaSr;

    public GameObject GachaC06TamaSsr =>
        gachaC06TamaSsr;

    public GameObject GachaC06TamaUr =>
        gachaC06TamaUr;

    public GameObject GachaC07Root =>
        gachaC07Root;

    public GameObject GachaC08Root =>
        gachaC08Root;

    public GameObject GachaC09Root =>
        gachaC09Root;

    public GameObject GachaC09ResultArray =>
        gachaC09ResultArray;

    public GameObject GachaC09TamaStayC =>
        gachaC09TamaStayC;

    public GameObject GachaC09IconC =>
        gachaC09IconC;

    public GameObject GachaC09TamaStayR =>
        gachaC09TamaStayR;

    public GameObject GachaC09IconR =>
        gachaC09IconR;

    public GameObject GachaC09TamaStaySr =>
        gachaC09TamaStaySr;

    public GameObject GachaC09IconSr =>
        gachaC09IconSr;

    public GameObject GachaC09TamaStaySsr =>
        gachaC09TamaStaySsr;

    public GameObject GachaC09IconSsr =>
        gachaC09IconSsr;

    public GameObject GachaC09TamaStayUr1 =>
        gachaC09TamaStayUr1;

    public GameObject GachaC09TamaStayUr2 =>
        gachaC09TamaStayUr2;

    public GameObject GachaC09IconUr =>
        gachaC09IconUr;

    public GameObject GachaC09CutinBgRoot =>
        gachaC09CutinBgRoot;

    public GameObject GachaC09CutinCamera =>
        gachaC09CutinCamera;

    public GameObject GachaC09Cutin1 =>
        gachaC09Cutin1;

    public GameObject GachaC09Cutin2 =>
        gachaC09Cutin2;

    public GameObject GachaCamera1 =>
        gachaCamera1;

    public GameObject GachaCamera2 =>
        gachaCamera2;

    public GameObject GachaCamera3 =>
        gachaCamera3;

    public GameObject GachaC11Cutin =>
        gachaC11Cutin;

    public GameObject GachaC11CutinBg =>
        gachaC11CutinBg;

    public GameObject GachaC11CutinChara =>
        gachaC11CutinChara;

    public GameObject GachaC11CutinEff =>
        gachaC11CutinEff;

    /// <summary>
    /// Read only through GetGachaResultArrayVariation; nothing in this class adds entries, so its
    /// contents come from the inspector.
    /// </summary>
    [SerializeField]
    private List<GameObject> _gachaResultArray = new List<GameObject>();

    /// <summary>
    /// cnt is used directly as the list index: with three entries, cnt 2 gives the third object,
    /// and cnt 3 or more gives null instead of throwing.
    /// </summary>
    public GameObject GetGachaResultArrayVariation(int cnt)
    {
        return cnt < _gachaResultArray.Count ? _gachaResultArray[cnt] : null;
    }

    //レアリティアニメの対象となっているオブジェクトを格納する　キャラデータをいれたらペアになってるキャラクター情報でリストを呼ぶことができる
    public Dictionary<Rarity, Dictionary<string, List<GameObject>>> RarityAnimationPrefabTable =
        new Dictionary<Rarity, Dictionary<string, List<GameObject>>>();

    /// <summary>
    /// Private, so outside code cannot use new; instances come from CreateInstance or from Unity
    /// loading the asset.
    /// </summary>
    private GachaAnimationSetting()
    {
    }

    /// <summary>
    /// Rebuilds the table from the fields' current values. After Clear no key is present, so each
    /// check passes and all five rarities are added on every call; a second call gives the same
    /// table rather than a duplicate-key error. Lookups go rarity, then key:
    /// table[Rarity.RaritySR]["c09_tama"] gives [GachaC09TamaStaySr, GachaC09IconSr].
    /// </summary>
    public void SetTable()
    {
        RarityAnimationPrefabTable.Clear();

        if (!RarityAnimationPrefabTable.ContainsKey(Rarity.RarityC))
        {
            // Each rarity gets the same two keys: c06_tama with one object, c09_tama with its stay
            // and icon objects.
            RarityAnimationPrefabTable.Add(
                Rarity.RarityC, new Dictionary<string, List<GameObject>>()
                {
                    {"c06_tama", new List<GameObject>() {GachaC06TamaC}},
                    {"c09_tama", new List<GameObject>() {GachaC09TamaStayC, GachaC09IconC}}
                }
            );
        }

        if (!RarityAnimationPrefabTable.ContainsKey(Rarity.RarityR))
        {
            RarityAnimationPrefabTable.Add(
                Rarity.RarityR, new Dictionary<string, List<GameObject>>()
                {
                    {"c06_tama", new List<GameObject>() {GachaC06TamaR}},
                    {"c09_tama", new List<GameObject>() {GachaC09TamaStayR, GachaC09IconR}}
                }
            );
        }

        if (!RarityAnimationPrefabTable.ContainsKey(Rarity.RaritySR))
        {
            RarityAnimationPrefabTable.Add(
                Rarity.RaritySR, new Dictionary<string, List<GameObject>>()
                {
                    {"c06_tama", new List<GameObject>() {GachaC06TamaSr}},
                    {"c09_tama", new List<GameObject>() {GachaC09TamaStaySr, GachaC09IconSr}}
                }
            );
        }

        if (!RarityAnimationPrefabTable.ContainsKey(Rarity.RaritySSR))
        {
            RarityAnimationPrefabTable.Add(
                Rarity.RaritySSR, new Dictionary<string, List<GameObject>>()
                {
                    {"c06_tama", new List<GameObject>() {GachaC06TamaSsr}},
                    {"c09_tama", new List<GameObject>() {GachaC09TamaStaySsr, GachaC09IconSsr}}
                }
            );
        }

        // UR is the one rarity whose c09_tama list holds three objects, two stay objects ahead of
        // the icon.
        if (!RarityAnimationPrefabTable.ContainsKey(Rarity.RarityUR))
        {
            RarityAnimationPrefabTable.Add(
                Rarity.RarityUR, new Dictionary<string, List<GameObject>>()
                {
                    {"c06_tama", new List<GameObject>() {GachaC06TamaUr}},
                    {"c09_tama", new List<GameObject>() {GachaC09TamaStayUr1, GachaC09TamaStayUr2, GachaC09IconUr}}
                }
            );
        }
    }

    /// <summary>
    /// 生成する
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static GachaAnimationSetting CreateInstance(string path)
    {
        // SetTable does not read path; the table is built from whatever the object fields hold
        // right after creation.
        var instance = CreateInstance<GachaAnimationSetting>();
        instance.path = path;
        instance.SetTable();
        return instance;
    }

    /// <summary>
    /// ロードして再生する
    /// </summary>
    /// <param name="director"></param>
    /// <param name="enableCache"></param>
    /// <returns></returns>
    public async Task LoadAndPlay(PlayableDirector director, bool enableCache = true)
    {
        // Whatever Load returns, null included when a name cannot be built, is assigned before
        // Play is called.
        director.playableAsset = await Load(enableCache);
        director.Play();
    }

    /// <summary>
    /// ロードする.
    /// </summary>
    /// <param name="enableCache">キャッシュ有効. オンの場合、２回以降ロードされなくなる.</param>
    public async Task<TimelineAsset> Load(bool enableCache = true)
    {
        // A bundle-loaded result is not written back to timelineAsset, so later calls without an
        // inspector asset go to GachaAnimationManager again.
        if (null != timelineAsset)
        {
            return timelineAsset;
        }

        return await LoadToBase(enableCache);
    }

    /// <summary>
    /// キャッシュされているTimelineAssetを取得する
    /// </summary>
    /// <returns></returns>
    public TimelineAsset GetCachedTimelineAsset()
    {
        if (null != timelineAsset)
        {
            return timelineAsset;
        }
        // A synchronous lookup by asset name alone, with no bundle name, so unlike LoadToBase it
        // cannot await a bundle load.
        return GachaAnimationManager.Instance.GetTimelineAsset(GetAssetName());
    }

    /// <summary>
    /// 共通部分をアセットバンドルからロードする
    /// </summary>
    /// <param name="enableCache"></param>
    /// <returns></returns>
    protected async Task<TimelineAsset> LoadToBase(bool enableCache)
    {
        // A null or empty bundle or asset name returns null without calling the manager; any
        // exception is logged and rethrown unchanged, so callers still see it with its original
        // stack trace.
        try
        {
            var bundleName = GetAssetBundleName();
            if (string.IsNullOrEmpty(bundleName))
            {
                return null;
            }
            
            var assetName = GetAssetName();
            if (string.IsNullOrEmpty(assetName))
            {
                return null;
            }
            
            return await GachaAnimationManager.Instance.LoadTimelineAsset(bundleName, assetName);
        }
        catch (System.Exception e)
        {
            GeLogger.Error(e);
            throw;
        }
    }
    
    /// <summary>
    /// Both names come from the same path, so changing path moves the timeline's bundle and asset
    /// together.
    /// </summary>
    private string GetAssetBundleName()
    {
        return GachaAnimationConfig.GetTimelineAssetAssetBundleName(this.path);
    }
    
    private string GetAssetName()
    {
        return GachaAnimationConfig.GetTimelineAssetAssetName(path);
    }
}
}
