/*
 * Context popup built from a list of action buttons. Callers Clear it, add buttons, optionally
 * call SetPosition with the element that opened it, then call ShowPopup. With two or more buttons
 * ShowPopup computes a screen position and enters the PopupQueue; with exactly one it runs that
 * action at once. Every button closes the popup before acting. Closing forgets the element and
 * pivot, so each show needs a new SetPosition. Visible drives animator flags and delays hiding by
 * 200 ms.
 */
using System;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using UniRx;
using Ninject;
using UnityClient;
using UnityEngine;

namespace QuaneRel.UI.Menu
{
    public class ActionsPopup : EZData.Context, IInitializable, IQueablePopup, IDisposable, IVisible
    {
        public delegate void ActionDelegate();

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
        private readonly Property<Vector3> _privatePositionProperty = new Property<Vector3>();

        private IDisposable _animDisposable = Disposable.Empty;
        private readonly Collection<ActionButtonContext> _privateButtonsInfos = new Collection<ActionButtonContext>();

        private readonly INetworkManager _networkManager;
        /// <summary>
        /// Length of the longest tip text added since Clear. It widens the popup.
        /// </summary>
        private int _tipLength;

        private RectTransform _callingObj;
        private TextAnchor? _pivot;

        [Inject] public PopupQueue PopupQueue { get; set; }

        public ActionsPopup(INetworkManager networkManager, ShadowPopup shadowPopup)
        {
            _networkManager = networkManager;
            shadowPopup.Register(this);
        }

        public Collection<ActionButtonContext> Buttons
        {
            get { return _privateButtonsInfos; }
        }

        public void Initialize()
        {
        }


        public void Clear()
        {
            _callingObj = null;
            _pivot = null;

            _tipLength = 0;
            Buttons.Clear();
        }

        /// <summary>
        /// Returns the index from Buttons.Add. The wrapped action closes the popup first, then runs
        /// the caller's action if there is one.
        /// </summary>
        public int AddButton(string caption, string tipText, ActionDelegate action)
        {
            if (!String.IsNullOrEmpty(tipText))
            {
                _tipLength = Math.Max(_tipLength, tipText.Length);
            }

            return Buttons.Add(new ActionButtonContext(caption, tipText, () =>
            {
                ClosePopup();

                if (action != null) action();
            }));
        }

        public int AddButton(string caption, ActionDelegate action)
        {
            return AddButton(caption, string.Empty, action);
        }

        public void SetPosition(RectTransform callingObj, TextAnchor popupPivot = TextAnchor.MiddleCenter)
        {
            _callingObj = callingObj;
            _pivot = popupPivot;
        }

        private void _SetPosition()
        {
            if (!_pivot.HasValue)
            {
                _pivot = TextAnchor.MiddleCenter;
            }

            // TextAnchor values run 0 to 8 in rows of three, starting at the upper left. This
            // gives x = 1, 0, -1 and y = -1, 0, 1. For example, MiddleRight (5) gives (-1, 0).
            Vector3 pivotDirection =
                new Vector3(1 - (int) _pivot.Value % 3, (int) _pivot.Value / 3 - 1);

            // Takes the point offset half the element's size along the direction, such as the
            // middle of its left edge for MiddleRight. With no element it uses the origin.
            Vector3 objPosition = _callingObj == null
                ? Vector3.zero
                : _callingObj.TransformPoint(_callingObj.rect.center +
                                             new Vector2(_callingObj.rect.width * pivotDirection.x,
                                                 _callingObj.rect.height * pivotDirection.y) * 0.5f);

            // The lines below map -1 to 1 onto 0 to the screen size in pixels, so 0 is the centre.
            // First, x is rescaled by the aspect ratio.
            objPosition.x *= Screen.height / (float) Screen.width;

            // Half sizes in pixels. Width is 240 per 32 tip characters, at least one unit, plus
            // 70. Height is 66 per button, minus 6, plus 60, so three buttons give 126.
            float popupWidth = 0.5f * (Mathf.Max(_tipLength / 32f, 1f) * 240f + 35 + 35);
            float popupHeight = 0.5f * ((66f * Buttons.Count - 6f) + 20f + 40f);

            Vector3 screenPos = new Vector3(0.5f * Screen.width * (1f + objPosition.x),
                0.5f * Screen.height * (1f + objPosition.y), 0);

            const float indent = 15f;

            // Moves the centre past the anchor by half the size plus the 15 px indent, then clamps
            // it so the popup stays on screen. A popup larger than the screen is centred instead.
            Vector3 position = new Vector3(
                2 * popupWidth > Screen.width
                    ? 0.5f * Screen.width
                    : Mathf.Clamp(screenPos.x + (popupWidth + indent) * pivotDirection.x, popupWidth,
                        Screen.width - popupWidth),
                2 * popupHeight > Screen.height
                    ? 0.5f * Screen.height
                    : Mathf.Clamp(screenPos.y + (popupHeight + indent) * pivotDirection.y, popupHeight,
                        Screen.height - popupHeight),

                0
            );
           


            Position = position;
        }

        public void ShowPopup()
        {
            // Reported on every call, even with no buttons.
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("action_popup_show");
            if (Buttons.Count > 1)
            {
                _SetPosition();
                PopupQueue.AddToQueue(this);
            }

            else if (Buttons.Count == 1)
            {
                Buttons.GetItem(0).OnClick();
            }
        }

        public void ClosePopup()
        {
            _callingObj = null;
            _pivot = null;
            PopupQueue.RemoveFromQueue(this);
        }

        public void Dispose()
        {
            _callingObj = null;
            _animDisposable.Dispose();
        }


        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return _privateVisibleProperty.GetValue(); }
            set
            {
                // Disposing first cancels a pending hide, so showing again during the fade-out
                // keeps the popup visible. Animator must be assigned before Visible changes.
                _animDisposable.Dispose();

                if (value)
                {
                    VisibleProperty.SetValue(true, false);
                    Animator.SetBool("out", false);
                    Animator.SetBool("in", true);
                }
                else
                {
                    Animator.SetBool("in", false);
                    Animator.SetBool("out", true);

                    // The bound flag is cleared only after 200 ms, so the out animation can play.
                    _animDisposable = Observable.Timer(TimeSpan.FromMilliseconds(200))
                        .Subscribe(_ => { VisibleProperty.SetValue(false, false); });
                }
            }
        }

        public Property<Animator> AnimatorProperty
        {
            get { return _privateAnimatorProperty; }
        }

        public Animator Animator
        {
            get { return AnimatorProperty.GetValue(); }
            set { AnimatorProperty.SetValue(value); }
        }

        public Property<Vector3> PositionProperty
        {
            get { return _privatePositionProperty; }
        }

        public Vector3 Position
        {
            get { return _privatePositionProperty.GetValue(); }
            set { _privatePositionProperty.SetValue(value); }
        }
    }
}
