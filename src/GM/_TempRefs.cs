// Placeholder until UI/ joins the build ([5/6]); deleted then.
namespace Z_XiakePre_Pllugin.UI
{
    class UILevelUpSelect
    {
        public static bool ShowRefresh;
        public void RefreshBtnReRandom() { }
    }

    class UINGUIGameOverMenuPatch
    {
        public static class UINGUIGameOverMenuDecorator
        {
            public static UILevelUpSelect UILevelUpSelect;
        }
    }
}
