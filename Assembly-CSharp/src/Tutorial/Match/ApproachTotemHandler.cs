/*
 * Runs the tutorial step that waits for the local hero to reach a fixed spot. Show marks the spot
 * with an arrow, sets a HUD tip and arms the check. Update, polled by its caller, then disarms the
 * check once the hero arrives, hides the arrow and shows the successor. SetLocalHero must run
 * before the check is armed.
 */
using Ninject;
using Tutorial.Menu;
using UI.Match.Hud;
using UnityClient.Common;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace Tutorial.Match
{
    public class ApproachTotemHandler : TutorialHandler
    {
        private readonly Vector3 _arrowPosition;
        private Hero _localHero;
        
        [Inject]
        public TipArrow Arrow { get; set; }
        
        [Inject]
        public HudContext Hud { get; set; }

        private bool _enabled;
        
        public ApproachTotemHandler(Vector3 arrowPosition)
        {
            _arrowPosition = arrowPosition;
        }

        public void SetLocalHero(Hero localHero)
        {
            _localHero = localHero;
        }

        public void Update()
        {
            if (!_enabled)
            {
                return;
            }
            
            // 0.64 is a squared distance, so the radius is 0.8 units: a hero 0.7 away gives 0.49
            // and passes.
            if ((_localHero.Position - _arrowPosition).sqrMagnitude < 0.64f)
            {
                _enabled = false;
                Arrow.Hide();
                if (Successor != null)
                {
                    Successor.Show();                    
                }
            }
        }

        public override void Show()
        {
            Debug.LogError("_arrowPosition = " + _arrowPosition);
            Arrow.Show(_arrowPosition, true);
            Hud.TipVisible = true;
            Hud.TipText = "Approach the totem to be able to hit it.";
            _enabled = true;
        }
    }
}
