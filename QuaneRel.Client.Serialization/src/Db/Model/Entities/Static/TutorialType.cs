/*
 * Byte-backed tutorial kinds numbered from one, so zero matches no member.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    public enum TutorialType : byte
    {
        Ftue = 1,
        FirstChest = 2,
        NewTalent = 3,
        UpgradeTalent = 4
    }
}
