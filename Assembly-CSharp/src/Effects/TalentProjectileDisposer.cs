/*
 * Handles the ExecuteDisposing message a projectile sends when it finishes: it stops the chosen
 * particle system with its children, hides the chosen part, then destroys the object after
 * destroyDelay seconds.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Effects{
    public class TalentProjectileDisposer : MonoBehaviour{
        public ParticleSystem stopOnCollision;
        public Transform disableOnCollision;
        public float destroyDelay = 1f;

        [UsedImplicitly]
        private void ExecuteDisposing(){
            if (stopOnCollision != null){
                stopOnCollision.Stop(true);
            }
            if (disableOnCollision != null){
                disableOnCollision.gameObject.SetActive(false);
            }
			
            // Invoke finds the method by name, so renaming DestroyLater silently stops the
            // destruction.
            Invoke("DestroyLater", destroyDelay);
        }

        private void DestroyLater()
        {
            Destroy(gameObject);
        }
    }
}
