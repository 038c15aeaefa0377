/*
 * Declares one HeroDummy subclass per hero type. Each subclass receives its model, and every
 * subclass receives the shared AnchorBillboardPoint resource, through Resource-attributed
 * constructor parameters. Warrior, Monk, Paladin and Rogue add nothing to the base and leave
 * ShootPoint null. Archer, Hunter and Priest take an extra shoot-point object, parent it to the
 * hero root and expose it as ShootPoint. Mage does the same with a ball shoot point, but attaches
 * it to a named staff bone with a small offset. Only the asset paths in the Resource attributes
 * differ between the otherwise identical constructors.
 */
using Uniject;

namespace QuaneRel.Heroes.Dummies
{
    public class WarriorDummy : HeroDummy
    {
        public WarriorDummy([Resource("GameEntities/Heroes/Knight_matchNew")] TestableGameObject obj, [Resource("AnchorBillboardPoint")] TestableGameObject anchorBillboardPoint, float throwDelayInSec)
            : base(obj, anchorBillboardPoint, throwDelayInSec)
        {
        }
    }

    public class ArcherDummy : HeroDummy
    {
        public ArcherDummy([Resource("GameEntities/Heroes/Archer_matchNew")] TestableGameObject obj,
            [Resource("AnchorBillboardPoint")] TestableGameObject anchorBillboardPoint,
            [Resource("GameEntities/ThrowableObjects/ArrowShootPoint")] TestableGameObject arrowShootPoint,
            float throwDelayInSec)
            : base(obj, anchorBillboardPoint, throwDelayInSec)
        {
            // Parenting to the hero root makes the arrow shoot point follow the hero as it moves
            // and turns.
            arrowShootPoint.transform.Parent = Obj.transform;
            ShootPoint = arrowShootPoint.transform;
        }
    }

    public class HunterDummy : HeroDummy
    {
        public HunterDummy(
            [Resource("GameEntities/Heroes/Hunter_matchNew")] TestableGameObject obj,
            [Resource("AnchorBillboardPoint")] TestableGameObject anchorBillboardPoint,
            [Resource("GameEntities/ThrowableObjects/ArrowShootPoint")] TestableGameObject arrowShootPoint,
            float throwDelayInSec)
            : base(obj, anchorBillboardPoint, throwDelayInSec)
        {
            arrowShootPoint.transform.Parent = Obj.transform;
            ShootPoint = arrowShootPoint.transform;
        }
    }

    public class MageDummy : HeroDummy
    {
        public MageDummy(
            [Resource("GameEntities/Heroes/Mage_matchNew")] TestableGameObject obj,
            [Resource("AnchorBillboardPoint")] TestableGameObject anchorBillboardPoint,
            [Resource("GameEntities/ThrowableObjects/BallShootPoint")] TestableGameObject ballShootPoint,
            float throwDelayInSec)
            : base(obj, anchorBillboardPoint, throwDelayInSec)
        {
            // The shoot point follows the staff bone rather than the root, so it moves with the
            // staff as the model animates.
            var mageStaffBone = Obj.transform.FindChild("mage:staff_bone");
            ballShootPoint.transform.Parent = mageStaffBone;
            // Set after parenting, so the offset is in the bone's local space: Vector3.up*0.3f
            // gives (0, 0.3, 0) from the bone.
            ballShootPoint.transform.LocalPosition = UnityEngine.Vector3.up*0.3f;
            ShootPoint = ballShootPoint.transform;
        }
    }

    public class MonkDummy : HeroDummy
    {
        public MonkDummy([Resource("GameEntities/Heroes/Monk_matchNew")] TestableGameObject obj,
            [Resource("AnchorBillboardPoint")] TestableGameObject anchorBillboardPoint,
            float throwDelayInSec)
            : base(obj, anchorBillboardPoint, throwDelayInSec)
        {
        }
    }

    public class PaladinDummy : HeroDummy
    {
        public PaladinDummy([Resource("GameEntities/Heroes/Paladin_matchNew")] TestableGameObject obj,
            [Resource("AnchorBillboardPoint")] TestableGameObject anchorBillboardPoint,
            float throwDelayInSec)
            : base(obj, anchorBillboardPoint, throwDelayInSec)
        {
        }
    }

    public class PriestDummy : HeroDummy
    {
        public PriestDummy([Resource("GameEntities/Heroes/Priest_matchNew")] TestableGameObject obj,
            [Resource("AnchorBillboardPoint")] TestableGameObject anchorBillboardPoint,
            [Resource("GameEntities/ThrowableObjects/BallShootPoint")] TestableGameObject ballShootPoint,
            float throwDelayInSec)
            : base(obj, anchorBillboardPoint, throwDelayInSec)
        {
            // Same ball shoot point as Mage, but parented to the hero root with no offset.
            ballShootPoint.transform.Parent = Obj.transform;
            ShootPoint = ballShootPoint.transform;
        }
    }

    public class RogueDummy : HeroDummy
    {
        public RogueDummy([Resource("GameEntities/Heroes/Rogue_matchNew")] TestableGameObject obj,
            [Resource("AnchorBillboardPoint")] TestableGameObject anchorBillboardPoint,
            float throwDelayInSec)
            : base(obj, anchorBillboardPoint, throwDelayInSec)
        {
        }
    }
}
