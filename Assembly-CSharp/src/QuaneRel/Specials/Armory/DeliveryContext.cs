/*
 * Holds the bindable state of a delivery panel for the UI: visibility, price, remaining-time text,
 * slider value and an animator. Setting Visible stores the flag and, once an animator is present,
 * sets its "execute" bool to the same value. The animator should therefore be supplied through
 * SetAnimator before visibility changes are expected to animate.
 */
using EZData;
using QuaneRel.Shared;
using Ninject;
using ProtoBuf;
using UnityClient.Common;
using UnityClient.Flush;
using UnityClient.Store;
using UnityEngine;

namespace QuaneRel.Specials.Armory
{
    public class DeliveryContext : EZData.Context
    {
        private Animator _animator;

		public DeliveryContext() {}

		[Inject]
		public ArmorStore ArmorStore { private get; set; }

		/// <summary>
		/// Stores the animator in the private field and the Animator property, which the Visible
		/// setter reads to start the animation.
		/// </summary>
		public void SetAnimator(Animator animator)            
		{
			_animator = animator;
			Animator = animator;
		}

		private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
		public Property<bool> VisibleProperty
		{
			get { return _privateVisibleProperty; }
		}


        [Inject]
        public ExecutionFiber Fiber { get; set; }

		public bool Visible
		{
			get { return VisibleProperty.GetValue(); }
            // Setting Visible before any animator is supplied only updates the property; no
            // animator state is touched.
            set
            { 
                VisibleProperty.SetValue(value);
                /// Animation calling
                if (Animator != null) 
                {
                    Animator.SetBool("execute", value);
                }
            }
		}

		private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
		public Property<Animator> AnimatorProperty
		{
			get { return _privateAnimatorProperty; }
		}
		
		/// <summary>
		/// Also set by SetAnimator. The Visible setter reads it through this property, so any value
		/// assigned here directly drives the animation as well.
		/// </summary>
		public Animator Animator
		{
			get { return AnimatorProperty.GetValue(); }
			set { AnimatorProperty.SetValue(value); }
		}

		private readonly Property<int> _privatePriceProperty = new Property<int>();
		public Property<int> PriceProperty
		{
			get { return _privatePriceProperty; }
		}
		
		public int Price
		{
			get { return PriceProperty.GetValue(); }
			set { PriceProperty.SetValue(value); }
		}

		private readonly Property<string> _privateRemainTimeProperty = new Property<string>();
		public Property<string> RemainTimeProperty
		{
			get { return _privateRemainTimeProperty; }
		}
		
		public string RemainTime
		{
			get { return RemainTimeProperty.GetValue(); }
			set { RemainTimeProperty.SetValue(value); }
		}

		private readonly Property<float> _privateSliderValueProperty = new Property<float>();
		public Property<float> SliderValueProperty
		{
			get { return _privateSliderValueProperty; }
		}
		
		public float SliderValue
		{
			get { return SliderValueProperty.GetValue(); }
			set { SliderValueProperty.SetValue(value); }
		}
	}

}
