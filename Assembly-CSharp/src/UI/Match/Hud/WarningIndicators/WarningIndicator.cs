/*
 * One HUD arrow that points toward an enemy outside the local hero's forward view. Activate sets
 * the enemy and class icon and starts a per-frame Update through UniRx. Update recomputes
 * visibility, arrow rotation, a spinning icon angle and the enemy's charge, and toggles a blink
 * animation when the charge is high. Release stops the updates and resets the state so the owning
 * handler can reuse the indicator. LocalHero must be set before Activate.
 */
using System;
using EZData;
using UniRx;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace UI.Match.Hud.WarningIndicators
{
	public class WarningIndicator : Context
	{
		private Hero _enemy;
		private float _rotationOffset;

		/// <summary>
		/// Frames since Activate, used as the icon's spin angle in degrees and reset by Release.
		/// </summary>
		private int count = 0;

		private readonly Property<string> _privateClassIconProperty = new Property<string>();
		public Property<string> ClassIconProperty { get { return _privateClassIconProperty; } }
		public string ClassIcon
		{
			get { return ClassIconProperty.GetValue(); }
			set { ClassIconProperty.SetValue(value); }
		}
	    
		private readonly Property<float> _privateChargeProperty = new Property<float>();
		public Property<float> ChargeProperty { get { return _privateChargeProperty; } }
		public float Charge
		{
			get { return ChargeProperty.GetValue(); }
			set { ChargeProperty.SetValue(value); }
		}

		private readonly Property<Quaternion> _privateRotationProperty = new Property<Quaternion>();
		public Property<Quaternion> RotationProperty { get { return _privateRotationProperty; } }
		public Quaternion Rotation
		{
			get { return RotationProperty.GetValue(); }
			set { RotationProperty.SetValue(value); }
		}
	    
		private readonly Property<Vector3> _privateIconEulerAnglesProperty = new Property<Vector3>();
		public Property<Vector3> IconEulerAnglesProperty { get { return _privateIconEulerAnglesProperty; } }
		public Vector3 IconEulerAngles
		{
			get { return IconEulerAnglesProperty.GetValue(); }
			set { IconEulerAnglesProperty.SetValue(value); }
		}
	    
		private readonly Property<Quaternion> _privateIconRotationProperty = new Property<Quaternion>();
		public Property<Quaternion> IconRotationProperty { get { return _privateIconRotationProperty; } }
		public Quaternion IconRotation
		{
			get { return IconRotationProperty.GetValue(); }
			set { IconRotationProperty.SetValue(value); }
		}
	    
		private readonly Property<bool> _privateBlinkingProperty = new Property<bool>();
		public Property<bool> BlinkingProperty { get { return _privateBlinkingProperty; } }
		public bool Blinking
		{
			get { return BlinkingProperty.GetValue(); }
			set { BlinkingProperty.SetValue(value); }
		}
	    
		private readonly Property<bool> _privateActivatedProperty = new Property<bool>();
		public Property<bool> ActivatedProperty { get { return _privateActivatedProperty; } }
		public bool Activated
		{
			get { return ActivatedProperty.GetValue(); }
			set { ActivatedProperty.SetValue(value); }
		}

		private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
		public Property<Animator> AnimatorProperty { get { return _privateAnimatorProperty; } }
		public Animator Animator
		{
			get { return AnimatorProperty.GetValue(); }
			set { AnimatorProperty.SetValue(value); }
		}

		public Hero LocalHero { private get; set; }
		public Hero Enemy { get { return _enemy; } }

		private IDisposable _updateDisposable = Disposable.Empty;
		
		public void Activate(Hero enemy)
		{
			_enemy = enemy;

			// Any class name containing "Mage" uses the "mage" icon; other names are just
			// lowercased.
			var clazz = _enemy.Info.Character.Class.Name;
            
			if (clazz.Contains("Mage"))
			{
				clazz = "mage";
			}
            
			ClassIcon = clazz.ToLower();

			Activated = true;

			// The filter checks the captured enemy argument rather than _enemy; Release ends the
			// subscription.
			_updateDisposable = Observable.EveryUpdate()
				.Where(v => enemy != null)
				.Subscribe(_ => Update());
		}
		
		void Update()
		{
			var distance = LocalHero.Position - _enemy.Position;
        
			var sqrMagnitude = distance.sqrMagnitude;
        
			// This is the squared distance, so 2 means about 1.41 units; closer enemies hide the
			// arrow.
			if (sqrMagnitude <= 2f)
			{
				Activated = false;
                
				return;
			}

			if (sqrMagnitude > 2f)
			{
				Activated = true;
			}
        
			var direction = (_enemy.Position - LocalHero.Position); // direction to enemy
			// Flattened to the horizontal plane before normalizing, so a height difference does
			// not change the angle.
			direction.y = 0;
        
			direction.Normalize();
        
			var dot = Vector3.Dot(LocalHero.ForwardDirection, direction);
        
			// A dot above 0.2 puts the enemy within about 78 degrees (acos 0.2) of forward, so the
			// arrow is hidden.
			if (dot > 0.2f)
			{
				if (Activated)
				{
					Activated = false;
				}
			}
			else
			{// enemy is not in front of our hero
				if (!Activated)
				{
					Activated = true;
				}
        
				// A positive cross y means the enemy is to the hero's right in Unity's axes, which
				// gives a negative offset. Example: an enemy directly right has dot 0 and offset
				// -90; directly behind has dot -1 and offset ±180; at dot 0.2 the offset is ±72.
				if (Vector3.Cross(LocalHero.ForwardDirection, direction).y > 0)
				{
					_rotationOffset = (1 - dot) * -90;
				}
				else
				{
					_rotationOffset = (1 - dot) * 90;
				}
        
				Rotation = Quaternion.Euler(0, 0, _rotationOffset);
        
				count++;
        
				// Turns the icon one degree per frame.
				IconRotation = Quaternion.Euler(0f, 0f, count);

				Charge = _enemy.ChargeK;
				
				// The Blinking flag guards both calls, so the animator bools change only when the
				// charge crosses 0.7, not every frame.
				if (Charge >= 0.7)
				{
					TryStartBlink();
				}
				else
				{
					TryStopBlink();
				}
			}
		}

		void TryStartBlink()
		{
			if (Blinking)
			{
				return;
			}
			
			Blinking = true;
			
			Animator.SetBool("out", false);
			Animator.SetBool("in", true);
		}
		
		void TryStopBlink()
		{
			if (!Blinking)
			{
				return;
			}
			
			Animator.SetBool("in", false);
			Animator.SetBool("out", true);
			
			Blinking = false;
		}
		
		public void Release()
		{
			_updateDisposable.Dispose();
			
			Charge = 0f;
			
			_enemy = null;

			count = 0;
			
			TryStopBlink();
        
			Activated = false;
		}
	}
}
