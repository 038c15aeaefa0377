/*
 * Runs a world-space NGUI billboard for a remote hero: nickname label, HP slider, a trailing
 * "HPDec" slider, a sight sprite and floating HUD text. All of these are found by name under the
 * first child of the injected object. SetHero subscribes ChangeHp to the hero's Hp stream and adds
 * the subscription to a CompositeDisposable that Destroy clears. Repeate must be called each frame
 * from outside. It turns the billboard to match the main camera's facing and drains the trailing
 * slider toward the current HP.
 */
using UnityClient.Heroes;
using UnityClient.Heroes.Models;
using System;
using UniRx;
using UnityEngine;
using Uniject;
using Uniject.Impl;

public class RemoteHeroInfoBillboard : TestableComponent, IRemoteHeroInfoBillboard {
    /// <summary>
    /// HP is shown as hp/1000, so 250 gives a slider value of 0.25.
    /// </summary>
    const int HP_MAX_VAL = 1000;

    const byte HIDE = 0;
    const byte VISIBLE = 1;

    readonly UILabel _nickName;
    readonly UISlider _hp;
    readonly UISlider _hpDec;
    readonly UISprite _buff;
    readonly UISprite _sight;

    HUDText ht;

    private Camera m_Camera;

    readonly CompositeDisposable _disposables = new CompositeDisposable();
    private float _prevHP;
    private float _prevHPDec;
    readonly Transform _transform;
    private Hero _hero;

	/// <summary>
	/// Assumes child 0 of the prefab named by the Resource attribute contains every named child
	/// below. The sight and the trailing bar start hidden.
	/// </summary>
	public RemoteHeroInfoBillboard([Resource("RemotePlayerInfoBillboard")] TestableGameObject obj) : base(obj) {
	    var unityObj = ((UnityGameObject)obj).obj;
        _transform = unityObj.transform;
        _nickName = _transform.GetChild(0).FindChild("NickName").GetComponent<UILabel>();
        _hp = _transform.GetChild(0).FindChild("HP").GetComponent<UISlider>();
        _hpDec = _transform.GetChild(0).FindChild("HPDec").GetComponent<UISlider>();
        _buff = _transform.GetChild(0).FindChild("BufIcon").GetComponent<UISprite>();
        _sight = _transform.GetChild(0).FindChild("Sight").GetComponent<UISprite>();
        _sight.alpha = 0;
        _hpDec.alpha = 0;
        ht = _transform.GetChild(0).FindChild("HUD Text").GetComponent<HUDText>();
	}

	public void SetHero(Hero hero) {
	    _hero = hero;
        _hero.Hp.Subscribe(ChangeHp).AddTo(_disposables);
	}

    public void SetParent(ITransform parent)
	{
	    Obj.transform.Parent = parent;
	}

	public void SetAnchorPoint(ITransform point)
	{
	}

	public void Repeate() {
        if (m_Camera == null)
        {
            m_Camera = Camera.main;
        }

        if (m_Camera != null)
        {
            // Copies the camera's forward direction instead of pointing at the camera, so every
            // billboard stays parallel to the screen.
            _transform.LookAt(_transform.position + m_Camera.transform.rotation * Vector3.forward, Vector3.up);
        }

        // The trailing bar falls at 400 HP per second. After a hit from 800 to 500 it starts at
        // 800, reaches 500 after 0.75 s and is hidden once it passes below the current HP.
        if (_hpDec.alpha > 0 && _prevHP < _prevHPDec)
	    {
	        _prevHPDec -= Time.deltaTime * 400;
            _hpDec.value = _prevHPDec / HP_MAX_VAL;

            if (_prevHP > _prevHPDec)
	        {
	            _hpDec.alpha = 0;
	        }
	    }
	}

	private void ChangeHp(int newHP) {
        _hp.value = (float)newHP / HP_MAX_VAL;

        // At zero or below, the HP bar and sight are hidden.
        if (newHP <= 0) {
            _hp.alpha = 0;
            _sight.alpha = 0;
        } else {
            _hp.alpha = 1;
            _sight.alpha = 1;            
        }

        // _prevHP starts at 0, so the first value pops up as a gain of the full HP, for example "+
        // 1000".
        var delta = newHP - _prevHP;
        Color c;
        string str;
	    if (delta >= 0) {
            c = Color.green;
            str = "+ " + delta;
	    }
	    else {
            // Losses show in red with the minus sign from ToString and reveal the trailing bar.
            c = Color.red;
            str = delta.ToString();
            _hpDec.alpha = 1;
	    }
	    ht.Add(str, c, 0);

        // The trailing bar starts draining from the previous HP.
        _prevHPDec = _prevHP;
        _prevHP = newHP;
	}

    public string Name { get { return _nickName.text; } set { _nickName.text = value; } }
    public bool Visible { get; set; }
    public bool CalcVisibility { get; set; }

    public bool Crown { set { } }

    public Transform CrosshairSight { get { return null; } }

    public bool UpdateEnabled { get; set; }

    public void Destroy() {
	    // Only the subscriptions are disposed here, which stops further ChangeHp calls.
	    _disposables.Clear();
	}

    public void SetLocalHero(Hero hero) {}
}
