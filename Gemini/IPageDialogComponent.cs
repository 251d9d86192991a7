/*
 * A dialog generic in its show parameter: it takes a panel, shows or fades in with that parameter,
 * fades out plainly or awaitably, and exposes its dimmer and GameObject.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// パネルを載せて表示するダイアログ
    /// </summary>
    public interface IPageDialogComponent<ShowParameterType>
    {
        DialogDimmerButton Dimmer { get; }

        GameObject GameObject { get; }

        void SetPanel(DeployableComponentBase panel);

        void Show(ShowParameterType param);

        void Hide();

        void FadeIn(ShowParameterType param);

        void FadeOut();

        Task FadeOutAsync();
    }
}
