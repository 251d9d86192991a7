/*
 * A loading screen with nothing to load: progress is only stored, the message goes straight into
 * its text, and the load step finishes at once.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FirstLoadingScreen : LoadingScreenBase
    {
        [SerializeField] private Text message;

        public override float Progress {get; set;}

        public override string Message {
            set {
                message.text = value;
            }
        }

        protected override async Task LoadResourceAsync()
        {
        }
    }
}
