/*
 * Runs a fade on a private copy of a fade material, so setting parameters never changes the shared
 * asset. Callers chain SetColor, SetFadeType and SetReverse. PlayFadeAnimation then sets the slash
 * and wave signs, writes the reverse flag and drives _Expand from 0 to 1 over the time limit in a
 * UniRx micro coroutine. Completion actions queue up in _onCompleted and each runs once when the
 * fade ends or OnCompleted is called.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;

namespace Gemini.Scenario
{
    public class ScenarioFadeMaterial
    {
        private const string MatColor = "_MainColor";
        private const string MatExpand = "_Expand";
        private const string MatReverse = "_ExpandReverse";
        private const string MatSlash = "_SlashValue";
        private const string MatWaveRange = "_WaveRange";
        private const string MatWaveCounter = "_WaveCounter";
#pragma warning disable
        private Material _clone;
        /// <summary>
        /// _fadein and _reverse are kept as 0 or 1 so SetReverse can combine them arithmetically.
        /// </summary>
        private int _fadein = 0;
        private int _reverse = 0;
        private IDisposable _fadeStream;
        private System.Action _onCompleted;
        private float _timeLimit;

        public Material Material
        {
            get
            {
                return _clone;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mat">Fade用Material</param>
        public ScenarioFadeMaterial(Material mat)
        {
            _clone = UnityEngine.Object.Instantiate(mat);
        }

        /// <summary>
        /// フェードの色をセットするメソッド
        /// </summary>
        /// <param name="color">Color</param>
        public ScenarioFadeMaterial SetColor(Color color)
        {
            Material.SetColor(MatColor, color);
            return this;
        }

        /// <summary>
        /// フェードの手法セットするメソッド
        /// </summary>
        /// <param name="isFadein">true:フェードイン false:フェードアウト</param>
        public ScenarioFadeMaterial SetFadeType(bool isFadein)
        {
            _fadein = (isFadein) ? 1 : 0;
            return this;
        }

        /// <summary>
        /// フェードを反転するかをセットするメソッド
        /// </summary>
        /// <param name="isReverse">true:効果が反転する</param>
        public ScenarioFadeMaterial SetReverse(bool isReverse)
        {
            _reverse = (isReverse) ? 1 : 0;
            return this;
        }

        /// <summary>
        /// Materialのフェードの反転する変数をセットするメソッド
        /// </summary>
        private void SetReverse()
        {
            // (fadein + reverse) % 2 acts as an exclusive or: 1+0 and 0+1 give 1, while 0+0 and
            // 1+1 give 0.
            Material.SetInt(MatReverse, (_fadein + _reverse) % 2);
        }

        /// <summary>
        /// マテリアルのスラッシュ変数をセットするメソッド
        /// </summary>
        private void SetSlashValue()
        {
            // Taking Abs first makes the sign depend only on the fade type, so repeated plays
            // never flip it twice: fade-out writes a positive value, fade-in a negative one.
            var slashValue = Mathf.Abs(Material.GetFloat(MatSlash));
            if (_fadein == 0)
            {
                Material.SetFloat(MatSlash, slashValue);
            }
            else
            {
                Material.SetFloat(MatSlash, -slashValue);
            }
        }

        /// <summary>
        /// マテリアルの波の幅の変数をセットするメソッド
        /// </summary>
        private void SetWaveRange()
        {
            // Same sign rule as the slash value.
            var waveRange = Mathf.Abs(Material.GetFloat(MatWaveRange));
            if (_fadein == 0)
            {
                Material.SetFloat(MatWaveRange, waveRange);
            }
            else
            {
                Material.SetFloat(MatWaveRange, -waveRange);
            }
        }

        /// <summary>
        /// フェードアニメーションを再生する
        /// </summary>
        public void PlayFadeAnimation(float timeLimit, System.Action onCompleted = null)
        {
            // A fade still running is completed first: its callback runs and its stream is
            // disposed, so it cannot end the new one.
            OnCompleted();

            // The caller's callback is queued before the stream disposal, so it runs first when
            // the fade ends.
            SetDispose(onCompleted);

            SetDispose(()=>{
                _fadeStream?.Dispose();
                _fadeStream = null;
            });

            _timeLimit = timeLimit;
            SetSlashValue();
            SetWaveRange();
            SetReverse();

            // Resets the effect before the first frame; with reverse set, this writes 1.
            SetExpand(0f);

            _fadeStream = Observable.FromMicroCoroutine(() => FadeAnimationCoroutine()).Subscribe(_ => {});
        }

        private IEnumerator FadeAnimationCoroutine()
        {
            float timer = 0f;

            while(timer <= _timeLimit)
            {
                try
                {
                    // Time advances after the value is set, so the first frame shows 0. With a
                    // limit of 1 and a delta of 0.3 the values are 0, 0.3, 0.6 and 0.9, then the
                    // loop ends and 1 is forced.
                    SetExpand(timer / _timeLimit);

                }
                catch
                {
                    break;
                }
                timer += TimeNode.Scenario.Delta;
                yield return null;
            }

            SetExpand(1f);
            
            OnCompleted();
        }

        private void SetExpand(float val)
        {
            // Reverse mirrors progress, so 0.25 becomes 0.75.
            if (_reverse == 1) val = 1f - val;
            Material.SetFloat(MatExpand, val);
        }

        private void SetDispose(System.Action dispose)
        {
            if(_onCompleted == null)
            {
                // Each action is wrapped so it runs at most once, and actions run in the order
                // they were added.
                _onCompleted = () => {
                    dispose?.Invoke();
                    dispose = null;
                };
            }
            else
            {
                _onCompleted += () => {
                    dispose?.Invoke();
                    dispose = null;
                };
            }
        }

        /// <summary>
        /// Called from outside, this ends a running fade early: the stream is disposed and _Expand
        /// keeps its last value instead of reaching 1.
        /// </summary>
        public void OnCompleted()
        {
            _onCompleted?.Invoke();
            _onCompleted = null;
        }
    }
}
