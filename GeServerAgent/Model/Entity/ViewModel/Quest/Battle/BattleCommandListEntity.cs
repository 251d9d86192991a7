/*
 * Wraps the ordered medal commands of one turn. The empty constructor keeps the initialized empty
 * list, while the other constructor replaces it with the given list.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Battle;

namespace GeServerAgent.Model.Entity.ViewModel.Quest.Battle
{
    /// <summary>The medals used in one battle turn, in order.</summary>
    public class BattleCommandListEntity
    {
        public BattleCommandListEntity()
        {
        }

        public BattleCommandListEntity(List<BattleCommandEntity> commands)
        {
            // The list is stored as passed, so a null argument leaves Commands null.
            Commands = commands;
        }

        public List<BattleCommandEntity> Commands { get; set; } = new List<BattleCommandEntity>();
    }
}
