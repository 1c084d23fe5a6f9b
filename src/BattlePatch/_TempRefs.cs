// Throwaway placeholders for the two members BattlePatch names from files still out of the build
// in this branch (src/Data/CharacterData.cs, src/GM/GMConsle.cs); deleted at the merge.
namespace Z_XiakePre_Pllugin.Data
{
    public static class CharacterDataPatch
    {
        public static int GetCurrentCounterAbilityID(int npcID) => 0;
    }
}

namespace Z_XiakePre_Pllugin.GM
{
    public class GMConsle
    {
        public static bool EablePrintCell;
    }
}
