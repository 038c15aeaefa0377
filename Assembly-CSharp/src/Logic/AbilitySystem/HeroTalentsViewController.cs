/*
 * Plays the visuals of hero talents on one configured HeroDummy. Each talent id is looked up as a
 * LinkageFxEntity in a database. Depending on whether the dummy is the caster or the target, the
 * entity's effect links drive animator parameters, prefab instances parented under the dummy's
 * bones, a sound and a delayed projectile. Configure must run before any Play call, and it wires
 * finish-ability state machines so that leaving them clears the animator parameters. Spawned
 * objects are kept in one of two places: as buffs per talent id until RemoveBuff or Reset, or as
 * one-shot effects that a timer destroys or that stay queued until StopAbility.
 */
using UniRx;
using System;
using System.Collections.Generic;
using System.Linq;
using Uniject;
using Uniject.Impl;
using UnityClient;
using Databases;
using QuaneRel.Databases;
using QuaneRel.Databases.Base;
using QuaneRel.Databases.TalentsEffects;
using QuaneRel.Heroes.Dummies;
using QuaneRel.Heroes;
using UniRx.Triggers;
using UnityClient.AbilitySystem;
using UnityEngine;

namespace Logic.AbilitySystem
{
	public class HeroTalentsViewController
	{
		#region Fields

		/// <summary>
		/// Animator integer parameters; ChangeAnimationState writes ids below 100 to the buff
		/// parameter and all other positive ids to this ability parameter.
		/// </summary>
		private const string ABILITYES_PARAMETER = "Ab_activate";
		private const string BUFF_PARAMETER = "Buff_activate";
		/// <summary>
		/// Multiplies VFXProjectile.Force into the projectile speed, so a force of 0.5 gives 10.
		/// </summary>
		private const float PROJECTILE_SPEED_FACTOR = 20f;
		/// <summary>
		/// Holds the OnEnable subscription and the projectile timers; only Destroy clears it.
		/// </summary>
		private readonly CompositeDisposable _disposables;
		/// <summary>
		/// State-machine exit subscriptions, rebuilt every time the dummy object is enabled.
		/// </summary>
		private readonly CompositeDisposable _animationDisposables;
		/// <summary>
		/// One-shot effects with no positive duration; they live until StopAbility runs without
		/// skipEffects.
		/// </summary>
		private readonly Queue<UnityGameObject> _effects;
		private readonly List<Renderer> _renderers;
		/// <summary>
		/// Original material per renderer instance id, so RestoreMaterials can undo a swap.
		/// </summary>
		private readonly Dictionary<int, Material> _materials;
		/// <summary>
		/// Buff effect objects per talent id; while a key is present, AddBuff spawns nothing for
		/// that id.
		/// </summary>
		private readonly Dictionary<int, List<UnityGameObject>> _activeBuffs;
		private readonly Database _database;
		private HeroDummy _dummy;

		#endregion

		#region Interface

		/// <summary>
		/// The database is resolved once here. IsFriendly starts true, so effects hidden from
		/// enemies are shown until a caller sets it false.
		/// </summary>
		public HeroTalentsViewController(DatabaseProvider provider, string databasePath)
		{
			_disposables = new CompositeDisposable();
			_animationDisposables = new CompositeDisposable();
			_activeBuffs = new Dictionary<int, List<UnityGameObject>>();
			_materials = new Dictionary<int, Material>();
			_effects = new Queue<UnityGameObject>();
			_renderers = new List<Renderer>();
			_database = provider.GetDatabase(databasePath);
			IsFriendly = true;
		}

		#endregion

		#region Implementation

		private bool IsConfigured => _dummy != null;

		public HeroDummy Dummy => _dummy;

		public bool DummyIsVisible { get; set; }

		public bool IsFriendly { get; set; }

		/// <summary>
		/// Configuration for only one dummy
		/// </summary>
		public void Configure(INetworkManager networkManager, HeroDummy dummy)
		{
			// Reset runs first so effects and materials tied to the previous dummy are torn down;
			// on a first call _dummy is null and StopAbility returns early.
			Reset();
			_dummy = dummy;
			// A disabled dummy is wired later by the OnEnable handler below instead.
			if (_dummy.enabled)
			{
				AnimationsSubscription(_dummy.Animator);
			}
			_dummy.UnityObject.OnEnableAsObservable().Subscribe(_ =>
			{
				// Old exit subscriptions are dropped before resubscribing, so each state machine
				// keeps a single handler.
				_animationDisposables.Clear();
				AnimationsSubscription(_dummy.Animator);
			}).AddTo(_disposables);
		}

		private void AnimationsSubscription(IAnimator animator)
		{
			// Only HeroFinishAbilityStateMachine behaviours count; exiting any of them zeroes both
			// animator parameters.
			var list = animator.GetBehaviours().OfType<HeroFinishAbilityStateMachine>();
			foreach (var machine in list)
			{
				machine.OnStateExitAsObservable().Subscribe(a => {
					ChangeAnimationState(0, animator);
				}).AddTo(_animationDisposables);
			}
		}

		public List<Renderer> Renderers
		{
			get
			{
				// A destroyed renderer compares equal to null in Unity, so one dead entry
				// invalidates the whole cache.
				if (_renderers.Any(r => r == null))
				{
					_renderers.Clear();
				}
				// While no dummy is configured the list stays empty, so material swaps do nothing.
				if (_renderers.Count == 0 && IsConfigured)
				{
					_renderers.AddRange(_dummy.UnityObject.GetComponentsInChildren<Renderer>());
				}
				return _renderers;
			}
		}

		public void Destroy()
		{
			// Reset needs _dummy for StopAbility, so the dummy is cleared last.
			Reset();
			_disposables.Clear();
			_animationDisposables.Clear();
			_dummy = null;
		}

		public void Reset()
		{
			// Destroys queued one-shot effects, restores materials and zeroes the animator
			// parameters; the id argument is not read.
			StopAbility(0);
			foreach (var pair in _activeBuffs)
			{
				foreach (var go in pair.Value)
				{
					go.Destroy();
				}
			}
			_activeBuffs.Clear();
			_materials.Clear();
			_renderers.Clear();
			_effects.Clear();
		}

		public void PlayAbility(int id, HeroDummy target, Vector3 targetPosition)
		{
			// The caster branch is used only when the target is this controller's own dummy.
			PlayAbility(id, _dummy == target, targetPosition);
		}

		public void PlayAbility(int id, bool self, Vector3 targetPosition)
		{
			if (!IsConfigured)
			{
				Debug.LogWarningFormat("{0} was not configured yet!", GetType().Name);
				return;
			}
			// The previous ability's queued effects and animation are cleared before the new one
			// starts.
			StopAbility(0);
			ExecuteTalentVisualization(id, self, false, targetPosition);
		}

		/// <summary>
		/// id is not read. With skipEffects true, queued effects survive while materials and
		/// animator parameters are still reset.
		/// </summary>
		public void StopAbility(int id = 0, bool skipEffects = false)
		{
			if (!IsConfigured) {
				return;
			}
			while (_effects.Count > 0 && !skipEffects) {
				_effects.Dequeue().Destroy();
			}
			RestoreMaterials();
			ChangeAnimationState(0, _dummy.Animator);
		}

		public void PlayHealingEffect()
		{
			// The buff is removed and then added again so that it restarts; AddBuff alone would
			// skip an id that is already present.
			RemoveBuff(162);
			AddBuff(162);
		}

		public void AddBuff(int id)
		{
			// Buffs always take the target branch (self is false), so they use the target effects
			// and the target animation, with no sound or projectile.
			if (!_activeBuffs.ContainsKey(id))
			{
				ExecuteTalentVisualization(id, false, true, Vector3.zero);
			}
		}

		public void RemoveBuff(int id)
		{
			// Passing skipEffects true keeps other abilities' queued effects alive.
			StopAbility(id, true);
			List<UnityGameObject> list;
			if (!_activeBuffs.TryGetValue(id, out list))
			{
				return;
			}
			_activeBuffs.Remove(id);
			foreach (var go in list)
			{
				go.Destroy();
			}
		}

		private void ExecuteTalentVisualization(int id, bool self, bool asBuff, Vector3 targetPosition)
		{
			// Ids of zero or below mean "no talent" and are ignored.
			if (id <= 0)
			{
				return;
			}
			var setup = _database.GetEntity<LinkageFxEntity>(e => e.HasId(id));
			if (setup.IsNullOrEmpty())
			{
				Debug.LogErrorFormat("Effects database has no an entity with id {0}", id);
				return;
			}

			IEnumerable<VFXLink> vfxIds;
			int amimationId;
			// The caster gets the self effects and animation, the sound, and a projectile whose
			// delayed start is tied to _disposables, so Destroy cancels it.
			if (self)
			{
				vfxIds = setup.SelfFxIds;
				amimationId = setup.SelfAnimationsId;
				PlaySoundFx(setup.SoundFxId, _dummy.AudioSource);
				if (setup.HasProjectile)
				{
					// відкладений старт снаряду
					Observable.Timer(TimeSpan.FromSeconds(setup.Projectile.Delay))
						.Subscribe(_ => ThroughProjectile(setup.Projectile, targetPosition))
						.AddTo(_disposables);
				}
			}
			else
			{
				vfxIds = setup.TargetFxIds;
				amimationId = setup.TargetAnimationsId;
			}
			// A non-positive animation id leaves the animator parameters as they are.
			if (amimationId > 0)
			{
				ChangeAnimationState(amimationId, _dummy.Animator);
			}
			if (vfxIds.Any())
			{
				// asBuff decides whether the spawned objects are kept in _activeBuffs or handed to
				// SetupAutoDelete.
				PlayVisualFx(id, vfxIds, _dummy.Transform, asBuff);
			}
		}

		private void ThroughProjectile(VFXProjectile setup, Vector3 target)
		{
			// A zero target counts as no target, and the projectile aims one unit ahead of the
			// dummy.
			if (target == Vector3.zero) {
				target = _dummy.Transform.Position + _dummy.Transform.Forward;
			}

			var vfx = _database.GetEntity<VisualFxEntity>(e => setup.Id == e.Id);
			if (vfx.Prefab == null)
			{
				Debug.LogErrorFormat("ThroughProjectile {0} has no prefab", vfx.Alias);
				return;
			}
			var projectile = new Effects.TalentProjectileEffect(_dummy, GameObject.Instantiate(vfx.Prefab));
			projectile.Configure(setup.Offset, target, setup.Force * PROJECTILE_SPEED_FACTOR);
			// With no positive duration, this controller never disposes the projectile.
			if (setup.Duration <= 0)
			{
				return;
			}
			// The disposal timer sits in _disposables, so Destroy cancels it before it fires.
			Observable.Timer(TimeSpan.FromSeconds(setup.Duration)).Subscribe(_ =>
			{
				projectile.Dispose();
			}).AddTo(_disposables);
		}

		private void ChangeAnimationState(int animationId, IAnimator animator)
		{
			// Both parameters are zeroed first, so at most one is non-zero afterwards. For
			// example, id 42 sets Buff_activate to 42, id 150 sets Ab_activate to 150, and 0 only
			// clears both.
			animator.SetInteger(BUFF_PARAMETER, 0);
			animator.SetInteger(ABILITYES_PARAMETER, 0);
			if (animationId <= 0) {
				return;
			}
			var parameter = animationId < 100 ? BUFF_PARAMETER : ABILITYES_PARAMETER;
			animator.SetInteger(parameter, animationId);
		}

		private void PlayVisualFx(int taletId, IEnumerable<VFXLink> setups, ITransform container, bool asBuffs = false)
		{
			// vfx carries the most recently spawned root instance across iterations, so child
			// entries can attach parts of it.
			UnityGameObject vfx = null;
			// OrderBy is stable, and false sorts before true, so entries without a Child keep their
			// order and come first.
			var orderedSetups = setups.OrderBy(s => !string.IsNullOrEmpty(s.Child));
			foreach (var internalSetup in orderedSetups) {
				// An entry with id 0 is skipped.
				if (internalSetup.Id == 0)
				{
					continue;
				}
				var entity = _database.GetEntity<VisualFxEntity>(e => internalSetup.Id == e.Id);
				// An effect hidden from enemies is not shown when the dummy is not friendly.
				if (entity.HidenFromEnemies && !IsFriendly) {
					continue;
				}
				PlayVisualFx(internalSetup, entity.Prefab, container, ref vfx);
				if (entity.HidenFromEnemies) {
					continue;
				}
				if (asBuffs) {
					List<UnityGameObject> effects;
					if (!_activeBuffs.TryGetValue(taletId, out effects))
					{
						effects = new List<UnityGameObject>();
						_activeBuffs.Add(taletId, effects);
					}
					effects.Add(vfx);
				}
				else
				{
					// Non-buff effects are either destroyed after their duration or queued until
					// StopAbility.
					SetupAutoDelete(vfx, internalSetup.Duration);
				}
			}
		}

		/// <summary>
		/// Root entries replace vfx with a new instance. Child entries reuse the current vfx and
		/// create nothing, yet still need a non-null prefab to get past the check below.
		/// </summary>
		private void PlayVisualFx(VFXLink setup, GameObject prefab, ITransform container, ref UnityGameObject vfx)
		{
			if (prefab == null)
			{
				return;
			}
			// The named child inside the current root is moved under the anchor, so one prefab
			// instance can spread parts over several bones.
			if (!string.IsNullOrEmpty(setup.Child))
			{
				if (vfx != null)
				{
					AddVisualFxToSlot(vfx.transform, setup.Child, setup.AnchorName, container);
				}
				else
				{
					Debug.LogWarning("Parent for vfx child was not set yet!");
				}
				return;
			}
			vfx = new UnityGameObject(GameObject.Instantiate(prefab));
			AddVisualFxToSlot(vfx.transform, setup.AnchorName, container);
		}

		private void SetupAutoDelete(UnityGameObject vfx, float duration)
		{
			if (vfx == null)
			{
				return;
			}
			if (duration <= 0)
			{
				// A duration of zero or less keeps the effect alive until StopAbility.
				_effects.Enqueue(vfx);
			}
			else
			{
				// This timer is not added to _disposables, so Destroy does not cancel it.
				Observable.Timer(TimeSpan.FromSeconds(duration)).Subscribe(_ => vfx.Destroy());
			}
		}

		private void SwitchMaterial(string materialName)
		{
			// If Resources.Load finds no Material, it returns null and nothing changes.
			var mat = Resources.Load(materialName, typeof(Material)) as Material;
			if (mat == null)
			{
				return;
			}
			var rendereres = Renderers;
			foreach (var rendered in rendereres)
			{
				var id = rendered.GetInstanceID();
				// Only the first original is recorded, so a second swap cannot overwrite it.
				if (!_materials.ContainsKey(id))
				{
					_materials.Add(rendered.GetInstanceID(), rendered.material);
				}
				rendered.material = mat;
			}
		}

		private void RestoreMaterials()
		{
			var rendereres = Renderers;
			foreach (var rendered in rendereres)
			{
				Material originalMaterial;
				// Renderers that have no saved material are left unchanged.
				if (!_materials.TryGetValue(rendered.GetInstanceID(), out originalMaterial))
				{
					continue;
				}
				rendered.material = originalMaterial;
			}
			// Clearing lets the next swap record fresh originals.
			_materials.Clear();
		}

		private void AddVisualFxToSlot(ITransform vfx, string childName, string slotName, ITransform container)
		{
			// An empty slot name attaches to the container itself rather than to one of its
			// children.
			AddVisualFxToSlot(vfx.FindChild(childName), !string.IsNullOrEmpty(slotName) ? container.FindChild(slotName) : container);
		}

		private void AddVisualFxToSlot(ITransform vfx, string slotName, ITransform container)
		{
			AddVisualFxToSlot(vfx, !string.IsNullOrEmpty(slotName) ? container.FindChild(slotName) : container);
		}

		private void AddVisualFxToSlot(ITransform vfx, ITransform vfxParent)
		{
			// The local transform is reset so the effect sits exactly on the slot, unrotated and
			// at unit scale.
			vfx.Parent = vfxParent;
			vfx.LocalRotation = Quaternion.identity;
			vfx.LocalPosition = Vector3.zero;
			vfx.localScale = Vector3.one;
		}

		private void PlaySoundFx(int soundFxId, IAudioSource audioSource)
		{
			var settings = SettingsDataSerializer.Instance.SettingsData;
			// Nothing plays when sound is off in the settings or when there is no audio source.
			if (!settings.SoundOn || audioSource == null) {
				return;
			}
			var setup = _database.GetEntity<SoundFxEntity>(s => s.Id == soundFxId);
			if (setup.Clip == null) {
				return;
			}
			// A volume or pitch of zero or less falls back to 1, so a volume of 0 plays at full
			// volume.
			var volume = setup.Volume > 0 ? setup.Volume : 1;
			var pinch = setup.Pinch > 0 ? setup.Pinch : 1;
			audioSource.PlayFx(setup.Clip, setup.Delay, volume, pinch);
		}

		#endregion
	}
}
