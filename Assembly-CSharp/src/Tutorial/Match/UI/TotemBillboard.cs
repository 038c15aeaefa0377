/*
 * Screen-space health billboard for the totem. The constructor finds the name text, both sliders,
 * both sight images and the floating-text component under the first child, reparents the billboard
 * under BillboardAnchorsRoot and makes both sights transparent. Update projects the anchor to
 * screen space each frame and drains the delayed health bar toward current health.
 * gates_OnHPChanged sets the health bar, hides everything at zero, spawns a floating signed number
 * and starts the delayed bar. ActivateMeleeSightForTip and DeactivateMeleeSightForTip move it
 * under the tutorial tip and back.
 */
using System;
using Ninject;
using UI.Match.Hud;
using UnityClient;
using UnityEngine;
using UnityEngine.UI;
using Uniject;

namespace Tutorial.Match.UI
{
    [Obsolete("Not used")]
    public class TotemBillboard : TestableComponent
    {
        private const int DISTANCE_TO_SHOW = 20;

        /// <summary>
        /// Used as alpha values, so the sights are either fully transparent or fully opaque.
        /// </summary>
        private const byte HIDE = 0;
        private const byte VISIBLE = 1;

        private readonly Text _nickName;
        private readonly Slider _hp;
        private readonly Slider _hpDec;
        private readonly Image _sight;
        private readonly Transform _sightTrans;
        private readonly RawImage _meleeSight;
        private HUDTextUGUI _ht;
        private Camera m_Camera;
        private float _prevHP;
        private float _prevHPDec;
        private readonly Transform _transform;
        private readonly GameObject _main;
        private Transform _target;
        private Transform _cameraCashedTransform;

        private bool AnchorsSetted = false;

        private readonly INetworkManager _networkManager;
        /// <summary>
        /// Fixed divisor for both sliders: 500 health gives a bar value of 0.5.
        /// </summary>
        private float _maxHp = 1000f;

        public TotemBillboard(
            [Resource("TotemBillboard")] TestableGameObject obj,
            INetworkManager networkManager) : base(obj)
        {
            // Cast to the Unity-backed object to reach its underlying transform directly.
            var go = (Uniject.Impl.UnityGameObject) obj;

            _transform = go.obj.transform;

            var main = _transform.GetChild(0);
            _main = main.gameObject;
            _transform.parent = GameObject.Find("BillboardAnchorsRoot").transform;

            _transform.localScale = Vector3.one;

            _networkManager = networkManager;

            _nickName = (main.FindChild("NickName")).GetComponent<Text>();
            _hp = (main.FindChild("HP")).GetComponent<Slider>();
            _hpDec = (main.FindChild("HPDec")).GetComponent<Slider>();
            _sight = (main.FindChild("Sight")).GetComponent<Image>();
            _sightTrans = _sight.transform;
            _meleeSight = (main.FindChild("MeleeSight")).GetComponent<RawImage>();

            _sight.color = SetAlpha(_sight.color, 0);
            _meleeSight.color = SetAlpha(_meleeSight.color, 0);
            _hpDec.value = 0;

            _ht = main.FindChild("HUD Text").GetComponent<HUDTextUGUI>();

            _cameraCashedTransform = Camera.main.transform;
        }

        private bool _visible = true;

        public TipInteractableElement InteractableMeleeSight
        {
            get
            {
                // A new element is built on every read, each wrapping the melee sight's rect
                // transform.
                var e = new TipInteractableElement();
                e.SetRectTransform(_meleeSight.rectTransform);
                return e;
            }
        }

        public void SetAnchors(Transform target)
        {
            // A null target is ignored, so AnchorsSetted only becomes true with a real transform.
            if (target != null)
            {
                _target = target;
                AnchorsSetted = true;
            }
        }

        public void SetTotem(Totem totem)
        {
        }

        public void SetParent(ITransform parent)
        {
        }

        private Transform _point;
        private Totem _totem;

        public void SetAnchorPoint(ITransform point)
        {
            _point = point.ToUnityTransform();
        }

        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _main.SetActive(value);
                _visible = value;
            }
        }

        private Camera mainCamera;

        public override void Update()
        {
            // Camera.main is retried every frame until one exists; nothing is projected before
            // that.
            if (mainCamera == null)
            {
                mainCamera = Camera.main;

                if (mainCamera == null)
                    return;
            }

            // _target takes priority over _point; with neither set the billboard keeps its last
            // position.
            if (_target != null)
                _transform.position = mainCamera.WorldToScreenPoint(_target.position);
            else if (_point != null)
                _transform.position = mainCamera.WorldToScreenPoint(_point.position);

            // The delayed bar moves only while it shows something and still sits above current
            // health. Example with max 1000: after a drop from 800 to 600, _prevHPDec starts at
            // 800 and falls by 400 per second, passing 600 after about half a second, when the bar
            // is cleared.
            if (_hpDec.value > 0 && _prevHP < _prevHPDec)
            {
                _prevHPDec -= Time.deltaTime * 400f;
                _hpDec.value = _prevHPDec / _maxHp;

                if (_prevHP > _prevHPDec)
                    _hpDec.value = 0;
            }

        }

        [Inject]
        public HudContext Hud { get; set; }

        private void gates_OnUnderSight(bool underSight)
        {

        }

        public bool MeleeSightVisible
        {
            set
            {
                _meleeSight.color = SetAlpha(_meleeSight.color, !value ? HIDE : VISIBLE);
            }
        }

        private void localHero_OnRespawned()
        {
            SimpleLogger.Logger.Log("local hero respawned");
            Visible = true;
        }

        private Color SetAlpha(Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        private void gates_OnHPChanged(int newHP)
        {
            // The first health change falls back to the anchor point as target if no target was
            // set.
            if (!AnchorsSetted)
                SetAnchors(_point);

            _hp.value = newHP / _maxHp;

            if (newHP <= 0)
            {
                Visible = false;
                _meleeSight.color = SetAlpha(_meleeSight.color, HIDE);
                _sight.color = SetAlpha(_sight.color, HIDE);
            }

            // No floating text at full health, for an unchanged value, for the first change
            // (_prevHP starts at 0) or while hidden, so a fatal hit shows no number because
            // Visible was just cleared.
            if (newHP != _maxHp && newHP != _prevHP && _prevHP != 0 && Visible)
            {

                float newV = newHP - _prevHP;

                Color c;
                string s;

                if (newV >= 0)
                {
                    c = Color.green;
                    s = "+ " + newV;
                }
                else
                {
                    c = Color.red;
                    s = "" + newV;
                    // Only damage starts the delayed bar, beginning at the previous health
                    // fraction.
                    _hpDec.value = _prevHP / _maxHp;
                }

                _ht.Add(s, c, 0);
            }

            // The old health becomes the delayed bar's starting point for Update.
            _prevHPDec = _prevHP;
            _prevHP = newHP;
        }

        private Transform _initialParent;

        public void ActivateMeleeSightForTip()
        {
            // DeactivateMeleeSightForTip restores this saved parent, so this call has to come
            // first.
            _initialParent = _transform.parent;
            _transform.parent = TutorialTip.Instance.RectTransform;
        }

        public void DeactivateMeleeSightForTip()
        {
            _transform.parent = _initialParent;
        }

        public void Destroy()
        {
            _totem.OnHPChanged -= gates_OnHPChanged;

            if (Obj != null)
                Obj.Destroy();
        }
    }
}
