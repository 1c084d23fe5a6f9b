namespace FuncMetaFileDesc
{
    /// <summary>
    /// Ability effect kinds the game has no value for; they continue after the game's own effect
    /// types (0 to 9), so never renumber them.
    /// </summary>
    public enum EffectTypeEx
    {
        SupportSkill = 10,
        ItemSkill = 11,
    }
}
