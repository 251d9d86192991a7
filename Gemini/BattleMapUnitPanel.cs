/*
 * Shows a stage unit's level, name, stats and rarity icon, and cycles its skill name and
 * description with a fade. SetUnit fills the labels and raises skillTextReset, and Update then
 * starts the single cached SwitchSkillText enumerator. That enumerator clears the flag, shows the
 * first skill and loops through a 3 second hold, a 0.25 second fade-out, a switch to the next
 * skill and a 0.25 second fade-in. Raising the flag again makes the running loop restart at the
 * first skill.
 */
using System.Collections;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleMapUnitPanel : MonoBehaviour
    {
        [SerializeField] private Text unitLevelText;
        [SerializeField] private Text unitNameText;
        [SerializeField] private Text hpText;
        [SerializeField] private Text atkText;
        [SerializeField] private Text defText;
        [SerializeField] private Text actText;
        [SerializeField] private Text skillNameText;
        [SerializeField] private Text skillDescText;
        [SerializeField] private UnitRarityIconSet rarityIconSet;
        [SerializeField] private UnitRarityIcon rarityIcon;

        /// <summary>
        /// Stays -1 until SetUnit is called.
        /// </summary>
        public long UnitId = -1;

        private string[] skillNames;
        private string[] skillDescs;

        /// <summary>
        /// Set by SetUnit and cleared by the enumerator at each restart; every hold and fade loop
        /// checks it so it can jump back to the first skill.
        /// </summary>
        private bool skillTextReset;
        /// <summary>
        /// Created once and reused, so a restarted coroutine resumes this same enumerator from its
        /// last yield and not from the top.
        /// </summary>
        private IEnumerator skillTextEnumerator;
        private Coroutine skillTextCoroutine;

        public Button button => GetComponent<Button>();

        public void SetUnit(StageUnitEntity unit)
        {
            UnitId = unit.UnitId;
            unitLevelText.text = "Lv." + unit.Level.Value;
            unitNameText.text = unit.Name;
            hpText.text = "" + unit.MaxHitPoint;
            atkText.text = "" + unit.CurrentAttack;
            defText.text = "" + unit.CurrentDefense;
            actText.text = "" + unit.CurrentActivity.Value;

            // Uses variation 0 when the stage unit has no unit data.
            rarityIconSet.SetIcon(rarityIcon, UnitId, unit.Unit?.VariationNumber ?? 0);

            // 仕様がわからないためダミーで入れておく
            skillNames = new string[]
            {
                "Skill A",
                "Skill B",
                "Skill C",
                "Skill D",
            };
            skillDescs = new string[]
            {
                "AAAAAAAAAA",
                "BBBBBBBBBB",
                "CCCCCCCCCCC",
                "DDDDDDDDDD",
            };

            // スキル名の切り替えをリセットする
            skillTextReset = true;
            // Stops the running coroutine so that Update starts it again on the next frame.
            // Because the enumerator is reused, it resumes after its last yield, sees the raised
            // flag and restarts at the first skill.
            if (skillTextCoroutine != null)
            {
                StopCoroutine(skillTextCoroutine);
                skillTextCoroutine = null;
            }
        }

        public void Update()
        {
            // Nothing starts before the first SetUnit call, because the flag is false until then.
            if (skillTextCoroutine == null && skillTextReset)
            {
                if (skillTextEnumerator == null)
                {
                    skillTextEnumerator = SwitchSkillText();
                }
                skillTextCoroutine = StartCoroutine(skillTextEnumerator);
            }
        }

        private void SetSkillTextAlpha(float alpha)
        {
            skillNameText.SetAlpha(alpha);
            skillDescText.SetAlpha(alpha);
        }

        private void SetSkillText(int index)
        {
            // A missing array or an index past its end leaves the current text in place.
            if (skillNames == null || skillNames.Length <= index)
            {
                return;
            }

            skillNameText.text = skillNames[index];
            skillDescText.text = skillDescs[index];
        }

        public IEnumerator SwitchSkillText()
        {
            var fadeTime = 0.25f;
            var waitTime = 3.0f;

            int skillTextIndex = 0;

            while (true)
            {
                skillTextReset = false;
                skillTextIndex = 0;
                SetSkillText(skillTextIndex);

                var restart = false;
                while (true)
                {
                    // 待機
                    SetSkillTextAlpha(1.0f);
                    var time = 0.0f;
                    // The flag is checked after each yield, so a reset is seen on the frame the
                    // coroutine resumes.
                    while (time < waitTime)
                    {
                        yield return null;
                        if (skillTextReset)
                        {
                            restart = true;
                            break;
                        }

                        time += TimeNode.UI.Delta;
                    }
                    if (restart)
                    {
                        break;
                    }

                    // スキル名を非表示
                    time = 0.0f;
                    while (time < fadeTime)
                    {
                        // Alpha falls linearly from 1 toward 0; for example, 0.125 seconds into
                        // the 0.25 second fade gives 0.5.
                        var alpha = 1.0f - (time / fadeTime);
                        SetSkillTextAlpha(alpha);

                        if (skillTextReset)
                        {
                            restart = true;
                            break;
                        }

                        yield return null;
                        time += TimeNode.UI.Delta;
                    }
                    if (restart)
                    {
                        break;
                    }

                    // スキル名の切り替え
                    skillTextIndex = (skillTextIndex + 1) % skillNames.Length;
                    SetSkillText(skillTextIndex);

                    // スキル名を表示
                    time = 0.0f;
                    while (time < fadeTime)
                    {
                        // Alpha rises from 0 toward 1, and the next hold sets it to exactly 1.
                        var alpha = time / fadeTime;
                        SetSkillTextAlpha(alpha);

                        if (skillTextReset)
                        {
                            restart = true;
                            break;
                        }

                        yield return null;
                        time += TimeNode.UI.Delta;
                    }
                    if (restart)
                    {
                        break;
                    }
                }
            }
        }
    }
}
