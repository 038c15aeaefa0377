/*
 * Hides a game object's renderers in one of two ways. If Configure was given true, every child
 * renderer's material is swapped for a stealth material loaded from Resources; otherwise the
 * renderers are disabled. Activate and Deactivate do nothing unless the material loads and the
 * game object exists, and they do nothing when IsActive already holds the requested state. Child
 * renderers are gathered lazily and cached. The cache is rebuilt once any cached renderer is
 * destroyed. Original materials are kept by renderer instance ID, restored on deactivation and
 * then forgotten.
 */
using System.Collections.Generic;
using System.Linq;
using Logic.Heroes.Interfaces;
using UniRx;
using UnityEngine;

namespace Logic.Heroes.Controllers
{
    public class StealthModeController : IStealthMode
    {
        private const string STEALTH_MATERIAL_NAME = "Materials/Fx_Stealth";

        private readonly GameObject _gameObject;
        private readonly List<Renderer> _renderers;
        /// <summary>
        /// Original materials keyed by Renderer instance ID; ChangeMaterial fills it and
        /// RestoreMaterials empties it.
        /// </summary>
        private readonly Dictionary<int, Material> _materials;

        /// <summary>
        /// Loaded on first successful access of IsConfigured and reused after that.
        /// </summary>
        private Material _material;

        /// <summary>
        /// true selects the material swap and false, the default, selects toggling
        /// renderer.enabled; Activate and Deactivate read it on every call.
        /// </summary>
        private bool _isTotalyInvisible;

        public StealthModeController(GameObject gameObject)
        {
            _gameObject = gameObject;
            IsActive = new ReactiveProperty<bool>(false);
            _renderers = new List<Renderer>();
            _materials = new Dictionary<int, Material>();
        }

        public IReactiveProperty<bool> IsActive { get; private set; }

        public void Configure(bool totalyInvisible)
        {
            _isTotalyInvisible = totalyInvisible;
        }

        public void Activate()
        {
            if (!IsConfigured || IsActive.Value)
            {
                return;
            }

            if (_isTotalyInvisible)
            {
                ChangeMaterial();
            }
            else
            {
                ChangeVisibility(false);
            }

            IsActive.Value = true;
        }

        public void Deactivate()
        {
            if (!IsConfigured || !IsActive.Value)
            {
                return;
            }

            if (_isTotalyInvisible)
            {
                RestoreMaterials();
            }
            else
            {
                ChangeVisibility(true);
            }

            IsActive.Value = false;
        }

        private void ChangeMaterial()
        {
            var renderers = Renderers;

            foreach (var renderer in renderers)
            {
                var instanceId = renderer.GetInstanceID();
                // Keeps the first stored material, so a second swap never records the stealth
                // material as the original.
                if (!_materials.ContainsKey(instanceId))
                {
                    _materials.Add(renderer.GetInstanceID(), renderer.material);
                }

                renderer.material = _material;
            }
        }

        private void RestoreMaterials()
        {
            var renderers = Renderers;

            foreach (var renderer in renderers)
            {
                Material material;
                // Renderers with no stored material, such as ones cached after activation, keep
                // whatever material they have.
                if (!_materials.TryGetValue(renderer.GetInstanceID(), out material))
                {
                    continue;
                }

                renderer.material = material;
            }

            // Emptying the map lets the next activation capture the materials current at that
            // time.
            _materials.Clear();
        }

        private void ChangeVisibility(bool isVisible)
        {
            // Filters to renderers whose enabled state differs, so only those are written.
            var renderers = Renderers.Where(r => r.enabled != isVisible);
            foreach (var renderer in renderers)
            {
                renderer.enabled = isVisible;
            }
        }

        private IEnumerable<Renderer> Renderers
        {
            get
            {
                // Unity's == reports destroyed renderers as null; one destroyed renderer throws
                // away the whole cache so it is refetched below.
                if (_renderers.Any(r => r == null))
                {
                    _renderers.Clear();
                }

                if (_renderers.Count == 0 && IsConfigured)
                {
                    // GetComponentsInChildren also returns the object's own renderers and, by
                    // default, skips inactive children.
                    _renderers.AddRange(_gameObject.GetComponentsInChildren<Renderer>());
                }

                return _renderers;
            }
        }

        private bool IsConfigured
        {
            get
            {
                if (_material == null)
                {
                    // A failed load leaves _material null, so the load is tried again on the next
                    // access.
                    _material = (Material) Resources.Load(STEALTH_MATERIAL_NAME, typeof (Material));
                }

                // Unity's null check also treats a destroyed game object as missing.
                return _material != null && _gameObject != null;
            }
        }
    }
}
