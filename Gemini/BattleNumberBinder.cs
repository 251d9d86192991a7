/*
 * Shows floating numbers for each step result the battle publishes, and a combined hit and damage
 * total once per command. Bind decides once from the tutorial progress whether numbers are
 * visible, then maps every step result to a coroutine from the number images. SelectMany runs
 * those coroutines, and the subscription is disposed with the binder's Disposables. At speed 4,
 * per-step numbers are suppressed for total-image commands that are not wide-range.
 */
using UnityEngine;
using UniRx;
using System.Collections;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;

namespace Gemini
{
    public class BattleNumberBinder : DefaultBinder
    {
        [SerializeField]
        private BattleNumberImage numberImage;

        [SerializeField]
        private BattleTotalNumberImage totalNumberImage;

        /// <summary>
        /// Requires the BattleModel to have been initialized, because its Tutorial object is
        /// written here.
        /// </summary>
        public override void Bind(SceneModel model)
        {
            var battle = model.FindModel<BattleModel>();

            if (TutorialInfo.Instance.IsTutorialActive())
            {
                // During a tutorial, numbers become visible from tutorial step 4 onward.
                battle.Tutorial.IsVisibleDmgNum = TutorialInfo.Instance.GetNextTutorial().StepNumber >= 4;
            }
            else
            {
                battle.Tutorial.IsVisibleDmgNum = true;
            }
            // The filter reads the flag on every step, so a later change to IsVisibleDmgNum takes
            // effect without rebinding.
            battle.OnStepResult
                .Where(_ => battle.Tutorial.IsVisibleDmgNum)
                .SelectMany(stepResult =>
                {
                    var commandResult = stepResult.CommandResult;

                    if (commandResult != null)
                    {
                        // The total appears only on the command's last damage step, and the
                        // displayed flag keeps it from being shown again for the same command
                        // result.
                        if (commandResult.IsShowTotalImage == true
                            && commandResult.IsDisplayedTotalImage == false
                            && stepResult == commandResult.LastDamageStep)
                        {
                            totalNumberImage.Show(battle, commandResult.TotalHit, commandResult.TotalDamage, commandResult.IsUnitComand);
                            commandResult.IsDisplayedTotalImage = true;
                        }
                    }

                    var isTotalOf = false;

                    if (commandResult != null)
                    {
                        // Unit commands count as spread out when the used medal is wide-range.
                        // Other commands count as spread out when their steps hit more than one
                        // distinct non-enemy unit: two allies give true, and one ally hit
                        // repeatedly gives false.
                        if (commandResult.IsUnitComand)
                        {
                            isTotalOf = MedalService.Instance.IsWideRangeMedal(commandResult.UsedMedal.MedalId, commandResult.UsedMedal.IsBurstMedal);
                        }
                        else
                        {
                            isTotalOf = 
                                commandResult.GetAllStepResults()
                                    .Select(x => x.Unit)
                                    .Distinct()
                                    .ToList()
                                    .Count(x => !x.IsEnemy) > 1
                                && true;
                        }
                    }
                    
                    
                    // CurrentTurnBattleSpeed is at most 4, so this condition applies only at speed
                    // 4, where the total image replaces the individual numbers.
                    if (commandResult != null && commandResult.IsShowTotalImage == true && isTotalOf== false && battle.CurrentTurnBattleSpeed > 3.0f)
                    {
                        return NotShow();
                    }
                    
                    // The number starts at the unit's number base position, offset by a random
                    // point on a circle of radius 0.25 so that repeated hits do not stack exactly.
                    var worldPosition = stepResult.Unit.Node.PositionConsiderMultiple(stepResult.Unit) + stepResult.Unit.Node.GetLocalNumberBasePosition(stepResult.Unit) + (Vector3)RandomUtil.OnCircle(0.25f);
                    // Converts the world point to a local position in the number image's rect.
                    var from = model.Camera.WorldToUiLocal(worldPosition, numberImage.rectTransform);

                    return numberImage.Show(from, stepResult.NumberType, stepResult.EffectedValue);
                })
                .Subscribe()
                .AddTo(Disposables);
        }

        /// <summary>
        /// Returns an empty coroutine that finishes after one frame, giving SelectMany something to
        /// run when no number is shown.
        /// </summary>
        IEnumerator NotShow()
        {
            yield return null;
        }
    }
}
