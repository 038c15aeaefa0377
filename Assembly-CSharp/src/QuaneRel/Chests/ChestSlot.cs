/*
 * One chest position in the scene, loaded from the ChestSlot prefab and placed at the given local
 * position and Euler rotation. It holds at most one Chest and optionally a free billboard. A
 * particle effect plays while the slot is empty and stops when a chest is set.
 */
using UnityEngine;
using Uniject;
using UniRx;
using QuaneRel.Chests.Slots;

namespace QuaneRel.Chests
{
	public class ChestSlot : TestableComponent
	{
		public ChestType ChestType;
        private bool _isEmpty;
        private ParticleSystem _chestEmptyVFX;

		public ChestSlot([Resource("GameEntities/Chests/ChestSlot")] TestableGameObject obj,
						 Vector3 position, Vector3 rotation,
					     ChestType chestType) : base(obj)
		{
            Obj.transform.LocalPosition = position;
            Obj.transform.LocalRotation = Quaternion.Euler(rotation);

            ChestType = chestType;
            // The prefab needs a child named ChestEmptyVFX with a ParticleSystem.
            _chestEmptyVFX = Obj.transform.FindChild("ChestEmptyVFX").ToUnityTransform().GetComponent<ParticleSystem>();
            SetVFXState(IsEmpty);
        }

        public bool IsEmpty
        {
            get { return Chest == null; }
        }

        public Chest Chest { get; private set; }

        public ChestBillboard FreeBillboard { get; private set; }

        public void SetChest(Chest chest)
		{
			Chest = chest;

			// The chest takes the slot's local position and rotation, and setting a chest destroys
			// any free billboard.
			Chest.SetPosition(Obj.transform.LocalPosition, Obj.transform.LocalRotation);

            SetVFXState(IsEmpty);
			RemoveFreeBillboard();
		}

        public void SetFreeBillboard(ChestBillboard billboard, float horizontalShift = 0f)
        {
            FreeBillboard = billboard;
            // Positive shifts move toward -x: 0.1 from x 0.5 gives 0.4.
            FreeBillboard.SetPosition(Obj.transform.LocalPosition + horizontalShift * Vector3.left);
        }

		private void SetVFXState(bool enable)
		{
            if (enable)
                _chestEmptyVFX.Play();
            else
            {
                _chestEmptyVFX.Stop();
                // Clear removes particles still alive, so the effect vanishes at once.
                _chestEmptyVFX.Clear();
            }
		}

        public void RemoveChest()
        {
            // Only the reference is dropped; the chest object is not destroyed.
            Chest = null;

            SetVFXState(IsEmpty);
        }

        public void RemoveFreeBillboard()
        {
            if (FreeBillboard != null && FreeBillboard.Obj != null)
                FreeBillboard.Obj.Destroy();

            FreeBillboard = null;
        }

		public void Destroy()
		{
			if (Chest != null)
				Chest.Destroy();

			if (FreeBillboard != null && FreeBillboard.Obj != null)
				FreeBillboard.Obj.Destroy();

			Obj.Destroy();
		}
	}
}
