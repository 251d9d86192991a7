/*
 * A Button whose colour transition tints every Graphic under targetGraphic, including
 * targetGraphic itself, instead of targetGraphic alone. State colours come from the ColorBlock and
 * are scaled by colorMultiplier.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MultiImageButton : Button
{
	protected Graphic[] Graphics
	{
		get
		{
            // Collected on first use and then cached, so graphics added under targetGraphic later
            // are not tinted.
            return m_graphics ?? (this.m_graphics = this.targetGraphic.transform.GetComponentsInChildren<Graphic>());
		}
	}

	protected override void DoStateTransition(Selectable.SelectionState state, bool instant)
	{
		Color color;
		switch (state)
		{
		case Selectable.SelectionState.Normal:
			color = this.colors.normalColor;
			break;
		case Selectable.SelectionState.Highlighted:
			color = this.colors.highlightedColor;
			break;
		case Selectable.SelectionState.Pressed:
			color = this.colors.pressedColor;
			break;
		case Selectable.SelectionState.Disabled:
			color = this.colors.disabledColor;
			break;
		default:
			color = Color.black;
			break;
		}
		// While the object is active in the hierarchy, any transition other than ColorTint throws;
		// inactive objects skip the transition.
		if (base.gameObject.activeInHierarchy)
		{
			Selectable.Transition transition = base.transition;
			if (transition == Selectable.Transition.ColorTint)
			{
				this.ColorTween(color * this.colors.colorMultiplier, instant);
				return;
			}
			throw new NotSupportedException();
		}
	}

    private void ColorTween(Color targetColor, bool instant)
    {
        if (this.targetGraphic == null)
        {
            return;
        }
        foreach (Graphic graphic in Graphics)
        {
            // Fades over fadeDuration unless instant, with time scale ignored and alpha included.
            graphic.CrossFadeColor(targetColor, (!instant) ? this.colors.fadeDuration : 0f, true, true);
        }
    }

	private Graphic[] m_graphics;
}
