using BepInEx;
using Z_XiakePre_Pllugin.Common;

namespace Z_XiakePre_Pllugin;

/// <summary>
/// 插件基本信息类
/// </summary>
public static class PluginInfo
{
    /// <summary>
    /// 插件GUID
    /// </summary>
    public const string PLUGIN_GUID = "Z_XiakePre_Pllugin";

    /// <summary>
    /// 插件名称
    /// </summary>
    public const string PLUGIN_NAME = "Z_XiakePre_Pllugin";

    /// <summary>
    /// 插件版本号
    /// </summary>
    public const string PLUGIN_VERSION = "1.0.0";
}
