/*
 * Which side of the target a hit lands on, for direction talents.
 */
namespace Z_XiakePre_Pllugin.Common
{
    public enum DamageDirection
    {
        Front,
        Side,
        Back
    }
}
