/*
 * Boots the test host and checks, in one test, four things: the BepInEx chainloader registered the
 * plugin with a GM console component on its instance, the game's data tables hold a row, Log.Info
 * writes lines tagged with the plugin name, and a new non-expansion game starts with a single team
 * member.
 */
using System;
using System.IO;
using BepInEx.Bootstrap;
using Heluo.Wulin;
using Xunit;
using Z_XiaPre_Plugin;
using Z_XiakePre_Pllugin.Common;
using Z_XiakePre_Pllugin.Config;

namespace Z_XiakePre_Pllugin.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoaderLoadsPluginWhichJoinsLogTablesAndPatches()
        {
            Host.Boot();
            Assert.True(Chainloader.PluginInfos.ContainsKey(PluginInfo.PLUGIN_GUID));
            Assert.NotNull(Chainloader.PluginInfos[PluginInfo.PLUGIN_GUID].Instance.GetComponent<GM.GMConsle>());
            Assert.NotNull(DataManager.Get<GlobalData>(1001));

            // Log.Info is expected to write through Console.Out, so the standard writer is swapped
            // for a StringWriter to capture the line.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Log.Info("reaches the loader");
            }
            finally
            {
                // Restored in finally so that, even if Log.Info throws, later tests in the same
                // process keep writing to the real console.
                Console.SetOut(console);
            }
            // Only the end of the tag is matched, from the colon on, so whatever the logger puts
            // before the plugin name is not pinned by this test.
            Assert.Contains(":" + PluginInfo.PLUGIN_NAME + "] reaches the loader", output.ToString());

            // Expansion mode is switched off first so StartNewGame takes the base-game path, which
            // must leave exactly one member, 210001, in the team list.
            GameGlobal.m_bDLCMode = false;
            TeamStatus.m_Instance.StartNewGame(false);
            Assert.Equal(new[] { 210001 }, TeamStatus.m_Instance.m_TeamMemberList);
        }
    }
}
