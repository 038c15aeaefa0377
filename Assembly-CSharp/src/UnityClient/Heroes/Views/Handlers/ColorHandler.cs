/*
 * Recolors a hero, or swaps its body and elements materials for a preset loaded from Resources by
 * class name and id.
 */
using UnityEngine;
using Uniject.Impl;

namespace UnityClient.Heroes.Views.Handlers
{
    public class ColorHandler : IColorHandler, IColorable
    {
        private SkinnedMeshRenderer[] _renderers;
        private SkinnedMeshRenderer _body;
        private SkinnedMeshRenderer _elements;

        public void Configure(UnityGameObject unityObj)
        {
            _renderers = unityObj.obj.GetComponentsInChildren<SkinnedMeshRenderer>();
            // Treats the first two SkinnedMeshRenderers found under the object as body and
            // elements, so the object needs at least two.
            _body = _renderers[0];
            _elements = _renderers[1];
        }

        public void SetColor(Color color)
        {
            foreach (var rendererObj in _renderers)
            {
                // Unity's material property gives each renderer its own material instance, so only
                // this hero changes color.
                rendererObj.material.color = color;
            }
            SimpleLogger.Logger.Log("color = " + color);
        }

        public void SetPreset(int id, string className)
        {
            // Example: className Mage and id 2 load
            // GameEntities/presets_mat/Mage/Mage_preset_2_body and the matching _elements
            // material. A material that fails to load leaves that renderer's current one in place.
            var bodyMaterial = (Material)Resources.Load("GameEntities/presets_mat/" + className + "/" + className + "_preset_" + id + "_body");
            var elementsMaterial = (Material)Resources.Load("GameEntities/presets_mat/" + className + "/" + className + "_preset_" + id + "_elements");

            if (bodyMaterial != null)
            {
                _body.sharedMaterial = bodyMaterial;
            }
            if (elementsMaterial != null)
            {
                _elements.sharedMaterial = elementsMaterial;
            }
            SimpleLogger.Logger.Log("preset = " + id);
        }
    }
}
