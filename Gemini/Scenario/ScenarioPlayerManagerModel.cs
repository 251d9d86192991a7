/*
 * Runs a looping bob animation over a list of focus images as a UniRx micro-coroutine.
 * PlayImageAnimation starts the loop only when none is running. Each frame, every image is moved
 * along a cosine wave around the first image's starting position, with a phase lag that depends on
 * its index. The loop ends when the message reports IsDispose or when the subscription is
 * disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScenarioPlayerManagerModel
    {
        private ScenarioFocusAnimationMessage _animationMessage;
        private IDisposable _imageAnimationStream;
        
        // NOTE: イベント停止
        public void StopFocusAnimation()
        {
            // Stops this model's loop first, then disposes the message, which the coroutine also
            // checks.
            Dispose();
            _animationMessage?.Dispose();
        }
        
        public void Dispose()
        {
            _imageAnimationStream?.Dispose();
            _imageAnimationStream = null;
        }

        public void PlayImageAnimation(ScenarioFocusAnimationMessage animationMessage)
        {
            // While a stream exists, later calls are ignored, even if they pass a different
            // message, until Dispose clears it.
            if (_imageAnimationStream == null)
            {
                _animationMessage = animationMessage;
                _imageAnimationStream = Observable.FromMicroCoroutine(_ => FocusImagesAnimationCoroutine(animationMessage)).Subscribe();
            }
        }
        
        private IEnumerator FocusImagesAnimationCoroutine(ScenarioFocusAnimationMessage animationMessage)
        {
            var timer       = 0f;
            var twoPi       = Mathf.PI * 2;
            var animSpeed   = 0.9f;
            var movePower   = 0.2f;
            var moveValue   = new Vector3(100f ,100f ,0f);
            var images = animationMessage.FocusImageList;
            // All images share the first image's local position as their base. An empty list
            // throws here, because FirstOrDefault returns null.
            var basePos     = images.FirstOrDefault().rectTransform.localPosition;
            
            while (true)
            {
                if (animationMessage.IsDispose)
                {
                    yield break;
                }
                var count = 0;
                var imageCount = images.Count();
                foreach (var image in images)
                {
                    // Spreads the phases evenly. With 4 images, image 2 runs half a cycle behind
                    // image 0.
                    var t = timer - ((float) count / (float) imageCount);
                    count++;
                    // The peak offset is 100 × 0.2 = 20 units, scaled by the rect's up vector.
                    var x = moveValue.x * (Mathf.Cos(twoPi * t) * movePower);
                    var y = moveValue.y * (Mathf.Cos(twoPi * t) * movePower);

                    if(image == null || image.gameObject == null)
                    {
                        continue;
                    }
                    var rect      = image.rectTransform;
                    var direction = rect.up;
                    // The X offset is applied only for VerticalMove. The Y offset is applied for
                    // every type.
                    if (animationMessage.AnimationType == ScenarioFocusAnimationType.VerticalMove)
                    {
                        rect.SetLocalX(basePos.x + x * direction.x);
                    }
                    rect.SetLocalY(basePos.y + y * direction.y);
                }

                // The scenario time delta keeps the motion tied to scenario time, and one wave
                // cycle takes about 1 / 0.9 ≈ 1.11 units of it.
                timer += TimeNode.Scenario.Delta * animSpeed;
                if (timer >= 1f)
                {
                    timer--;
                }

                yield return null;
            }
        }
    }
}
