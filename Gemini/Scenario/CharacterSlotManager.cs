/*
 * Keeps one CharacterStandInfo per numbered character slot, each holding either a static Image
 * stand or an EmotePlayer, and switches between the two kinds by deactivating whichever one is
 * replaced. Slots are the keys 0 to capacity-1 from ScenarioCharacterSlotConfig, and Refresh
 * rebuilds them. Set writes a file name and an object into an existing slot and ignores unknown
 * slots. Refresh first hides the objects of the old slots and then replaces every entry, so
 * entries handed out earlier by GetSlotCharacter are no longer tracked.
 */
using System.Collections.Generic;
using UnityEngine.UI;

using Gemini.Scenario;
using Gemini.Config;
using UnityEngine;

namespace Gemini.Scenario
{
    /// <summary>
    /// キャラクター着せ替え管理
    /// </summary>
    public class CharacterSlotManager
    {
        /// <summary>
        /// Per-slot state. After SetObject at most one of Stand and Emote is non-null, and IsEmote
        /// tells which kind was given.
        /// </summary>
        public class CharacterStandInfo
        {
            public bool IsEmote { get; set; }

            public Image Stand { get; set; }
            public EmotePlayer Emote { get; set; }

            public string FileName { get; set; } = "";

            /// <summary>
            /// Deactivates each game object before dropping its reference, so a cleared slot leaves
            /// nothing visible. FileName goes back to empty.
            /// </summary>
            public void Clear()
            {
                if (Stand != null)
                {
                    Stand.gameObject.SetActive(false);
                }
                Stand = null;
                if (Emote != null)
                {
                    Emote.gameObject.SetActive(false);
                }
                Emote = null;
                this.IsEmote = false;
                FileName = "";
            }

            /// <summary>
            /// オブジェクトのセッター
            /// </summary>
            public void SetObject(object obj)
            {
                // Both references are nulled first so that each branch below sets only the one
                // that applies.
                this.IsEmote = false;

                var prevEmote = Emote;
                var prevStand = Stand;
                this.Emote = null;
                this.Stand = null;

                //削除
                if (obj == null)
                {
                    // Restoring the old references lets Clear find them and deactivate them.
                    this.Emote = prevEmote;
                    this.Stand = prevStand;
                    Clear();
                    return;
                }

                // This is an exact type match, so an object of a type derived from EmotePlayer
                // does not count as an emote here.
                this.IsEmote = (obj.GetType() == typeof(EmotePlayer));

                //表情差分
                if (this.IsEmote)
                {
                    if (prevStand != null)
                    {
                        //消す
                        prevStand.gameObject.SetActive(false);
                    }
                    prevStand = null;
                    Emote = obj as EmotePlayer;
                    return;
                }

                if (prevEmote != null && prevEmote.gameObject != null)
                {
                    //消す
                    prevEmote.gameObject.SetActive(false);
                }
                prevEmote = null;
                // An object that is neither an EmotePlayer nor an Image leaves both references
                // null.
                prevStand = obj as Image;
                if (prevStand != null)
                {
                    Stand = prevStand;
                }
            }
        }

        private Dictionary<int, CharacterStandInfo> characterSlotTable = new Dictionary<int, CharacterStandInfo>();

        public CharacterSlotManager()
        {
            Refresh();
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Refresh()
        {
            var allCharacter = GetAllCharacters();
            for (int i = 0; i < allCharacter.Length; i++)
            {
                if (allCharacter[i] == null)
                {
                    continue;
                }
                allCharacter[i].Clear();
            }

            // Example: a capacity of 3 gives slots 0, 1 and 2, each with an empty
            // CharacterStandInfo.
            int capacity = ScenarioCharacterSlotConfig.GetCapacity();
            characterSlotTable.Clear();
            for (int i = 0; i < capacity; i++)
            {
                var index = i;
                characterSlotTable.Add(index, new CharacterStandInfo());
            }
        }

        /// <summary>
        /// スロットに設定されているオブジェクトを取得する
        /// </summary>
        public CharacterStandInfo GetSlotCharacter(int slot)
        {
            // A slot outside the configured range returns null rather than throwing.
            if (characterSlotTable.ContainsKey(slot))
            {
                return characterSlotTable[slot];
            }

            return null;
        }

        /// <summary>
        /// 全てのキャラクターを取得
        /// </summary>
        public CharacterStandInfo[] GetAllCharacters()
        {
            var table = new CharacterStandInfo[characterSlotTable.Count];
            int index = 0;
            foreach (var item in characterSlotTable.Values)
            {
                table[index] = item;
                index++;
            }
            return table;
        }

        /// <summary>
        /// スロットを更新
        /// </summary>
        public void Set(int slot, string fileName, object obj)
        {
            if (characterSlotTable.ContainsKey(slot))
            {
                // FileName is set before SetObject, so passing a null object ends with Clear
                // resetting the name to empty.
                this.characterSlotTable[slot].FileName = fileName;
                this.characterSlotTable[slot].SetObject(obj);
            }
        }
    }
}
