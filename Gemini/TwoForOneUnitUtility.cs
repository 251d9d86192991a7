/*
 * Aligns a pair of Spine skeletons so that a two-character unit matches the horizontal spacing and
 * front-to-back order of two reference transforms. The SkeletonGraphic overloads shift the
 * RectTransforms by the references' local x converted to canvas units. They scale that shift by
 * the ratio of graphic scale to reference scale and mirror it when isFlip is set, then reorder the
 * siblings by depth. The SkeletonAnimation overload only sets the right skeleton's local x.
 */
using Gemini;
using System;
using Spine.Unity;
using UnityEngine;

public static class TwoForOneUnitUtility
{
	//Spineの座標にConvertAttachmentのXの値分ずらして、配置し直す
	public static void ReflectOriginalPosition(
		Transform mainAnimTransform,
		Transform subAnimTransform,
		SkeletonGraphic mainSkeletonGraphic,
		SkeletonGraphic subSkeletonGraphic,
		float canvasUnit,
		bool isFlip = false)
	{
		var mainRectTransform = mainSkeletonGraphic.gameObject.transform as RectTransform;
		var subRectTransform = subSkeletonGraphic.gameObject.transform as RectTransform;
		var mainOffsetX = isFlip ? -mainAnimTransform.localPosition.x : mainAnimTransform.localPosition.x;
		var subOffsetX = isFlip ? -subAnimTransform.localPosition.x : subAnimTransform.localPosition.x;

		// Example: an offset of 0.5 with canvasUnit 100, graphic scale 1 and reference scale 2
		// shifts the graphic by 25 canvas units.
		mainRectTransform.anchoredPosition +=
			new Vector2(mainOffsetX * canvasUnit * (mainRectTransform.localScale.x / mainAnimTransform.localScale.x), 0);
	
		subRectTransform.anchoredPosition +=
			new Vector2(subOffsetX * canvasUnit * (subRectTransform.localScale.x / subAnimTransform.localScale.x), 0);
		
		//重なり順
		ReflectOverlap(mainAnimTransform, subAnimTransform, mainSkeletonGraphic, subSkeletonGraphic);
	}

	//Spineの座標をAnotherUnitOneUnitDistanceXの値を足して配置し直す
	public static void ReflectRightUnitPosition(
		Transform oneUnitTransform,
		Transform anotherUnitTransform,
		SkeletonGraphic leftSkeletonGraphic,
		SkeletonGraphic rightSkeletonGraphic,
		float canvasUnit,
		bool isFlip=false)
	{
		var leftRectTransform = leftSkeletonGraphic.gameObject.transform as RectTransform;
		var rightRectTransform = rightSkeletonGraphic.gameObject.transform as RectTransform;
		
		//左右のキャラのキャンバスを同じスケールにする
		var fixScaleX = Math.Abs(rightRectTransform.localScale.x) / oneUnitTransform.localScale.x;
		// The gap is absolute, so the right unit is placed offsetX from the left one whichever
		// reference lies further right.
		var offsetX = Math.Abs(oneUnitTransform.localPosition.x - anotherUnitTransform.localPosition.x)*canvasUnit*fixScaleX;
		// The position is set from the left graphic, not added to the right graphic's current one,
		// so repeated calls give the same result.
		rightRectTransform!.anchoredPosition= leftRectTransform.anchoredPosition + new Vector2(isFlip?-offsetX:offsetX,0);
		
		//重なり順を決める
		ReflectOverlap(oneUnitTransform, anotherUnitTransform, leftSkeletonGraphic, rightSkeletonGraphic);
	}
	
	public static void ReflectRightUnitPosition(
		Transform oneUnitTransform,
		Transform anotherUnitTransform,
		SkeletonAnimation rightSkeleton)
	{
		var fixScaleX = rightSkeleton.gameObject.transform.localScale.x / oneUnitTransform.localScale.x;
		var offsetX = Math.Abs(oneUnitTransform.localPosition.x - anotherUnitTransform.localPosition.x) * fixScaleX;
		rightSkeleton.gameObject.transform.SetLocalX(offsetX);
	}

	//Zの値によって前後を決める
	private static void ReflectOverlap(Transform mainAnimTransform, Transform subAnimTransform, SkeletonGraphic mainSkeletonGraphic,
		SkeletonGraphic subSkeletonGraphic)
	{
		var mainTransform = mainSkeletonGraphic.gameObject.transform;
		var subTransform= subSkeletonGraphic.gameObject.transform;
		var subAnimDistance = subAnimTransform.position.z;
		var mainAnimDistance = mainAnimTransform.position.z;
		
		// In UI, a higher sibling index draws later and therefore in front. A sub unit with
		// smaller z is moved up one slot.
		if (subTransform.GetSiblingIndex() < mainTransform.GetSiblingIndex()
		    && subAnimDistance < mainAnimDistance)
		{
			var index = subTransform.GetSiblingIndex();
			subTransform.SetSiblingIndex(index + 1);
		}
		else if (mainTransform.GetSiblingIndex() < subTransform.GetSiblingIndex()
		         && mainAnimDistance <= subAnimDistance)
		{
			var index = mainTransform.GetSiblingIndex();
			mainTransform.SetSiblingIndex(index + 1);
		}
	}
}
