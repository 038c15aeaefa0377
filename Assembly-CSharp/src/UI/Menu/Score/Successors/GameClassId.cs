namespace UI.Menu.Score.Successors
{
    /// <summary>
    /// Hero class ids, as compared with a character's ClassId; the values are those of
    /// CharacterType.
    /// </summary>
    public static class GameClassId
    {
        public const int Warrior = (int)CharacterType.Warrior;
        public const int Archer = (int)CharacterType.Archer;
        public const int Sorcerer = (int)CharacterType.Mage;
        public const int Assasin = (int)CharacterType.Rogue;
    }
}
