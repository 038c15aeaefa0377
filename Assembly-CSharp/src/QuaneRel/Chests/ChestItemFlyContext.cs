/*
 * Drives one reward item that pops out of a chest and flies to a target. The caller sets the
 * target with SetTarget, then calls Play with the chest's anchor position. Play pins the item's
 * canvas there, shows it and starts a jump animation chosen by screen aspect. Fourteen frames
 * later FlyToTarget turns the animator off and moves the first child every frame along a curve,
 * shrinking it, until it is close enough to hide and raise OnPlayed.
 */
using System;
using EZData;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;

namespace QuaneRel.Chests
{
    public class ChestItemFlyContext: EZData.Context
    {
        #region Binded properties
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
      	private readonly Property<Sprite> _privateIconProperty = new Property<Sprite>();
      	private readonly Property<bool> _privateThreeCardsProperty = new Property<bool>();
      	private readonly Property<bool> _privateFiveCardsProperty = new Property<bool>();
      	private readonly Property<bool> _privateTalentProperty = new Property<bool>();
      	private readonly Property<bool> _privateCurrencyProperty = new Property<bool>();
      	private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
      	public bool Visible { get { return VisibleProperty.GetValue(); } set { VisibleProperty.SetValue(value, false);} }
      	public Property<Sprite> IconProperty { get { return _privateIconProperty; } }
      	public Sprite Icon { get { return IconProperty.GetValue(); } set { IconProperty.SetValue(value, false);} }
      	public Property<bool> ThreeCardsProperty { get { return _privateThreeCardsProperty; } }
      	public bool ThreeCards { get { return ThreeCardsProperty.GetValue(); } set { ThreeCardsProperty.SetValue(value, false);} }
      	public Property<bool> FiveCardsProperty { get { return _privateFiveCardsProperty; } }
      	public bool FiveCards { get { return FiveCardsProperty.GetValue(); } set { FiveCardsProperty.SetValue(value, false);} }
      	public Property<bool> TalentProperty { get { return _privateTalentProperty; } }
      	public bool Talent { get { return TalentProperty.GetValue(); } set { TalentProperty.SetValue(value, false);} }
      	public Property<bool> CurrencyProperty { get { return _privateCurrencyProperty; } }
      	public bool Currency { get { return CurrencyProperty.GetValue(); } set { CurrencyProperty.SetValue(value, false);} }
      	public Property<Animator> AnimatorProperty { get { return _privateAnimatorProperty; } }
      	public Animator Animator { get { return AnimatorProperty.GetValue(); } set { AnimatorProperty.SetValue(value, false);} }
      	#endregion
      	 
	    public Action OnPlayed;

	    Transform _body;
	    float _ySpeed;
	    /// <summary>
	    /// Curve parameters captured when the flight starts: sx and sy are the start position, and
	    /// coef is the factor in x = sx + coef * (y - sy)^2.
	    /// </summary>
	    float coef, sx, sy;
	    float _xTotal;
	    float _stopDist;
	    Vector3 _target;

        public ChestItemFlyContext()
		{
		}

		public void Play(Vector2 chestPosition)
		{
		    var canvasRT = BindedGameObject.GetComponent<RectTransform>();
            // Setting both anchors to the same point and zeroing the offset pins the item on the
            // chest; chestPosition is a 0..1 fraction of the screen.
            canvasRT.anchorMax = canvasRT.anchorMin = chestPosition;
            canvasRT.anchoredPosition = Vector2.zero;
            
			Visible = true;
			
			var screenRatio = (float)Screen.width / Screen.height;
			// Below 1.5 width/height the iPad jump is used, e.g. 4:3 = 1.33; 16:9 = 1.78 picks the
			// iPhone one.
			if (screenRatio < 1.5f)
                Animator.SetTrigger("jumpup-ipad");
			else
                Animator.SetTrigger("jumpup-iphone");

            // Fourteen Update frames give the jump animation time before code takes over the
            // motion; the subscription ends with the bound GameObject.
            Observable.TimerFrame(14, FrameCountType.Update)
                .Subscribe(_ =>
                {
                    FlyToTarget();    
                }).AddTo(BindedGameObject);
		}

		void FlyToTarget()
		{
		    _body = BindedGameObject.transform.GetChild(0);

		    // Turned off so the animator stops writing the transform that the loop below moves.
		    Animator.enabled = false;

            sx = _body.position.x;
		    sy = _body.position.y;
            // coef makes the parabola pass through the target: start (0,0) and target (10,5) give
            // 10/5/5 = 0.4, and at y = 5 x is 0.4*25 = 10. With no vertical distance coef is 0 and
            // x falls back to a lerp.
            coef = (_target.y - sy) == 0 ? 0 : (_target.x - sx) / (_target.y - sy) / (_target.y - sy);
            _ySpeed = 0;

            // Dividing the squared distance by 400 ends the flight within a twentieth of the
            // starting distance, e.g. 200 units away stops at 10.
            _stopDist = Vector3.SqrMagnitude(_body.position - _target) / 400;
            _xTotal = _body.position.x - _target.x;
		    
		    IDisposable flight = null;
		    flight = Observable.EveryUpdate()
		        .Subscribe(_ =>
		        {
                    // SmoothDamp eases y toward the target over about 0.2 s, carrying its velocity
                    // in _ySpeed between frames; it was reset to 0 above.
                    var smoothY = Mathf.SmoothDamp(_body.position.y, _target.y, ref this._ySpeed, 0.2f);
                    var smoothX = coef == 0
                        ? Mathf.Lerp(_body.position.x, _target.x, 3 * Time.deltaTime)
                        : sx + coef * (smoothY - sy) * (smoothY - sy);
                    _body.position = new Vector3(smoothX, smoothY, _body.position.z);
                    // Scale goes from 1 at the start x to 0.45 at the target x, linear in the
                    // remaining share of horizontal distance.
                    _body.localScale = Vector3.one * (0.45f + 0.55f*(Mathf.Abs((_body.position.x - _target.x) / _xTotal)));

                    // The per-frame subscription is disposed on arrival, so OnPlayed fires
                    // once.
                    if (Vector3.SqrMagnitude(_body.position - _target) < _stopDist)
                    {
                        if (flight != null) flight.Dispose();
                        Visible = false;
                        if (OnPlayed != null) OnPlayed();
                    }
		        }).AddTo(BindedGameObject);
		}


        public void SetTarget(Vector3 target)
        {
            _target = target;
        }
        
        
    }
}
