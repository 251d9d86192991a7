/*
 * Fade animation for an emote character: each interpolated color goes to the player's mainColor.
 */
using UnityEngine;

namespace Gemini.Scenario
{
    public class EmoteCharacterFadeAnimation : CharacterFadeAnimationBase
    {
        private global::EmotePlayer _emote;
        
        public EmoteCharacterFadeAnimation(global::EmotePlayer emote)
        {
            _emote = emote;
        }

        protected override void SetColor(Color col)
        {
            // A null player is skipped, so the fade still runs and completes.
            if(_emote != null)
            {
                _emote.mainColor = col;
            }
        }
    }
}
