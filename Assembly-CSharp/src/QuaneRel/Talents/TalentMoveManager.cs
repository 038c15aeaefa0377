/*
 * Drags a talent icon with the first touch and then eases talent icons into place.
 * InitTalentPickup checks whether that touch is still held. If it is, it activates replacing mode
 * and moves ReplacingTalent toward the finger every frame, remembering the tagged UI object under
 * it. On release it clicks that object's binding, or, if there is none, eases the talent back to
 * its stored Position. SwapTalents eases ReplacingTalent and ReplacableTalent from their current
 * transforms to their stored positions, then fires OnTalentMoved once. All moves share
 * CalculateMovement and the two injected MovableTalentContext instances.
 */
using System;
using System.Collections.Generic;
using EZData;
using Ninject;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuaneRel.Talents
{
    public class TalentMoveManager : EZData.Context
    {
        /// <summary>
        /// Holds the one-frame-deferred StartEquip call; the callback disposes this itself after
        /// running.
        /// </summary>
        private IDisposable _activateDisposable;
        /// <summary>
        /// Captured when SwapTalents starts, so later SetData calls do not retarget a running swap.
        /// </summary>
        private Vector3 _replacingDestination;
        private Vector3 _replacableDestination;

        /// <summary>
        /// Fired once when both swap moves arrive, then set to null, so callers must assign it
        /// again before each swap.
        /// </summary>
        public Action OnTalentMoved;
        /// <summary>
        /// Lerp rate per second: at deltaTime 1/60 each frame covers 0.2 of the remaining distance.
        /// </summary>
        private const int MOVEMENT_SPEED = 12;
        /// <summary>
        /// Compared with a squared distance, so a move snaps to its destination once it is within
        /// 0.1 units.
        /// </summary>
        private const float CLOSE_DISTANCE = 0.01f;

        /// <summary>
        /// Starts as Disposable.Empty so Dispose can be called before anything has subscribed.
        /// </summary>
        private IDisposable _swapDisposable = Disposable.Empty;
        private IDisposable _dragDisposable = Disposable.Empty;
        private bool _holdingInput;
        private Touch _touch;
        private Vector3 _inputPosition = Vector3.zero;
        /// <summary>
        /// Reused for every raycast and bound to the EventSystem that is current when this manager
        /// is constructed.
        /// </summary>
        private readonly PointerEventData _pointer = new PointerEventData(EventSystem.current);
        /// <summary>
        /// Buffer that RaycastAll refills on each drag frame.
        /// </summary>
        private readonly List<RaycastResult> raycastResults = new List<RaycastResult>();

        /// <summary>
        /// Tagged object under the finger; on release it decides between clicking that object and
        /// returning the talent.
        /// </summary>
        private GameObject _target;
        private IDisposable _returnDisposable;
        /// <summary>
        /// z value given to the dragged icon's canvas-local position.
        /// </summary>
        private const float DISTANCE_TO_CAMERA = 5f;
        private const string RAYCAST_TAG = "UIRaycastTarget";
        private static RectTransform _canvasRect;
        
        public readonly VariableContext<MovableTalentContext> ReplacingTalentEzVariableContext = new VariableContext<MovableTalentContext>(null);
        public readonly VariableContext<MovableTalentContext> ReplacableTalentEzVariableContext = new VariableContext<MovableTalentContext>(null);

        [Inject]
        public MovableTalentContext ReplacingTalent
        {
            get => ReplacingTalentEzVariableContext.Value;
            set => ReplacingTalentEzVariableContext.Value = value;
        }

        [Inject]
        public MovableTalentContext ReplacableTalent
        {
            get => ReplacableTalentEzVariableContext.Value;
            set => ReplacableTalentEzVariableContext.Value = value;
        }

        public void ActivateReplacingMode(InteractableTalentContext replacingTalent)
        {
            // Records the talent and its slot's world position, which serves as both the return
            // target and the swap target.
            ReplacingTalent.SetData(replacingTalent.Talent, replacingTalent.BindedGameObject.transform.position);
            replacingTalent.Swap(true);

            // Defers StartEquip through a zero-frame timer instead of calling it right after
            // Swap(true).
            _activateDisposable = Observable.TimerFrame(0, FrameCountType.Update).Subscribe(_ =>
            {
                replacingTalent.StartEquip();
                _activateDisposable.Dispose();
            });
        }

        public void SetReplacableTalent(InteractableTalentContext replacableTalent)
        {
            var talentContext = replacableTalent.Talent;
            var position = replacableTalent.BindedGameObject.transform.position;

            replacableTalent.Swap(true);

            // A different, non-empty talent becomes the replacable one; an empty slot or the same
            // ability id instead makes this slot the replacing talent's new destination and clears
            // the replacable context.
            if (!replacableTalent.Empty && talentContext.UserAbility.Id != ReplacingTalent.Talent.UserAbility.Id)
            {
                ReplacableTalent.SetData(talentContext, position);
            }
            else
            {
                ReplacingTalent.SetData(talentContext, position);
                ReplacableTalent.ClearData();
            }
        }

        public void SwapTalents()
        {
            _replacingDestination = ReplacingTalent.Position;
            _replacableDestination = ReplacableTalent.Position;

            // Stops any running swap so two update loops never move the same contexts.
            _swapDisposable.Dispose();
            _swapDisposable = Observable.EveryUpdate().Subscribe(_ => { SwapUpdate(); });
        }

        private void SwapUpdate()
        {
            var swaped = UpdateMoveContextPosition(ReplacingTalent, _replacingDestination);
            var replaced = UpdateMoveContextPosition(ReplacableTalent, _replacableDestination);

            // Continues until both contexts report arrival; a context without a Talent counts as
            // arrived at once.
            if (swaped == false || replaced == false)
                return;

            _swapDisposable.Dispose();

            if (OnTalentMoved == null)
                return;

            OnTalentMoved();
            OnTalentMoved = null;
        }

        private bool UpdateMoveContextPosition(MovableTalentContext talentContext, Vector3 destination)
        {
            // Nothing to move, so it is reported as arrived and a swap can finish with only one
            // context set.
            if (talentContext.Talent == null)
                return true;

            var position = talentContext.LocalTransform.position;

            position = CalculateMovement(position, destination);
            talentContext.Move(position);

            // Exact comparison works because CalculateMovement snaps to the destination when
            // close.
            if (position != destination)
                return false;

            // Publishes arrival and then clears the context, so it must be set again before its
            // next move.
            talentContext.MoveFinished.OnNext(talentContext.Talent.UserAbility);
            talentContext.ClearData();
            return true;
        }

        private Vector3 CalculateMovement(Vector3 position, Vector3 destination)
        {
            // Copying z first means only x and y are interpolated, and depth never blocks the snap
            // check.
            position.z = destination.z;
            // Clamp01 prevents overshoot on long frames: deltaTime 0.1 gives 1.2, clamped to 1,
            // which lands exactly on the destination.
            position = Vector3.Lerp(position, destination, Mathf.Clamp01(Time.deltaTime * MOVEMENT_SPEED));

            if ((position - destination).sqrMagnitude < CLOSE_DISTANCE)
                position = destination;

            return position;
        }

        public void InitTalentPickup(InteractableTalentContext talentContext)
        {
            SimpleLogger.Logger.Log<TalentMoveManager>("Initiate Pickup -> talent " + talentContext.Talent.Name, false);
            // Multi-touch stays off for the whole drag and is turned back on by each path that
            // ends the drag.
            UnityEngine.Input.multiTouchEnabled = false;
            if (UnityEngine.Input.touchCount > 0)
            {
                _touch = UnityEngine.Input.GetTouch(0);
                // Canceled or Ended counts as released; every other phase counts as held.
                _holdingInput = !(_touch.phase == TouchPhase.Canceled || _touch.phase == TouchPhase.Ended);
            }
            else
            {
                _holdingInput = false;
            }

            if (_holdingInput)
            {
                SimpleLogger.Logger.Log<TalentMoveManager>("Start Replacing -> talent " + talentContext.Talent.Name, false);

                ActivateReplacingMode(talentContext);
                // Drags once immediately, then every frame through IntervalFrame(1), until
                // DragTalent sees the release.
                DragTalent();
                _dragDisposable = Observable.IntervalFrame(1, FrameCountType.Update).Subscribe(_ => { DragTalent(); });
            }
            else
            {
                SimpleLogger.Logger.Log<TalentMoveManager>("End Replacing -> talent " + talentContext.Talent.Name, false);

                UnityEngine.Input.multiTouchEnabled = true;
                // Disposes any drag subscription left over from an earlier pickup.
                _dragDisposable.Dispose();
            }
        }

        private void DragTalent()
        {
            if (UnityEngine.Input.touchCount > 0)
            {
                _touch = UnityEngine.Input.GetTouch(0);
                _holdingInput = !(_touch.phase == TouchPhase.Canceled || _touch.phase == TouchPhase.Ended);
                _inputPosition = _touch.position;
            }
            else
            {
                _holdingInput = false;
            }

            if (_holdingInput)
            {
                UpdateDragTalentPosition(_inputPosition);

                // Refreshed on every held frame, so the object under the finger in the last held
                // frame is the one used on release.
                _target = this.FindSwapObjectInPosition(_inputPosition);
            }
            else
            {
                _dragDisposable.Dispose();
                UnityEngine.Input.multiTouchEnabled = true;
                var initiateSwap = _target != null;
                
                if (initiateSwap)
                {
                    SimpleLogger.Logger.Log<TalentMoveManager>("Initiating talent equip/swap", false);

                    _target.GetComponent<NguiOnDragableClickBinding>().InternalClick();
                    _target = null;
                }
                else
                {
                    SimpleLogger.Logger.Log<TalentMoveManager>("Return Talent to initial position", false);

                    // ReturnToPosition disposes this loop once the talent reaches its stored
                    // Position.
                    _returnDisposable = Observable.EveryUpdate().Subscribe(_ => { ReturnToPosition(ReplacingTalent); });
                }
            }
        }

        private void UpdateDragTalentPosition(Vector3 position)
        {
            var size = CanvasRect.sizeDelta;
            // Screen to viewport (0..1), then to canvas space centred on zero: on a 1080x1920
            // canvas, viewport (0.5, 0.5) maps to (0, 0) and (1, 1) maps to (540, 960).
            position = Camera.main.ScreenToViewportPoint(position);
            position = size * -0.5f + Vector2.Scale(position, size);
            position.z = DISTANCE_TO_CAMERA;

            // Passing through CalculateMovement makes the icon trail the finger instead of jumping
            // to it.
            ReplacingTalent.LocalTransform.localPosition =
                CalculateMovement(ReplacingTalent.LocalTransform.localPosition, position);
        }

        private GameObject FindSwapObjectInPosition(Vector3 position)
        {
            _pointer.position = position;
            EventSystem.current.RaycastAll(_pointer, raycastResults);

            // Returns the first hit with the tag, in the order RaycastAll filled the list, or null
            // if none is tagged.
            for (var i = 0; i < raycastResults.Count; i++)
            {
                var raycastResult = raycastResults[i];
                if (!raycastResult.gameObject.CompareTag(RAYCAST_TAG))
                    continue;

                return raycastResults[i].gameObject;
            }

            return null;
        }

        private void ReturnToPosition(MovableTalentContext movableTalentContext)
        {
            // The destination is the context's own Position, which is the slot recorded when the
            // pickup began.
            var dispose = this.UpdateMoveContextPosition(movableTalentContext, movableTalentContext.Position);

            if (dispose == false)
                return;

            _returnDisposable.Dispose();
        }

        private static RectTransform CanvasRect
        {
            get
            {
                // Looked up by name once; the cache is static, so every instance shares it.
                if (_canvasRect == null)
                    _canvasRect = GameObject.Find("CanvasMain").GetComponent<RectTransform>();

                return _canvasRect;
            }
        }
    }
}
