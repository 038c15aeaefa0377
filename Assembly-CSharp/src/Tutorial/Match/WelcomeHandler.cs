/*
 * Shows a localized welcome caption with the joystick and attack button hidden, then waits for a
 * click or touch, polled in Update, before showing the successor.
 */
using Ninject;
using Tutorial.Menu;
using UI.Match.Hud;
using UnityClient.Common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Tutorial.Match
{
    public class WelcomeHandler : TutorialHandler, IUpdatable
    {
        private bool _enabled;
        
        [Inject]
        public HudContext Hud { get; set; }


        public override void Show()
        {
            _enabled = true;
            Hud.ShowJoystik = false;
            Hud.AttackButtonVisible = false;
            
            TutorialTip.Instance.ShowCapture(GetTextByKey("MATCH_WELCOME"), null);
        }

        private void OnTap()
        {
            if (Successor != null)
            {
                Successor.Show();
            }
        }

        public void Update()
        {
            if (!_enabled)
            {
                return;
            }

            // touchCount stays above zero for as long as a finger is down, so clearing _enabled
            // first makes the step advance only once.
            if (Input.GetMouseButtonDown(0) || Input.touchCount > 0) 
            {
                _enabled = false;
                OnTap();
            }
        }
    }
}
