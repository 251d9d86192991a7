/*
 * Cycles the alpha of groups of UI Graphics and CanvasGroups through fade-in, visible, fade-out
 * and invisible phases, one group after another, repeating forever. The component's enabled flag
 * is the running state. Enabling it runs OnEnable, which seeds a clock from the start index and
 * start mode, and each Update maps that clock, modulo the cycle length, to the current group and
 * phase. A stop request records a group index and phase; Update disables the component when that
 * phase is reached, and OnDisable then calls StopImmediately. In cross fade mode each group only
 * fades in and holds, while the previous group fades out under it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace General
{
    /// <summary>
    /// 指定するコンポーネントのalpha値を変更し、アニメション表示する一連のActionを行います
    /// Graphic と CanvasGroup に対応し、alpha値を０から１へ変更し、表示時間後、逆へ変更し、設定した停止時間後、再び表示...の一連のActionを無限に繰返します。
    /// 使用方法は：
    /// １、FadeSwitchGraphicのコンポーネントをゲームオブジェクトへ付ける
    /// ２、FadeSwitchGraphic::_toDisplayParameters に表示要素を設定します
    /// ３、StartBlink(); を実行する
    /// </summary>
    public class FadeSwitchGraphic : MonoBehaviour
    {

        /// <summary>
        /// When set, Update takes the clock from Time.realtimeSinceStartup and
        /// SetInitialElapsedTime does nothing. The start index and start mode are then ignored, and
        /// instances with the same parameters show the same phase.
        /// </summary>
        [SerializeField]
        private bool _synchroMode;
        /// <summary>
        /// In cross fade mode each element's slot lasts only FadeInDuration + VisibleDuration, and
        /// it fades in over the previous element.
        /// </summary>
        [SerializeField]
        private bool _crossFadeMode;
        /// <summary>
        /// Must be a valid index into _toDisplayParameters whenever the component is enabled
        /// outside synchro mode, because SetInitialElapsedTime indexes the list with it.
        /// </summary>
        [SerializeField]
        private int _startIndex;
        [SerializeField]
        private StartModeEnum _startMode;
        [SerializeField]
        private StopModeEnum _stopMode;
        /// <summary>
        /// Called once from Update when a requested stop is reached, just before the component
        /// disables itself.
        /// </summary>
        private Action _onStopCallback;
        [SerializeField]
        private List<DisplayParametr> _toDisplayParameters;

        /// <summary>
        /// A clock in seconds that Update reduces modulo the total cycle length to find the current
        /// element and its phase.
        /// </summary>
        private float _totalElapsedSeconds;
        /// <summary>
        /// -1 while stopped; otherwise the element whose slot holds the clock.
        /// </summary>
        private int _currentIndex = -1;
        /// <summary>
        /// -1 means no stop is pending.
        /// </summary>
        private int _stopIndex = -1;

        /// <summary>
        /// A value type, so GetDisplayParameter returns a copy and edits take effect only through
        /// ChangeParameter or ChangeParameterImmdiately; the target lists inside it are still
        /// shared references.
        /// </summary>
        [Serializable]
        public struct DisplayParametr
        {
            public List<Graphic> ComponentTargets;
            public List<CanvasGroup> CanvasGroupTargets;
            public float FadeInDuration;
            public float FadeOutDuration;
            public float VisibleDuration;
            public float InvisibleDuration;
            /// <summary>
            /// For example, FadeInDuration 0.5 and VisibleDuration 2 give a 2.5 second cross fade
            /// slot; adding FadeOutDuration 0.5 and InvisibleDuration 1 gives a TotalDuration of 4.
            /// </summary>
            public float CrossModeDuration { get { return FadeInDuration + VisibleDuration; } }
            public float TotalDuration { get { return FadeInDuration + FadeOutDuration + VisibleDuration + InvisibleDuration; } }
        }

        public enum StartModeEnum
        {
            StartFromVisible, StartFromInvisible
        }

        public enum StopModeEnum
        {
            StopAtVisible, StopAtInvisible
        }

        public bool CrossFadeMode { get { return _crossFadeMode; } set { _crossFadeMode = value; } }
        public int StartIndex { get { return _startIndex; } set { _startIndex = value; } }
        public StartModeEnum StartMode { get { return _startMode; } set { _startMode = value; } }
        public int CurrentExecutingIndex { get { return _currentIndex; } }
        public bool IsRunning { get { return this.enabled; } }
        public StopModeEnum StopMode { get { return _stopMode; } set { _stopMode = value; } }
        public bool IsToStop { get { return !(_stopIndex == -1); } }


        void OnEnable()
        {
            // Reseeds the clock each time the component is enabled, so a restart begins again from
            // the start index.
            SetInitialElapsedTime();
        }

        void OnDisable()
        {
            // Runs on every disable, including the self-disable at a requested stop; it ends
            // coroutines and clears the current and stop indices.
            StopImmediately();
        }

        #region Publics

        /// <summary>
        /// 表示要素を追加
        /// </summary>
        public void AddDisplayText(DisplayParametr textParameter)
        {
            // Appended at the end; while running, the next Update counts it in the cycle length,
            // which can shift which element the clock falls in.
            _toDisplayParameters.Add(textParameter);
        }

        /// <summary>
        /// 表示要素を取得
        /// </summary>
        public DisplayParametr GetDisplayParameter(int index)
        {
            return _toDisplayParameters[index];
        }

        /// <summary>
        /// 全表示要素を取得
        /// </summary>
        public List<DisplayParametr> GetAllDisplayParameters()
        {
            // Returns the live list, not a copy, so changes made through it affect the running
            // cycle.
            return _toDisplayParameters;
        }

        /// <summary>
        /// フェードインから開始
        /// </summary>
        /// <param name="startIndex"></param>
        public void StartBlinkFromVisible(int startIndex = 0)
        {
            StartBlink(startIndex, StartModeEnum.StartFromVisible);
        }

        /// <summary>
        /// フェードアウトから開始
        /// </summary>
        /// <param name="startIndex"></param>
        public void StartBlinkFromInvisible(int startIndex = 0)
        {
            StartBlink(startIndex, StartModeEnum.StartFromInvisible);
        }

        private void StartBlink(int startIndex, StartModeEnum startMode)
        {
            this.StartIndex = startIndex;
            this.StartMode = startMode;
            this.StartBlink();
        }

        /// <summary>
        /// 停止して再開する場合
        /// 流れているサーバー時間はリセットされます
        /// </summary>
        public void PlayOrCarryOn()
        {
            // Starting enables the component and so reseeds the clock; a component that is already
            // running keeps its clock and only has any pending stop cancelled.
            if (!IsRunning)
            {
                StartBlink();
            }

            if (IsToStop)
            {
                this.CancelStop();
            }
        }

        public void StartBlink()
        {
            // An empty list is refused because Update takes the clock modulo the summed durations
            // and indexes the list.
            if (this._toDisplayParameters.Count == 0)
            {
                Debug.LogErrorFormat("Please add at least one text to blink");
                return;
            }

            if (IsRunning)
            {
                Debug.LogErrorFormat("Blink change text has already started");
                return;
            }

            // Enabling runs OnEnable, which seeds the clock, and Update then runs each frame.
            this.enabled = true;
        }

        private void SetInitialElapsedTime()
        {
            // For example, with elements of fade-in 0.5 and total 4, StartIndex 1 and
            // StartFromVisible start the clock at 4 + 0.5 = 4.5, so element 1 is fully visible on
            // the first frame.
            if (!_synchroMode)
            {
                _totalElapsedSeconds = 0;
                for (int i = 0; i < _startIndex; i++)
                {
                    _totalElapsedSeconds += CrossFadeMode ? _toDisplayParameters[i].CrossModeDuration : _toDisplayParameters[i].TotalDuration;
                }

                if (_startMode == StartModeEnum.StartFromVisible)
                {
                    _totalElapsedSeconds += _toDisplayParameters[this.StartIndex].FadeInDuration;
                }
            }
        }

        /// <summary>
        /// 停止する前に、コルバック関数を登録して停止する
        /// </summary>
        public void StopAtVisible(int index, Action callback = null)
        {
            this.StopMode = StopModeEnum.StopAtVisible;
            Stop(index, callback);
        }

        public void StopAtInvisible(int index, Action callback = null)
        {
            this.StopMode = StopModeEnum.StopAtInvisible;
            Stop(index, callback);
        }

        private void Stop(int index, Action callback)
        {
            // A stop is only recorded while running. The component actually stops later in Update,
            // when the clock reaches the chosen element's visible or invisible phase, which can be
            // up to a full cycle away.
            if (!IsRunning)
            {
                Debug.LogErrorFormat("Can not stop while not running.");
                return;
            }
            _stopIndex = index;
            _onStopCallback = callback;
        }

        public void StopImmediately()
        {
            // Does not change enabled; if called directly while running, Update keeps cycling and
            // sets _currentIndex again on the next frame.
            this.StopAllCoroutines();
            _currentIndex = -1;
            _stopIndex = -1;
        }

        /// <summary>
        /// Sets alphas directly; while running, the next Update overwrites them from the clock.
        /// </summary>
        public void ResetOneVisible(int theVisibleOneIndex)
        {
            for (int i = 0; i < _toDisplayParameters.Count; i++)
            {
                if (i == theVisibleOneIndex)
                {
                    SetAlpha(_toDisplayParameters[i], 1);
                }
                else
                {
                    SetAlpha(_toDisplayParameters[i], 0);
                }
            }
        }

        public void CancelStop()
        {
            _stopIndex = -1;
        }

        public void ChangeParameter(int index, DisplayParametr parameter)
        {
            // While running, the swap waits in ChangeParameterCoroutine; otherwise it is applied
            // at once.
            if (IsRunning)
            {
                StartCoroutine(ChangeParameterCoroutine(index, parameter));
            }
            else
            {
                ChangeParameterImmdiately(index, parameter);
            }
        }

        public void ChangeParameterImmdiately(int index, DisplayParametr parameter)
        {
            _toDisplayParameters[index] = parameter;
        }

        public void ClearAll()
        {
            // Refused while running because Update reads the list every frame.
            if (IsRunning)
            {
                Debug.LogErrorFormat("Can not clear when running!");
                return;
            }
            _toDisplayParameters.Clear();
        }

        public void ExecuteWhenInvisible(int index, Action<DisplayParametr> callback)
        {
            StartCoroutine(ExecuteWhenInvisibleCoroutine(index, callback));
        }

        IEnumerator ExecuteWhenInvisibleCoroutine(int index, Action<DisplayParametr> callback)
        {
            // If the component is not running, the loop never runs and the callback is never
            // called; disabling the component also ends this coroutine through StopAllCoroutines.
            while (IsRunning)
            {
                yield return null;

                DisplayParametr t = _toDisplayParameters[index];

                // The element counts as invisible when any of its targets is destroyed or has
                // alpha below float.Epsilon; an element with no targets never qualifies.
                if (t.ComponentTargets.Any(x => x == null || x.color.a < float.Epsilon)
                    || t.CanvasGroupTargets.Any(x => x == null || x.alpha < float.Epsilon))
                {
                    callback(_toDisplayParameters[index]);
                    yield break;
                }
            }
        }

        IEnumerator ChangeParameterCoroutine(int index, DisplayParametr p)
        {
            while (IsRunning)
            {
                yield return null;

                DisplayParametr t = _toDisplayParameters[index];

                if (t.ComponentTargets.Any(x => x == null || x.color.a < float.Epsilon)
                    || t.CanvasGroupTargets.Any(x => x == null || x.alpha < float.Epsilon))
                {
                    // The whole element is replaced the first frame it is seen invisible, and the
                    // check runs once per frame.
                    _toDisplayParameters[index] = p;
                    yield break;
                }
            }

        }
        #endregion

        #region Update

        void Update()
        {
            // UpdateTotalElapsedSeconds;
            if (_synchroMode)
            {
                _totalElapsedSeconds = Time.realtimeSinceStartup;
            }
            else
            {
                _totalElapsedSeconds += Time.deltaTime;
            }

            // 全体の時間

            float totalTime = CrossFadeMode ? _toDisplayParameters.Sum(p => p.CrossModeDuration) : _toDisplayParameters.Sum(p => p.TotalDuration);

            // サーバー時間で表示要素の表示状態を設定する
            // The total time has been calculated above. We now need to compare for each 表示要素.

            float blinkDuration = _totalElapsedSeconds % totalTime;
            // After this loop blinkDuration is the offset into the current element's slot. For
            // example, with two 4 second slots and a clock of 5.3, 5.3 % 8 = 5.3 passes slot 0,
            // leaving offset 1.3 in element 1.
            for (int i = 0; i < _toDisplayParameters.Count; i++)
            {
                DisplayParametr pattern = _toDisplayParameters[i];
                float horizontalDur = CrossFadeMode ? pattern.CrossModeDuration : pattern.TotalDuration;
                if (blinkDuration < horizontalDur)
                {
                    _currentIndex = i;
                    break;
                }
                blinkDuration -= horizontalDur;
            }

            // Index of the last element while it fades out under element 0 in cross fade mode, else -1.
            int crossFadingOutIndex = CrossFadeMode && _toDisplayParameters.Count > 1 && _currentIndex == 0
                && blinkDuration < _toDisplayParameters[0].FadeInDuration ? _toDisplayParameters.Count - 1 : -1;

            // Now for each pattern we set its alpha 
            for (int i = 0; i < _toDisplayParameters.Count; i++)
            {
                DisplayParametr p = _toDisplayParameters[i];
                // Non-current elements are set to 0, except the last element during element 0's
                // cross fade. That element comes after element 0 in this loop, so setting it to 0
                // would overwrite its fade-out alpha; any other previous element is set to 0
                // before its successor sets it.
                if (i != (_currentIndex))
                {
                    if (i != crossFadingOutIndex)
                    {
                        SetAlpha(p, 0);
                    }
                }
                else if (blinkDuration < p.FadeInDuration)
                {
                    // For example, FadeInDuration 0.5 and offset 0.2 give alpha 0.4, and in cross
                    // fade mode the previous element gets Lerp(1, 0, 0.4) = 0.6.
                    SetAlpha(p, blinkDuration / p.FadeInDuration); // Fade in 
                    if (CrossFadeMode && _toDisplayParameters.Count > 1)
                    {
                        int previous = _currentIndex == 0 ? _toDisplayParameters.Count - 1 : _currentIndex - 1;
                        SetAlpha(_toDisplayParameters[previous], Mathf.Lerp(1, 0, blinkDuration / p.FadeInDuration));
                    }
                }
                else
                {
                    blinkDuration -= p.FadeInDuration;

                    if (blinkDuration < p.VisibleDuration)
                    {
                        SetAlpha(p, 1);
                        if (CrossFadeMode && _toDisplayParameters.Count > 1)
                        {
                            int previous = _currentIndex == 0 ? _toDisplayParameters.Count - 1 : _currentIndex - 1;
                            SetAlpha(_toDisplayParameters[previous], 0);
                        }

                        // A StopAtVisible request takes effect on the first frame its element is
                        // fully visible: it clears both indices, runs the callback and disables
                        // the component, which runs OnDisable.
                        if (_stopIndex == i && _stopMode == StopModeEnum.StopAtVisible)
                        {
                            _stopIndex = -1;
                            _currentIndex = -1;
                            if (_onStopCallback != null)
                            {
                                _onStopCallback();
                            }
                            this.enabled = false;
                        }
                    }
                    else // fade out starts
                    {
                        blinkDuration -= p.VisibleDuration;

                        // In cross fade mode the slot ends with the visible phase, so this is
                        // reached only at that edge; the next element's fade-in handles the
                        // fade-out.
                        if (CrossFadeMode) continue;

                        else // in out change mode
                        {
                            if (blinkDuration < p.FadeOutDuration)
                            {
                                // For example, FadeOutDuration 0.5 and offset 0.1 give alpha 0.8.
                                SetAlpha(p, 1 - blinkDuration / p.FadeOutDuration);
                            }
                            else
                            {
                                blinkDuration -= p.FadeOutDuration;
                                if (blinkDuration < p.InvisibleDuration)
                                {
                                    // StopAtInvisible requests take effect here, and the alpha is
                                    // still set to 0 after the stop.
                                    if (_stopIndex == i && _stopMode == StopModeEnum.StopAtInvisible)
                                    {
                                        _stopIndex = -1;
                                        _currentIndex = -1;
                                        if (_onStopCallback != null)
                                        {
                                            _onStopCallback();
                                        }

                                        this.enabled = false;
                                    }
                                    SetAlpha(p, 0);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives every Graphic's colour alpha and every CanvasGroup alpha in the element the same
        /// value.
        /// </summary>
        void SetAlpha(DisplayParametr p, float a)
        {
            foreach (var item in p.ComponentTargets)
            {
                var c = item.color;
                c.a = a;
                item.color = c;
            }

            foreach (var item in p.CanvasGroupTargets)
            {
                item.alpha = a;
            }
        }
        #endregion
    }
}
