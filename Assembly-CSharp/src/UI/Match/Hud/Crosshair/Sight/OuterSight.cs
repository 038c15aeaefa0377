/*
 * Outer sight made of several canvas-group parts: it tints their images white on entering search
 * status, does not move when only the potential zone is reached, and hides or shows by setting
 * every part's alpha.
 */
using QuaneRel.Heroes.Mediators;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Match.Hud.Crosshair.Sight
{
    public class OuterSight : BasicSight
    {
        public CanvasGroup[] Parts;
        private Image[] PartsImages;

        private void Start()
        {
            // Image components are cached in the same order as Parts, for the tint in
            // SetSearchTargetStatus.
            PartsImages = new Image[Parts.Length];
            for (int i = 0; i < Parts.Length; i++)
            {
                PartsImages[i] = Parts[i].GetComponent<Image>();
            }
        }

        public override void LockTargetInPotentialZone(Transform remoteSight)
        {
        }

        public override void SetSearchTargetStatus(Vector3 searchTargetPosition) {
            
            base.SetSearchTargetStatus(searchTargetPosition);
            
            for (int i = 0; i < PartsImages.Length; i++)
            {
                PartsImages[i].color = Color.white;
            }
        }
        public override bool Visible
        {
            set
            {
                foreach (CanvasGroup image in Parts)
                {
                    image.alpha = value ? 1 : 0;
                }
            }
        }

    }//end OuterSigth
}
