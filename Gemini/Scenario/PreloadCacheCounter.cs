namespace Gemini.Scenario
{
  using UnityEngine;

  /// <summary>
  /// プリロードデータカウンター
  /// </summary>
  public class PreloadCacheCounter
  {
    /// <summary>
    /// キャラ表示中のデータキャッシュ
    /// </summary>
    PreloadCacheData _cache;

    /// <summary>
    /// カウント
    /// </summary>
    int _count;

    /// <summary>
    /// リソースID
    /// </summary>
    public string ResourceName { get; set; } = "";

    /// <summary>
    /// プールロック
    /// </summary>
    public bool IsLock { get; set; }

    /// <summary>
    /// キャッシュデータ
    /// </summary>
    public PreloadCacheData Data { get { return _cache; } }

    /// <summary>
    /// 対象のリソースかチェック
    /// </summary>
    /// <param name="resourceName">リソースID</param>
    /// <param name="isEmote">エモートファイルか</param>
    /// <returns>対象かどうか</returns>
    public bool IsMatch(string resourceName, bool isEmote)
    {
      // With no data held, nothing matches, even if the name matches.
      if (_cache == null)
      {
        return false;
      }
      // Both the name and the kind must agree, so an emote and a sprite under the same name are
      // counted apart.
      return ResourceName == resourceName && _cache.IsEmote == isEmote;
    }

    /// <summary>
    /// カウント加算
    /// </summary>
    public void AddCount()
    {
      _count++;
    }

    /// <summary>
    /// カウント減算
    /// </summary>
    public void SudCount()
    {
      // The count is lowered even while locked, so a later unlock still sees the true count.
      _count--;

      if (IsLock)
      {
        return;
      }

      // Zero or below frees the data; a counter that went negative also frees here, and later
      // calls do nothing because the cache is null.
      if (_count <= 0)
      {
        Dispose();
      }
    }

    /// <summary>
    /// 開放
    /// </summary>
    public void Dispose()
    {
      if (_cache == null)
      {
        return;
      }

      // Only the field for this kind is cleared; the other field of the shared data object is left
      // as it was.
      if (_cache.IsEmote)
      {
        _cache.EmoteData = null;
      }
      else
      {
        _cache.SpriteData = null;
      }

      // After this the counter matches nothing until data is set again.
      _cache = null;      
    }

    /// <summary>
    /// キャッシュデータセット
    /// </summary>
    /// <param name="cache">データ</param>
    public void SetDataAndAddCount(PreloadCacheData cache)
    {
      // Setting data also counts one use, so each set must be matched by one SudCount.
      _cache = cache;
      AddCount();
    }
  }

  /// <summary>
  /// プリロードデータ
  /// </summary>
  public class PreloadCacheData
  {
    /// <summary>
    /// エモート
    /// </summary>
    public bool IsEmote { get; set; }
    
    /// <summary>
    /// エモートデータ
    /// </summary>
    public UnityEngine.AssetBundle EmoteData { get; set; }

    /// <summary>
    /// 立ち絵データ
    /// </summary>
    public UnityEngine.Sprite SpriteData { get; set; }
  }
}
