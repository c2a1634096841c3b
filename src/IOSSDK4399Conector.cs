/*
 * Reports the device's network reachability as Application.internetReachability gives it.
 */
using UnityEngine;

public class IOSSDK4399Conector
{
    /// <summary>
    /// 设备的网络状态
    /// </summary>
    public static NetworkReachability InternetReachability()
    {
        return Application.internetReachability;
    }
}
