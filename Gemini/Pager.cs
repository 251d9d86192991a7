/*
 * Keeps a pager of six reusable numbered buttons, plus previous, next, first and last buttons, in
 * step with a selected page between 1 and MaxPage. OnDeploy must run first, because it creates the
 * buttons and wires every click to SwitchPageTo. SwitchPageTo clamps the page, slides the visible
 * six-page window only as far as needed, repaints the buttons through Refresh and raises
 * OnPageChange. The selected page, the window start and MaxPage are shared state that every click
 * path goes through.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class Pager : DeployableComponentBase
    {
        private const int ButtonCount = 6;

        public int CurrentPage
        {
            get => _currentSelectedPage;
            // Assigning goes through SwitchPageTo, so the value is clamped and OnPageChange fires
            // only when the new page differs from the current one.
            set => SwitchPageTo(value);
        }

        public int MaxPage
        {
            get => _maxPage;
            set
            {
                // Zero is stored as 1, so there is always at least one page. The current page is
                // then clamped again against the new maximum. Because the notify check compares
                // the pages before clamping, this step raises no OnPageChange.
                _maxPage = value == 0 ? 1 : value;
                SwitchPageTo(_currentSelectedPage);
            }
        }

        [SerializeField] private Button leftButton;
        [SerializeField] private GameObject buttonsArea;
        [SerializeField] private Button rightButton;
        [SerializeField] private Button headButton;
        [SerializeField] private Button tailButton;
        [SerializeField] private PagerButton pagerButtonPrefab;

        private List<PagerButton> _pagerButtons = new List<PagerButton>();

        private int _currentSelectedPage = 1;
        /// <summary>
        /// This is the page number shown on the first of the six buttons.
        /// </summary>
        private int _buttonGroupStartPage = 1;
        private int _maxPage = 1;

        public Action<int> OnPageChange;

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            for (var i = 0; i < ButtonCount; i++)
            {
                var button = Instantiate(pagerButtonPrefab, buttonsArea.transform);
                // The handler reads the button's Number at click time. Refresh rewrites that
                // Number as the window slides, so one handler serves every page the button shows.
                button.Button.OnClick(_pagerButton => SwitchPageTo(_pagerButton.Number), button);
                button.Number = i + 1;
                _pagerButtons.Add(button);
            }

            leftButton.OnClick(_ =>
            {
                // Previous wraps from page 1 to MaxPage, and next wraps from MaxPage back to 1.
                var number = _currentSelectedPage - 1 < 1
                    ? MaxPage
                    : _currentSelectedPage - 1;
                SwitchPageTo(number);

            }, 0.5f);

            rightButton.OnClick(_ =>
            {
                var number = _currentSelectedPage + 1 > MaxPage
                    ? 1
                    : _currentSelectedPage + 1;
                SwitchPageTo(number);

            }, 0.5f);

            headButton.OnClick(_ => SwitchPageTo(1),  0.5f);

            tailButton.OnClick(_ => SwitchPageTo(MaxPage), 0.5f);

            return Task.CompletedTask;
        }

        public void SwitchPageTo(int page)
        {
            SwitchPageTo(page, _currentSelectedPage != page);
        }

        public void SwitchPageTo(int page, bool notifyEvent)
        {
            if (page < 1)
            {
                page = 1;
            }
            else if (page > _maxPage)
            {
                page = _maxPage;
            }

            // Moving back keeps the selection at least two buttons from the left edge, and the
            // window start only moves down, to the page minus 2, clamped at 1. From window 5..10,
            // going to page 4 gives start 2, so the buttons show 2..7.
            if (page < _currentSelectedPage)
            {
                var startPage = page - 2;
                if (startPage < 1)
                {
                    startPage = 1;
                }

                if (_buttonGroupStartPage > startPage)
                {
                    _buttonGroupStartPage = startPage;
                }
            }
            else if (page > _currentSelectedPage)
            {
                // Moving forward keeps up to two pages to the right of the selection, and the
                // window start only moves up. With MaxPage 10 and window 1..6, going to page 5
                // gives end 7 and start 2, so the buttons show 2..7; going to page 10 gives end 10
                // and start 5. Reselecting the same page leaves the window unchanged.
                var endPage = page + 2;
                if (endPage > MaxPage)
                {
                    endPage = MaxPage;
                }

                var startPage = endPage - ButtonCount + 1;
                if (startPage < 1)
                {
                    startPage = 1;
                }

                if (_buttonGroupStartPage < startPage)
                {
                    _buttonGroupStartPage = startPage;
                }
            }

            _currentSelectedPage = page;
            Refresh(_buttonGroupStartPage, page);

            if (notifyEvent)
            {
                OnPageChange?.Invoke(page);
            }
        }

        public override void OnUndeploy()
        {
            // Destroys the created buttons and empties the list, so a later OnDeploy builds a
            // fresh set.
            foreach (var button in _pagerButtons)
            {
                if (button != null && button.gameObject != null)
                {
                    Destroy(button.gameObject);
                }
            }

            _pagerButtons.Clear();
        }

        public void ActivateHeadTailButton(bool isActive)
        {
            headButton.gameObject.SetActive(isActive);
            tailButton.gameObject.SetActive(isActive);
        }

        private void Refresh(int pageStartNumber, int selectedPage)
        {
            // Needs the six buttons created in OnDeploy. Buttons past MaxPage are hidden, so with
            // MaxPage 3 only the first three show. Each button is turned off and relabelled, and
            // only the one that matches the selected page is turned on.
            for (int i = 0, nextPage = pageStartNumber; i < ButtonCount; i++, nextPage++)
            {
                var pageButton = _pagerButtons[i];
                pageButton.TurnOff();
                pageButton.Number = nextPage;

                if (nextPage > MaxPage)
                {
                    pageButton.gameObject.SetActive(false);
                    continue;
                }

                pageButton.gameObject.SetActive(true);
                if (nextPage == selectedPage)
                {
                    pageButton.TurnOn();
                }
                else
                {
                    pageButton.TurnOff();
                }
            }
        }
    }
}
