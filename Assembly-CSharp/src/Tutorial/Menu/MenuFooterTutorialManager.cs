/*
 * Grays out a UI subtree. Awake finds the Grayscale shader and collects the child Images, minus
 * those under childsToIgonre. Toggle(true) swaps each collected Image to a grayscale material and
 * disables buttons; Toggle(false) clears the materials and re-enables the buttons. OnDestroy
 * restores the normal look.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial.Menu
{
    public class MenuFooterTutorialManager : MonoBehaviour
    {
        public Transform[] childsToIgonre;
        
        protected List<Image> sprites = new List<Image>();
        protected Shader _grayscaleShader;
        protected readonly List<Material> _materialPool = new List<Material>();

        public virtual void Awake()
        {
            _grayscaleShader = Shader.Find("Grayscale");
            sprites = GetComponentsInChildren<Image>().ToList();
            
            // With no ignored children the full list is kept; otherwise every Image under an
            // ignored child is removed from a copy.
            if(childsToIgonre.Length == 0) return;
            
            var newSprites = sprites.ToList();
            foreach (var childSprite in childsToIgonre)
            {
                foreach (var sprite in childSprite.GetComponentsInChildren<Image>())
                {
                    newSprites.RemoveAll(s => s == sprite);
                    
                }
                
            }
            sprites = newSprites;
        }

        public virtual void Toggle(bool state)
        {
            foreach (var sprite in sprites)
            {
                if (state)
                {
                    // Reuse is by name: Instantiate names the copy after the Image's material plus
                    // (Clone), so a pooled material matches only when that name contains
                    // grayscale_material.
                    var material = _materialPool.Find(m => m.name.Contains("grayscale_material"));
                    if (material == null)
                    {
                        material = Instantiate(sprite.material);
                        material.shader = _grayscaleShader;
                        _materialPool.Add(material);
                    }
                    
                    sprite.material = material;
                }
                else
                {
                    // A null material lets the Image fall back to its default material.
                    sprite.material = null;                    
                }
            }
            
			// Buttons are set to the inverse of state, and the ignore list is passed only when
			// graying.
			NguiUtils.SetUguiButtonsEnabledInChildren(transform, !state, !state ? null : childsToIgonre);
        }

        private void OnDestroy()
        {
            Toggle(false);
        }
    }
}
