/*
 * Turns the local hero's combat events into on-screen notices. Configure wraps each child row
 * under the attack callback parent as a pooled text context and subscribes the kill handler. Each
 * handler takes a context from the shared TextCallbackPool, writes a rich-text label into it and
 * hands it to the TextCallbackQueue, which moves it and later releases it back to the pool. A
 * separate path shows a charge-attack banner on the DamageInfo text and drives its animator with
 * in and out triggers. Static data from the network client supplies avatar names and localized
 * ability names.
 */
using System;
using System.Text;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client;
using QuaneRel.InGame.Lootable;
using QuaneRel.Shared;
using QuaneRel.Socials;
using Ninject;
using SimpleLogger;
using UniRx;
using UnityClient;
using UnityClient.Heroes.Models;
using UnityClient.PoolManager;
using UnityClient.Unsorted;
using UnityEngine;
using UnityEngine.UI;

namespace Match.TextCallbacks.Attack {
    public class AttackCallback {
        private readonly INetworkManager _networkManager;
        private readonly TextCallbackPool _pool;
        private readonly GCManager _gcManager;
        
        /// <summary>
        /// Set by Configure and read by every handler, so Configure must run before any event
        /// arrives.
        /// </summary>
        private Hero _localHero;
        /// <summary>
        /// True while the charge banner is shown, so the in trigger is set only once during a run
        /// of charge hits.
        /// </summary>
        private bool _chargeAnimActive = false;
        
        /// <summary>
        /// Hex colors written into Unity rich-text color tags by GetStringByTextAndColor.
        /// </summary>
        private readonly string YELLOW_COLOR = "#FFFF00";
        private readonly string RED_COLOR = "#FF0000";
        private readonly string WHITE_COLOR = "#FFFFFF";
        
        /// <summary>
        /// Both are filled by Ninject property injection after construction, so they cannot be used
        /// inside the constructor.
        /// </summary>
        [Inject] public CallbackTransformContainer CallbackTransformContainer { get; set; }
        [Inject] public TextCallbackQueue TextCallbackQueue { get; set; }
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Pending 45-frame timer that plays the charge banner's out animation; it is replaced on
        /// every charge hit.
        /// </summary>
        private IDisposable _inDisposable = UniRx.Disposable.Empty;
        /// <summary>
        /// One buffer reused for every label; each handler empties it first by setting Length to 0.
        /// </summary>
        private StringBuilder _labelBuilder = new StringBuilder();
        /// <summary>
        /// Kept apart from _labelBuilder because GetStringByTextAndColor runs while a label is half
        /// built, and a shared buffer would wipe that label.
        /// </summary>
        private readonly StringBuilder _colorTextBuilder = new StringBuilder();

        public AttackCallback(INetworkManager networkManager, TextCallbackPool pool, GCManager gcManager) {
            _networkManager = networkManager;
            _pool = pool;
            _gcManager = gcManager;
        }

        public void Configure(Hero localHero) {
            _localHero = localHero;
            // Configure subscribes only the kill event, and the subscription lives in _disposables
            // until Destroy.
            _localHero.AttackHandler.KillSomeone.Subscribe(hero_OnKillSomeone).AddTo(_disposables);

            // Each existing child row becomes one pooled context, so the number of children caps
            // how many notices can be out at once.
            for (int i = 0; i < CallbackTransformContainer.AttackCallbackParent.childCount; i++) {
                var textContext = new AttackTextContext(CallbackTransformContainer.AttackCallbackParent.GetChild(i));
                // Initialize must run before the context is pooled, because Configure writes to
                // the Text that Initialize looks up.
                textContext.Initialize();
                _pool.Add(textContext);
            }
        }
        
        private void OnHitSomeone(IAttacker attacker, float chargeK, int damage) {
            // Weak charges show nothing: chargeK 0.05 returns here, while 0.1 goes on.
            if (chargeK < 0.1f) return;
            
            _labelBuilder.Length = 0;
            // Builds the localized charge title plus a larger damage line; for damage 25 the tail
            // is a line break followed by <size=40>-25 HP</size>. Replace then turns any NEWLINE
            // token in the localized text into a real line break.
            CallbackTransformContainer.DamageInfo.text = _labelBuilder
                .Append(Language.Get("CHARGE_ATTACK_TEXT"))
                .Append("\n<size=40>-")
                .Append(damage)
                .Append(" HP</size>")
                .Replace("NEWLINE","\n").ToString();
            // Cancels the pending out timer, so a new hit within 45 frames keeps the banner up
            // instead of letting it leave.
            _inDisposable.Dispose();

            if (!_chargeAnimActive) {
                _chargeAnimActive = true;
                CallbackTransformContainer.ChargeAttack.SetTrigger("in");
                // Clearing any queued out trigger stops the animator from leaving again right
                // after it enters.
                CallbackTransformContainer.ChargeAttack.ResetTrigger("out");
            }

            // Fires once, 45 frames after the latest charge hit, and plays the out animation.
            _inDisposable = Observable.TimerFrame(45).Subscribe((_) => {
                _chargeAnimActive = false;
                CallbackTransformContainer.ChargeAttack.ResetTrigger("in");
                CallbackTransformContainer.ChargeAttack.SetTrigger("out");
            });
        }

        /// <summary>
        /// The label is You hit followed by the target's name in yellow, with the local hero's
        /// avatar on the left and the target's on the right.
        /// </summary>
        private void hero_OnHitSomeone(IAttacker attacker)
        {
            _labelBuilder.Length = 0;
            var attackContext = _pool.Get<AttackTextContext>();
            attackContext.Configure(GetAvatarNameByClassId(_localHero.CharacterClassId), _labelBuilder.Append("You hit ").Append(GetStringByTextAndColor(attacker.PlayerName, YELLOW_COLOR)).ToString(),
                GetAvatarNameByClassId(attacker.CharacterClassId));
            TextCallbackQueue.Enqueue(attackContext);
            SimpleLogger.Logger.Log("Attacker = " + attacker.PlayerName);
        }

        private void hero_OnKillSomeone(QuaneRelRoomActor.KilledSomeoneEventArgs args) {
            // The Player's Tag must hold a Hero, because the as-cast gives null otherwise and the
            // next member access throws. Here attacker holds the hero that was killed.
            var attacker = ((Player)args.Someone).Tag as Hero;
            _labelBuilder.Length = 0;
            var attackContext = _pool.Get<AttackTextContext>();
            // The local hero's avatar sits on the left and the victim's on the right, and the
            // label reads You killed <color=#FFFF00>name</color>.
            attackContext.Configure(GetAvatarNameByClassId(_localHero.CharacterClassId), _labelBuilder.Append("You killed ").Append(GetStringByTextAndColor(attacker.PlayerName, YELLOW_COLOR)).ToString(),
                GetAvatarNameByClassId(attacker.CharacterClassId));
            TextCallbackQueue.Enqueue(attackContext);
            Debug.Log("Attacker = " + attacker.PlayerName);
        }

        private void hero_OnKillSomeoneByAbility(QuaneRelRoomActor.KilledSomeoneEventArgs args)
        {
            var attacker = ((Player)args.Someone).Tag as Hero;
            // A score of 1 is reported under the app's bundle identifier plus .kills, but only
            // when the hero in the event args is the local hero.
            if (attacker.ActorId == _localHero.ActorId) {
                _gcManager.ReportScore(1, Application.bundleIdentifier+".kills");
            }
            
            _labelBuilder.Length = 0;
            var attackContext = _pool.Get<AttackTextContext>();
            // The label is You, then the localized ability name, then the name in yellow.
            attackContext.Configure(GetAvatarNameByClassId(_localHero.CharacterClassId), _labelBuilder.Append("You ").Append(GetAbilityNameById(args.Data.UsedAbility)).Append(" ").Append(GetStringByTextAndColor(attacker.PlayerName, YELLOW_COLOR)).ToString(),
                GetAvatarNameByClassId(attacker.CharacterClassId));
            TextCallbackQueue.Enqueue(attackContext);
            SimpleLogger.Logger.Log("Attacker = " + attacker.PlayerName + ", ability = " + args.Data.UsedAbility);
        }

        private void hero_OnKilledBySomeone(IAttacker attacker)
        {
            _labelBuilder.Length = 0;
            var attackContext = _pool.Get<AttackTextContext>();
            // The sides swap compared with the kill notices: the attacker's avatar is on the left
            // and the local hero's on the right, and the message is red.
            attackContext.Configure(GetAvatarNameByClassId(attacker.CharacterClassId), _labelBuilder.Append(attacker.PlayerName).Append(GetStringByTextAndColor(" just killed you", RED_COLOR)).ToString(),
                GetAvatarNameByClassId(_localHero.CharacterClassId));
            TextCallbackQueue.Enqueue(attackContext);
            Debug.Log("Attacker = " + attacker.PlayerName);
        }

        private void hero_OnKilledBySomeoneAbility(IAttacker attacker, int abilityId)
        {
            _labelBuilder.Length = 0;
            var attackContext = _pool.Get<AttackTextContext>();
            // The localized ability name sits inside the red span, so the label reads name, then
            // in red just ability you.
            attackContext.Configure(GetAvatarNameByClassId(attacker.CharacterClassId), _labelBuilder.Append(attacker.PlayerName).Append(GetStringByTextAndColor(" just " + GetAbilityNameById(abilityId) + " you", RED_COLOR)).ToString(),
                GetAvatarNameByClassId(_localHero.CharacterClassId));
            TextCallbackQueue.Enqueue(attackContext);
            SimpleLogger.Logger.Log("Attacker = " + attacker.PlayerName + ", ability = " + abilityId);
        }

        private void hero_OnDamaged(IAttacker attacker, int damage) {
            // With Hp already at 0, the second test holds for any damage of 0 or more, so no
            // notice appears once the local hero is at 0 Hp. For example, Hp 0 with damage 30
            // returns here, while Hp 50 goes on.
            if (_localHero.Hp.Value == 0 && _localHero.Hp.Value - damage <= 0) return;
            
            _labelBuilder.Length = 0;
            var attackContext = _pool.Get<AttackTextContext>();
            // The label has three colored spans: the attacker's name in yellow, the fixed phrase
            // in white and the damage number in red.
            attackContext.Configure(GetAvatarNameByClassId(attacker.CharacterClassId), _labelBuilder.Append(GetStringByTextAndColor(attacker.PlayerName, YELLOW_COLOR)).Append(GetStringByTextAndColor(" damaged you",WHITE_COLOR)).Append(GetStringByTextAndColor(damage.ToString(), RED_COLOR)).ToString(),
                GetAvatarNameByClassId(_localHero.CharacterClassId));
            TextCallbackQueue.Enqueue(attackContext);
            SimpleLogger.Logger.Log("Attacker = " + attacker.PlayerName + ", damage = " + damage);
        }

        private void hero_OnReceiveDamageBySomeoneAbility(IAttacker attacker, int abilityId)
        {
            _labelBuilder.Length = 0;
            var attackContext = _pool.Get<AttackTextContext>();
            // The label has three colored spans: the attacker's name in yellow, the fixed phrase
            // in white and the ability name in red.
            attackContext.Configure(GetAvatarNameByClassId(attacker.CharacterClassId), _labelBuilder.Append(GetStringByTextAndColor(attacker.PlayerName, YELLOW_COLOR)).Append(GetStringByTextAndColor(" attacked you with ", WHITE_COLOR)).Append(GetStringByTextAndColor(GetAbilityNameById(abilityId), RED_COLOR)).ToString(),
                GetAvatarNameByClassId(_localHero.CharacterClassId));
            TextCallbackQueue.Enqueue(attackContext);
            SimpleLogger.Logger.Log("Attacker = " + attacker.PlayerName + ", ability = " + abilityId);
        }

        private void hero_OnDestroyed()
        {
        }

        private string GetAvatarNameByClassId(int characterClassId)
        {
            // The class id indexes the static class table, so a class named Mage gives
            // avatar_mage.
            return "avatar_" + _networkManager.Client.StaticData.Classes[characterClassId].Name.ToLower();
        }

        private string GetStringByTextAndColor(string text, string colorHext)
        {
            // Wraps text in a rich-text color tag, so name with #FF0000 gives
            // <color=#FF0000>name</color>. ToString returns a new string, so the buffer is free
            // for the next call.
            _colorTextBuilder.Length = 0;
            _colorTextBuilder.Append("<color="). Append(colorHext). Append(">"). Append(text). Append("</color>");
            return _colorTextBuilder.ToString();
        }

        private string GetAbilityNameById(int abilityId)
        {
            string defaultName = _networkManager.Client.StaticData.Abilities[abilityId].DbEntity.Name;
            string className = _networkManager.Client.StaticData.Abilities[abilityId].DbEntity.Class.Name;
            // The key is CLASS_ABILITY in upper case, so an ability named Fireball of class Mage
            // looks up MAGE_FIREBALL.
            string name = Language.Get(className.ToUpper() + "_" + defaultName.ToUpper());
            return name;
        }

        public void Destroy()
        {
            // Disposes the kill subscription added in Configure; the charge timer in _inDisposable
            // is held outside this composite.
            _disposables.Clear();
        }

        /// <summary>
        /// One notice row: a scene transform plus the images and text found on its
        /// AttackCallbackContainer. The queue moves the row through LocalPosition.
        /// </summary>
        private class AttackTextContext : ITextCallback, IPoolable {
            private readonly Vector3 _initialPosition;
            private readonly Transform _transform;
            public Vector3 InitialQueuePosition { get; set; }
            public Vector3 LocalPosition {
                get { return _transform.localPosition; }
                set { _transform.localPosition = value; }
            }
            public TextCallbackPool Pool { get; set; }

            private Image _leftHeroIconSprite;
            private Text _text;
            private Image _rightHeroIconSprite;


            public AttackTextContext(Transform transform) {
                // The row's position in the scene layout, restored on release so the row is ready
                // for its next use.
                _initialPosition = transform.localPosition;
                _transform = transform;
            }

            public AttackTextContext Initialize()
            {
                var container = _transform.GetComponent<AttackCallbackContainer>();
                _leftHeroIconSprite = container.LeftSprite;
                _text = container.Text;
                _rightHeroIconSprite = container.RightSprite;
                
                // Missing references are only logged and setup goes on, so a null Text makes
                // Configure throw later.
                if(_leftHeroIconSprite == null)
                    UnityEngine.Debug.LogError("leftHeroIconSprite null");
                
                if(_text == null)
                    UnityEngine.Debug.LogError("text null");
                
                if(_rightHeroIconSprite == null)
                    UnityEngine.Debug.LogError("rightHeroIconSprite null");

                return this;
            }

            public AttackTextContext Configure(string leftSprite, string text, string rightSprite)
            {
                _text.text = text;
                return this;
            }

            public void HandleGet() {
            }
        
            public void HandleRelease() {
                // Pool is set by TextCallbackPool.Get, so a context must come from Get before it
                // is released. After release the row returns to its scene position.
                Pool.Release(this);
                LocalPosition = _initialPosition;
            }
        }
    }
}
