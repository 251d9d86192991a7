/*
 * Shows expedition squads in horizontally sliding groups of three, moved by the arrow buttons or
 * by a wide drag. Two group containers swap roles: the inside one is on screen and the outside one
 * sits off screen. The outside one is filled with the next group's squad objects, then both slide
 * together and their references swap. On page entry the page fades in once the background move
 * calls back, and the squad objects are then created one per frame. The expedition model calls
 * back into the page to refresh a single squad and replay the start animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using GeServerAgent.Model.Service;
using Gemini.Expedition;
using Gemini.UI.Anim;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace Gemini
{
    public class PreExpeditionLayer : PageBinderBase<ExpeditionModel, PreExpeditionPreloader>
    {
        public override SceneFlag MySceneFlag => SceneFlag.Expedition;
        /// <summary>
        /// Custom TimeSpan format; the colons are escaped because they are not format specifiers.
        /// </summary>
        readonly string timeSpanFormat = "hh\\:mm\\:ss";
        private SceneModel sceneModel;

        [SerializeField] private ExpeditionSquadObject squadObj;
        [SerializeField] private Button leftButton;
        [SerializeField] private Button rightButton;
        private IDisposable currentTimeDisplay;
        [SerializeField] private Graphic touchArea;
        protected override UiSceneType? MySceneType => _mySceneType;

        protected override DestinationPageType MyPageType => default;
        private UiSceneType? _mySceneType = UiSceneType.Expedition;

        private System.IDisposable moveDisposable;
        private IDisposable startAnimDisposable;

        /// <summary>
        /// The group on screen; it swaps with the outside group after every slide.
        /// </summary>
        [SerializeField] private ExpeditionSquadGroup inSideGroup;
        [SerializeField] private ExpeditionSquadGroup outSideGroup;
        [SerializeField] private Animator expeditionStartAnim;
        /// <summary>
        /// Flat list of every created squad object in squad order, so the index is the squad number
        /// minus 1; groups are consecutive runs of three.
        /// </summary>
        private List<ExpeditionSquadObject> squadObjects = new List<ExpeditionSquadObject>();

        //1ベースの横スライドグループ数(最大の数ならループして先頭に戻る
        int MAX_SQUAD_NUMBER_OF_GROUP = 3;//何個の分隊表示に裁けるか。
        int CurrentGroupNumber = 1;//現在表示中の横スライドグループ数

        public List<ExpeditionSquadObject> SquadObjects
        {
            get
            {
                return squadObjects;
            }
        }

        private int ExpeditionSquadNum => ExpeditionService.Instance.GetExpeditionSquadNum();

        /// <summary>
        /// Integer division: 6 objects give 2 groups.
        /// </summary>
        private int GroupCount => squadObjects.Count / MAX_SQUAD_NUMBER_OF_GROUP;

        protected override void PageBind(SceneModel model)
        {
            this.sceneModel = model;
            // Lets the expedition model ask this page to refresh one squad by its number.
            this.sceneModel.FindModel<ExpeditionModel>().UpdateSquadFunc = UpdateSquadInfo;
            //右スライド
            rightButton.OnClick(async _ =>
            {
                await StartCoroutine(SlideSquadAsync(isRightSlide: true));
            });
            //左スライド
            leftButton.OnClick(async _ =>
            {
                await StartCoroutine(SlideSquadAsync(isRightSlide: false));
            });

            this.touchArea.OnPointerMoveAsObservable()
                .Where(moveData => !TwoFingersZoomControl.Instance.IsInTwoFingerMode)
                .Where(moveData => moveData.CurrentlyDown)
                .Subscribe(async (moveData) =>
                {
                    var mouseMove = moveData.MouseDelta;

                    // A single pointer event must move more than a third of the screen width, so
                    // on a 1080-wide screen that is over 360 pixels. Dragging left (negative x)
                    // counts as a right slide.
                    if (Screen.width / 3 < Mathf.Abs(mouseMove.x))
                    {
                        bool isRightSlide = mouseMove.x < 0;
                        await StartCoroutine(SlideSquadAsync(isRightSlide: isRightSlide));
                    }
                }).AddTo(touchArea);
        }

        private IEnumerator SlideSquadAsync(bool isRightSlide)
        {
            // Blocks other UI input while the slide runs; it is cleared at the end and again in
            // OnDestroy.
            SceneModel.View.NonAnimationBlock = true;
            yield return null;
            // Read before SetStartPosition, which only flips the sign of x, so the distance is the
            // same either way.
            var distance = Mathf.Abs(outSideGroup.transform.localPosition.x);
            SetStartPosition(isRightSlide);
            var forward = isRightSlide ? 1 : -1;
            yield return SlideCoroutine(distance, forward, 0.2f);
            // The swap keeps inSideGroup pointing at the group now on screen, which the next slide
            // moves out.
            var leavingGroup = inSideGroup;
            inSideGroup = outSideGroup;
            outSideGroup = leavingGroup;
            SceneModel.View.NonAnimationBlock = false;
        }

        private IEnumerator SlideCoroutine(float distance, float forward, float time)
        {
             // Both groups move at the same time over the same 0.2 s with the same easing. The
             // inside one leaves by the distance in the slide direction, and the outside one moves
             // to the centre.
             var inSideTask = (inSideGroup.transform as RectTransform).Anim()
                 .MoveTo(new Vector2(distance * forward, 0), time, CurveUtil.Easing.CubicEaseIn);

            var outSideTask = (outSideGroup.transform as RectTransform).Anim()
                .MoveTo(new Vector2(0, 0), time, CurveUtil.Easing.CubicEaseIn);

            // Waits for both moves to finish, then one more frame, before the caller swaps the
            // references.
            yield return Observable.WhenAll(inSideTask, outSideTask).ToYieldInstruction();
            yield return null;
        }

        private IEnumerator SquadInstantiate(int totalSquadNum)
        {
            // The groups still hold the old objects until the new ones take their slots, so they
            // are destroyed only after the loop.
            var oldSquadObjects = squadObjects.ToList();
            squadObjects.Clear();
            var position = 1;
            // Three more objects than squads are created. The first three go to the inside group
            // and the rest to the outside group, with slot positions cycling 1, 2, 3.
            for (int i = 0; i < totalSquadNum + 3; i++)
            {
                var squadNumber = i + 1;
                // Deactivated first so each clone starts inactive, because Instantiate copies the
                // template's active state.
                squadObj.gameObject.SetActive(false);
                var newSquadObj = Instantiate(squadObj, transform, false);
                if (squadNumber <= MAX_SQUAD_NUMBER_OF_GROUP)
                {
                    inSideGroup.SetSquad(newSquadObj, position);
                
                }
                else
                {
                    outSideGroup.SetSquad(newSquadObj, position);
                }
                position = ++position > MAX_SQUAD_NUMBER_OF_GROUP ? 1 : position;
                squadObjects.Add(newSquadObj);

                var expeditionSquadEntity = ExpeditionService.Instance.GetExpeditionSquad(squadNumber);
            
                // Each object loads its own info in a separate coroutine; the second argument says
                // whether the service has a squad entity for that number.
                StartCoroutine(SquadObjects[i].SetSquadInfoAsync(squadNumber,expeditionSquadEntity != null,sceneModel,this));
                yield return null;
            }
            // The old objects are removed only after their replacements hold the group slots.
            foreach (var oldSquadObj in oldSquadObjects)
            {
                if (oldSquadObj != null) Destroy(oldSquadObj.gameObject);
            }

            rightButton.gameObject.SetActive(true);
            leftButton.gameObject.SetActive(true);
        }

        private void SetStartPosition(bool isRightSlide)
        {
            var outSideStartPosition = outSideGroup.transform.localPosition;
            // A right slide parks the outside group on the left so it enters from there; a left
            // slide parks it on the right.
            var startX = isRightSlide
                ? -Mathf.Abs(outSideStartPosition.x)
                : Mathf.Abs(outSideStartPosition.x);
            outSideGroup.transform.localPosition = new Vector3(startX, outSideStartPosition.y,
                outSideStartPosition.z);

            //次の分隊情報をセットする
            CurrentGroupNumber = isRightSlide ? CurrentGroupNumber + 1 : CurrentGroupNumber - 1;//右スライドなら次の横スライドグループを右側に。

            //instantiateしている横スライドグループ数より多いなり、1以下になった場合は逆の端の横スライドグループへループさせる。
            if (CurrentGroupNumber > GroupCount)
            {
                CurrentGroupNumber = 1;
            }
            else if (CurrentGroupNumber < 1)
            {
                CurrentGroupNumber = GroupCount;
            }

            //次の右もしくは左横スライドグループ表示に必要な部分を出す。
            var targetSquadObjects = squadObjects.Skip((CurrentGroupNumber - 1) * MAX_SQUAD_NUMBER_OF_GROUP).Take(MAX_SQUAD_NUMBER_OF_GROUP);
            var position = 1;
            foreach (var squadObject in targetSquadObjects)
            {
                outSideGroup.SetSquad(squadObject, position);
                position++;
            }
        }

        private async Task UpdateSquadInfo(int squadNum)
        {
            // Cancels a pending animation timer so that rapid updates restart the 800 ms delay.
            startAnimDisposable?.Dispose();

            ExpeditionSquadEntity expeditionSquadEntity =
                ExpeditionService.Instance.GetExpeditionSquad(squadNum);
            // Squad numbers are 1-based, so the list index is squadNum minus 1.
            await SquadObjects[squadNum - 1].GetComponent<ExpeditionSquadObject>().
                ReSotrie(squadNum, expeditionSquadEntity);
            startAnimDisposable = Observable.Timer(TimeSpan.FromMilliseconds(800))
                .Subscribe(_ =>
                {
                    // An active object is switched off and on again, which restarts its animator;
                    // an inactive one is just switched on.
                    expeditionStartAnim.gameObject.SetActive(!expeditionStartAnim.gameObject.activeSelf);
                    expeditionStartAnim.gameObject.SetActive(true);
                }).AddTo(this);
        }

        protected override Task OnEnterPage(bool isFirstEnter)
        {
            var canvasGrounp = GetComponent<CanvasGroup>();
            // Hidden until the background move calls back. That callback fades the page in, loads
            // the pre-expedition info and starts creating squad objects, while this method returns
            // at once.
            canvasGrounp.alpha = 0;
            sceneModel.FindModel<ExpeditionModel>().MoveBackground?.Invoke(
                async () =>
                {
                        await StartCoroutine(SetAlpha(canvasGrounp));
                        ExpeditionService.Instance.GetPreExPeditionInfo();
                        int totalSquadNum = ExpeditionService.Instance.GetExpeditionSquadNum();
                        StartCoroutine(SquadInstantiate(totalSquadNum));
                    
                    
                });
            return Task.CompletedTask;
        }

        private IEnumerator SetAlpha(CanvasGroup canvasGroup)
        {
            // Fades over half a second of elapsed time, so after 0.25 s alpha is 0.5. The loop
            // stops before reaching 0.5, so alpha is set to 1 afterwards.
            for (var k = 0f; k < 0.5f; k += Time.deltaTime)
            {
                canvasGroup.alpha = k / 0.5f ;
                yield return null;
            }         
            canvasGroup.alpha = 1;
        }
        protected override Task OnLeavePage()
        {
            // The next entry starts at the first group again.
            CurrentGroupNumber = 1;
            sceneModel.FindModel<ExpeditionModel>().LeavePage?.Invoke();


            return Task.CompletedTask;
        }
        private void OnDestroy()
        {
            // Clears the input block in case the page is destroyed in the middle of a slide.
            sceneModel.View.NonAnimationBlock = false;
        }
        
        protected async Task BackAction()
        {
            try
            {
                // Back is tried in order: first the context back action, when it is set and
                // returns true, then the view layer history. Only if neither handles it does the
                // loader go back.
                if ((sceneModel.View.ContextBackAction != null &&
                     await sceneModel.View.ContextBackAction()) ||
                    sceneModel.View.ViewLayerHistoryBack())
                {
                    return;
                }
                await sceneModel.Loader.HistoryBack();
            }
            catch (Exception ex)
            {
                // Logged, then rethrown, so the caller still sees the failure.
                GeServerAgent.Utility.GeLogger.Error(ex);
                throw;
            }
        }
    }
}
