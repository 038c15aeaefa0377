/*
 * Fades one Animator layer's weight to zero over repeated Crossfade calls, which do nothing until
 * Enabled is set; reaching the cutoff zeroes the weight and clears Enabled.
 */
using System;
using UnityEngine;

namespace QuaneRel.Utils
{
    //smooth fade animation layer of animator
    public class AnimationFader
    {
        private Animator _animator;
        private int _layer;

        public AnimationFader(Animator _animator, int layer)
        {
            this._animator = _animator;
            this._layer = layer;
        }

        public bool Enabled { get; set; }


        public void Crossfade(float fadeSpeed)
        {
            if (Enabled == false)
            {
                return;
            }

            // The target lies below zero and Mathf.Lerp clamps the factor to 0..1; e.g. weight 1,
            // deltaTime 0.02 and fadeSpeed 5 give 1 + (-0.1 - 1) * 0.1 = 0.89.
            var fadeValue = Mathf.Lerp(_animator.GetLayerWeight(_layer), -.1f, Time.deltaTime * fadeSpeed);
            fadeValue = (float) Math.Round(fadeValue, 2);

            // At 0.1 or less the weight is snapped to 0 and the fade stops, so it must be
            // re-enabled to fade again.
            if (fadeValue <= 0.1f)
            {
                fadeValue = 0;
                Enabled = false;
            }

            _animator.SetLayerWeight(_layer, fadeValue);
        }
    }
}
