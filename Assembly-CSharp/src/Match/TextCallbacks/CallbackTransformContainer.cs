/*
 * Scene component that gives code the notice parents, banner animators, texts and effects, and
 * publishes itself through the static Instance from Awake until OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Match.TextCallbacks {
    public class CallbackTransformContainer : MonoBehaviour {
        public Transform AttackCallbackParent;
        public Transform LootPickupCallbackText;
        public Transform HitAmountCallbackParent;
        
        public Animator Revenge;
        public Animator DoubleKill;
        public Animator TripleKill;
        public Animator FirstBlood;
        public Animator OneShot;
        public Animator MissTarget;
        public Animator Dodge;
        public Animator NoTarget;
        public Animator AssistKill;
        public Animator MyKill;
        public Animator ChargeAttack;

        public Text DamageInfo;
        public Text Killer;

        public RectTransform WarningIndicators;
        public ParticleSystem VFXCallback;

        public KillCallbackContainer KillCallbackContainer;
        
        public static CallbackTransformContainer Instance;

        private void Awake()
        {
            Instance = this;
        }

        public void InitializeWarningIndicators(bool isLocalHeroMelee)
        {
            if (!isLocalHeroMelee)
            {
                // For a non-melee hero the indicator rect shrinks to a point a third of the way
                // across and halfway up its parent; a melee hero keeps the layout set in the
                // scene.
                WarningIndicators.anchorMin = new Vector3(0.33f, 0.5f);
                WarningIndicators.anchorMax = new Vector3(0.33f, 0.5f);
                WarningIndicators.offsetMin = Vector2.zero;
                WarningIndicators.offsetMax = Vector2.zero;
            }
        }

        private void OnDestroy()
        {
            // Cleared so that Instance does not point at this object after it is destroyed.
            Instance = null;
        }
    }
}
