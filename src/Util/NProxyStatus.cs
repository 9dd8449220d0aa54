using System.ComponentModel;

namespace GallaZa.Util
{
    /// <summary>
    /// The steps of NProxy (TAP mode). Each member needs a Description: GetStatusDescription reads it.
    /// </summary>
    public enum NProxyStatus
    {
        [Description("本地代理启动中")]
        SS_LOCAL_START_ING,
        [Description("本地代理启动成功")]
        SS_LOCAL_START_SUCCESSED,
        [Description("本地代理启动失败")]
        SS_LOCAL_START_FAILED,
        [Description("认证中")]
        AUTH_ING,
        [Description("认证成功")]
        AUTH_SUCCESSED,
        [Description("认证失败")]
        AUTH_FAILED,
        [Description("隧道启动中")]
        TUNNEL_START_ING,
        [Description("隧道启动成功")]
        TUNNEL_START_SUCCESSED,
        [Description("隧道启动失败")]
        TUNNEL_START_FAILED,
        [Description("加速已启动")]
        STARTED,
        [Description("加速已停止")]
        STOPPED
    }

    /// <summary>
    /// The steps of NProxy2 (ppsocks mode).
    /// </summary>
    public enum NProxyStatus2
    {
        [Description("虚拟网卡安装失败")]
        TAP_INSTALL_FAILED,
        [Description("虚拟网卡安装成功")]
        TAP_INSTALL_SUCCESSED,
        [Description("隧道启动中")]
        TUNNEL_START_ING,
        [Description("隧道启动成功")]
        TUNNEL_START_SUCCESSED,
        [Description("隧道启动失败")]
        TUNNEL_START_FAILED,
        [Description("加速已启动")]
        STARTED,
        [Description("加速已停止")]
        STOPPED
    }

    /// <summary>
    /// The steps of NProxy3 (helper core mode).
    /// </summary>
    public enum NProxyStatus3
    {
        [Description("隧道启动中")]
        TUNNEL_START_ING,
        [Description("隧道启动成功")]
        TUNNEL_START_SUCCESSED,
        [Description("隧道启动失败")]
        TUNNEL_START_FAILED,
        [Description("加速已启动")]
        STARTED,
        [Description("加速已停止")]
        STOPPED
    }
}
