/// <summary>
/// 地址配置：cfgUrl 是配置XML的地址，其余属性由 ClientUpdate.UpdateCdnUrl 按XML的节点名设置
/// </summary>
public class UrlCfg
{
    public static string cfgUrl = "http://update.gm.example/cfg.xml";

    /// CDN根地址
    public string cdn_url { get; set; }

    /// 错误码上报地址
    public string log_url { get; set; }
}
