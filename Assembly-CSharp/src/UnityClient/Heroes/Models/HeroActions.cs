/*
 * Gives a hero a set of action objects that callers fire with Do or Stop and that listeners
 * subscribe to through their events. The constructor creates every action once. UnsubscribeActions
 * clears listeners from Move, MoveLeft, MoveRight and Jump only. JumpAction counts presses to
 * allow a timed second jump.
 */
using System;
using QuaneRel.InGame;
using UnityEngine;

namespace UnityClient.Heroes.Models
{
	public class HeroActions
	{
		#region Public Properties

		public HeroActions()
		{
			// The setters are private, so without this call every action stays null and
			// UnsubscribeActions would throw.
			ConfigureActions();
		}

		public MoveAction Move { get; private set; }
		public Action MoveLeft { get; private set; }
		public Action MoveRight { get; private set; }
		public JumpAction Jump { get; private set; }

		public Action Attack { get; private set; }

		public Action Shoot { get; private set; }

		public Action ActivateAbility { get; private set; }

		public Action HandleDamageAction { get; private set; }

		public Action DieAction { get; private set; }

		#endregion

		/// <summary>
		/// Attack, Shoot, ActivateAbility, HandleDamageAction and DieAction keep their listeners.
		/// Jump keeps its OnDoubleJump listeners and its jump count.
		/// </summary>
		public void UnsubscribeActions()
		{
			Move.ResetAction();
			MoveLeft.ResetAction();
			MoveRight.ResetAction();
			Jump.ResetAction();
		}

		private void ConfigureActions()
		{
			Move = new MoveAction();
			MoveLeft = new Action();
			MoveRight = new Action();
			Jump = new JumpAction();
			Attack = new Action();
			Shoot = new Action();
			ActivateAbility = new Action();
			HandleDamageAction = new Action();
			DieAction = new Action();
		}

		/// <summary>
		/// A write-only setting that is passed straight to Jump.
		/// </summary>
		public bool CanDoubleJump { set { Jump.CanDoubleJump = value; } }

		#region Classes


		public class MoveAction
		{
			public event System.Action<TransformData, Vector3> OnAction;
			public void Do(TransformData data, Vector3 velocity)
			{
				if (OnAction != null)
				{
					OnAction.Invoke(data, velocity);
				}
			}

			public virtual void ResetAction()
			{
				OnAction = null;
			}
		}

		/// <summary>
		/// This class represents an action that a hero can do.
		/// </summary>
		public class Action
		{
			public event System.Action OnAction;

			public event System.Action OnStop;

			/// <summary>
			/// Do sets this to true and Stop sets it to false, even when there are no listeners.
			/// </summary>
			public bool Executed { get; protected set; }

			/// <summary>
			///     Invokes the hero action
			/// </summary>
			public virtual void Do()
			{
				if (OnAction != null)
				{
					OnAction.Invoke();
				}
				Executed = true;
			}

			/// <summary>
			///     Stops the hero action
			/// </summary>
			public virtual void Stop()
			{
				if (OnStop != null)
				{
					OnStop.Invoke();
				}
				Executed = false;
			}

			/// <summary>
			///     Configures the action to be executed to have a duration
			/// </summary>
			/// <param name="duration">Duration of the action in seconds</param>
			/// <returns>Itself</returns>
			public Action Configure(float duration)
			{
				Duration = duration;
				return this;
			}

			/// <summary>
			///     Duration of the action in seconds
			/// </summary>
			public float Duration { get; set; }

			public virtual void ResetAction()
			{
				// ResetAction clears both events, while ResetStopAction clears only OnStop.
				OnAction = null;
				ResetStopAction();
			}

			public void ResetStopAction()
			{
				OnStop = null;
			}
		}

		public class JumpAction : Action
		{
			public event System.Action OnDoubleJump;
			public bool CanDoubleJump { get; set; }
			int jumpNumber;
			float prevTime;
			public override void Do()
			{
				// For example, with deltaTime 0.016 and a first jump at 1.00, a press at 1.04
				// passes because 0.04 > 0.032. OnDoubleJump fires even if CanDoubleJump is false
				// and can repeat while the count stays 1. After a count of 2, Do does nothing
				// until Stop is called.
				if (!Executed)
				{
					base.Do();
					jumpNumber++;
					prevTime = UnityEngine.Time.time;
				}
				else if (jumpNumber == 1 && (UnityEngine.Time.time - prevTime) > UnityEngine.Time.deltaTime * 2)
				{
					if (OnDoubleJump != null)
					{
						OnDoubleJump.Invoke();
					}
					if (CanDoubleJump)
					{
						base.Do();
						jumpNumber++;
					}
				}
			}
			public override void Stop()
			{
				base.Stop();
				// Resetting the count lets the next Do act as a fresh first jump.
				jumpNumber = 0;
			}
		}

		public class ActivateAbilityAction : Action
		{

		}

		#endregion
	}
}
