/*
 * Maps each character slot number to the voice AudioSource that VoiceManager hands out for that
 * slot, together with the stand resource ID currently shown in it. AddAudioSourceData fills the
 * table. Lookups by slot, or by a substring of the resource ID, return the stored source or fall
 * back to VoiceManager's default scenario source, and reset loop to false before returning. The
 * stop methods go through the same lookups, and StopAll also asks VoiceManager to stop voices
 * outside the table.
 */
namespace Gemini.Scenario
{
  using UnityEngine;
  using System.Collections.Generic;
  using Gemini.Resource.Sound;

  /// <summary>
  /// シナリオ再生中の音声オーディオソース管理
  /// </summary>
  public class ScenarioAudioSourceManager
  {
    /// <summary>
    /// オーディオソースデータ
    /// </summary>
    private class AudioSourceParam
    {
      /// <summary>
      /// 標準リソースID
      /// </summary>
      /// <value>標準リソースID</value>
      public string StandResourceId { get; set; }

      /// <summary>
      /// キャラのオーディオソース
      /// </summary>
      /// <value>キャラのオーディオソース</value>
      public AudioSource AudioSource { get; set; }
    }

    /// <summary>
    /// キャラのオーディオテーブル
    /// </summary>
    /// <typeparam name="int">キャラのスロット番号</typeparam>
    /// <typeparam name="AudioSourceParam">オーディオソースデータ</typeparam>
    private Dictionary<int, AudioSourceParam> _audioSourceTable = new Dictionary<int, AudioSourceParam>();

    /// <summary>
    /// キャラのオーディオソース追加
    /// </summary>
    /// <param name="slot">キャラのスロット番号</param>
    /// <param name="standResourceId">標準リソースID</param>
    /// <returns>void</returns>
    public void AddAudioSourceData(int slot, string standResourceId)
    {
      // A slot keeps the AudioSource it received first, so GetScenarioAudioSource is asked once
      // per slot; later calls for the same slot only replace the stored resource ID.
      if (!_audioSourceTable.ContainsKey(slot))
      {
        // 空きAudioSource取得
        AudioSource audioSource = VoiceManager.Instance.GetScenarioAudioSource(slot);

        // リストに追加
        _audioSourceTable.Add(slot, new AudioSourceParam { StandResourceId = standResourceId, AudioSource = audioSource });
      }
      else
      {
        _audioSourceTable[slot].StandResourceId = standResourceId;
      }
    }

    /// <summary>
    /// キャラのスロット番号から、AudioSourceを検索して返す
    /// </summary>
    /// <param name="slot">キャラのスロット番号</param>
    /// <returns>AudioSource</returns>
    public AudioSource FindAudioSource(int slot)
    {
      // スロット番号から、キャラ再生用のAudioSourceを取得
      AudioSource audioSource = (_audioSourceTable.ContainsKey(slot))
          ? _audioSourceTable[slot].AudioSource
          : VoiceManager.Instance.GetScenarioDefaultAudioSource();
      // Looping is cleared on every returned source, whether it came from the table or is the
      // default, so a caller that plays it gets a one-shot voice unless it sets loop again.
      audioSource.loop = false;
      return audioSource;
    }

    /// <summary>
    /// standResourceIdから、AudioSourceを検索して返す
    /// standResourceIdは部分一致してればオッケー
    /// </summary>
    /// <param name="standResourceId">standResourceId</param>
    /// <returns>AudioSource</returns>
    public AudioSource FindAudioSource(string standResourceId)
    {
      AudioSource audioSource = null;

      // The loop does not stop at the first hit, so when several entries contain the given ID, the
      // one enumerated last wins. Contains is a substring test: a stored "chara_1001_a" matches a
      // search for "1001".
      foreach (AudioSourceParam value in _audioSourceTable.Values)
      {
        if (value.StandResourceId.Contains(standResourceId))
        {
          audioSource = value.AudioSource;
        }
      }

      // With no match, VoiceManager's default scenario source is used instead.
      AudioSource returnAudioSource = audioSource ?? VoiceManager.Instance.GetScenarioDefaultAudioSource();
      returnAudioSource.loop = false;

      return returnAudioSource;
    }

    /// <summary>
    /// キャラのスロット番号とstandResourceIdが、一致するかどうか
    /// </summary>
    /// <param name="slot">キャラのスロット番号</param>
    /// <param name="standResourceId">standResourceId</param>
    /// <returns>true=一致, false=不一致</returns>
    public bool IsMatchSlotAndResourceId(int slot, string standResourceId)
    {
      // ContainsKey is checked first, so the indexer never throws for an unknown slot; the ID test
      // is the same substring match as in FindAudioSource(string).
      return _audioSourceTable.ContainsKey(slot) && _audioSourceTable[slot].StandResourceId.Contains(standResourceId);
    }

    /// <summary>
    /// standResourceIdが、（テーブルにあるうちの一つのstandResourceIdと、）一致するかどうか
    /// </summary>
    /// <param name="standResourceId">standResourceId</param>
    /// <returns>true=一致, false=不一致</returns>
    public bool IsMatchResourceId(string standResourceId)
    {
      // Returns true on the first entry whose stored ID contains the argument. An empty argument
      // matches any entry, because Contains of an empty string is true, and an empty table gives
      // false.
      foreach (AudioSourceParam value in _audioSourceTable.Values)
      {
        if (value.StandResourceId.Contains(standResourceId))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// 再生中のオーディオソースをすべて停止する
    /// </summary>
    public void StopAll()
    {
      // スロット分を停止する
      foreach (AudioSourceParam value in _audioSourceTable.Values)
      {
        value.AudioSource.Stop();
      }

      // デフォルトのスロット外のAudioSourceを停止する
      VoiceManager.Instance.StopVoice();
    }

    /// <summary>
    /// スロットのオーディオソースを停止する
    /// </summary>
    /// <param name="slot">キャラのスロット番号</param>
    public void StopAudioSource(int slot)
    {
      // For a slot that is not in the table, this stops the default scenario source through
      // FindAudioSource's fallback.
      FindAudioSource(slot).Stop();
    }

    /// <summary>
    /// standResourceIdから一致するオーディオソースを停止する
    /// </summary>
    /// <param name="standResourceId">standResourceId</param>
    public void StopAudioSource(string standResourceId)
    {
      // This stops the last matching entry's source, or the default source when nothing matches.
      FindAudioSource(standResourceId).Stop();
    }
  }
}
