/*
 * Runs the tutorial step that teaches movement. Show shows the joystick, highlights its area with
 * a localized tip and starts throbbing the joystick's parent. The first joystick press stops the
 * throb, drops the highlight, and points an arrow with a text tip at a fixed spot. Update, polled
 * by its caller, animates the throb; once the local hero reaches that spot, it unsubscribes from
 * the joystick and shows the successor. Configure and SetLocalHero must run before Show, which
 * reads both.
 */
using Ninject;
using Tutorial.Menu;
using UI.Match.Hud;
using UnityClient.Common;
using UnityClient.Heroes.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial.Match
{
    public class MovementHandler : TutorialHandler, IUpdatable
    {
        [Inject]
        public TipArrow Arrow { get; set; }
        
        [Inject]
        public HudContext Hud { get; set; }
        

        [Inject] 
        public ExecutionFiber Fiber { get; set; }
        
        private readonly Vector3 _arrowPosition;
        private UnityClient.Heroes.Models.Hero _localHero;
        private Transform _joystickParent;
        private Vector3 _initialPosition;
        private NGUIJoystick _joystick;

        private bool _enabled = false;
        private bool _throbJoystickEnabled;
        
        public MovementHandler(Vector3 arrowPosition)
        {
            _arrowPosition = arrowPosition;
        }
        
        public void SetLocalHero(UnityClient.Heroes.Models.Hero localHero)
        {
            _localHero = localHero;
        }

        public override void Show()
        {
            ShowArea();
        }

        public void Configure(NGUIJoystick joystick)
        {
            _joystick = joystick;            
        }

        private void ShowArea()
        {
            // Captured here because the throb and its reset scale the parent, not the joystick
            // itself.
            _joystickParent = _joystick.transform.parent;
            
            Hud.ShowJoystik = true;
            _throbJoystickEnabled = true;
            
            TutorialTip.Instance.ActivateInteractableElement(Hud.TutorialManager.InteractableJoystickArea, GetTextByKey("MATCH_JOYSTICKAREA"), null);
            
            _joystick.OnPressed += OnJoystickPressed;
            
            _initialPosition = _localHero.Position;
            SimpleLogger.Logger.Log("initialPosition = " + _initialPosition, false);
            _enabled = true;
        }
        
        private void OnJoystickPressed()
        {
            // Only the first press after ShowArea acts, since the flag is cleared before anything
            // else.
            if (!_throbJoystickEnabled)
            {
                return;
            }
            _throbJoystickEnabled = false;
            // Resets the scale that the throb left mid-swing.
            _joystickParent.localScale = Vector3.one;
            TutorialTip.Instance.DeactivateCurrentInteractableElement();
            TutorialTip.Instance.Visible = false;
            ShowTip();
        }

        private void ShowTip()
        {
            Arrow.Show(_arrowPosition, true);
            Hud.TipVisible = true;
            Hud.TipText = "Proceed to the arrow.";
        }

        public void Update()
        {
            // Runs before the enabled check, so the throb follows its own flag.
            ThrobJoystick();
            
            if (!_enabled)
            {
                return;
            }
            
            // 2 is a squared distance, so the hero must come within about 1.41 units.
            if ((_localHero.Position - _arrowPosition).sqrMagnitude < 2f)
            {
                _enabled = false;
                _joystick.OnPressed -= OnJoystickPressed;
                
                if (Successor != null)
                {
                    Successor.Show();
                }
            }
        }
        
        void ThrobJoystick()
        {
            if (!_throbJoystickEnabled)
            {
                return;
            }
            // The scale swings between 0.8 and 1.2, completing one cycle every 2π/3, about 2.09
            // seconds.
            _joystickParent.localScale = (0.2f * Mathf.Sin(Time.time * 3f) + 1f) * Vector3.one;  
        }

     
    }
}
