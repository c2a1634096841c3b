/*
 * Starts the app and hands control to code loaded from an asset bundle. Start sets the frame rate,
 * chooses run settings by platform, adds the log collector and attaches UpdateView to the default
 * UI object. In the editor and the Windows player it calls LoadScript straight away; on other
 * platforms LoadScript is the callback that ClientUpdate.CheckUpdate runs once its resource check
 * finishes. LoadScript starts LoadCodeLib, which reads an assembly out of the code bundle, adds
 * its Main type as a component and then stops log handling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public class AppStart : MonoBehaviour
{
    public static int RunMode = 0 ;
    public static int ServerType = 3;

    /// 是否使用assetbundle资源 
    public static bool UseAssetbundle = false;

    /// <summary>
    /// UrlCfg
    /// </summary>
    public static UrlCfg cfg = new UrlCfg();

    public static bool IsFormalServer
    {
        get
        {
            // True for ServerType 1, 4, 5 and 8. Start sets 8, so this is true for the rest of the
            // run once Start has executed.
            return ServerType == 1 || ServerType == 4 || ServerType == 5 || ServerType == 8;
        }
    }

    IEnumerator Start() {
        Application.targetFrameRate = 30;
        // On Android the run mode changes and assetbundle loading is turned on; every other
        // platform keeps the field defaults.
        if (Application.platform == RuntimePlatform.Android)
        {
            RunMode = 2;
            UseAssetbundle = true;
        }

        // This is set after the platform check, so every platform ends up with server type 8
        // whatever the initial value of 3 was.
        ServerType = 8;

        //添加日志收集器
        gameObject.AddComponent<OutLog2>();
        OutLog2.Info("start by AppStart：" + Application.platform + ",ServerType=" + ServerType + ",version=" + GetBigVersion());

        //添加下载器检查
        gameObject.transform.Find("uiroot/camera_ui/default_ui").gameObject.AddComponent<UpdateView>();
        // The editor and the Windows player load the code bundle at once with no update check.
        // Every other platform runs CheckUpdate first, which calls LoadScript only at the end of a
        // check with no errors.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsPlayer)
		{
            LoadScript();
		}
        else
        {
            yield return StartCoroutine(ClientUpdate.CheckUpdate(LoadScript));
        }
    }

    private static string GetBigVersion()
    {
        return "ccdzz";
    }

    /**
     * 加载脚本……
     */
    private void LoadScript() {
        OutLog2.Info("CheckUpdate END！！！！LoadCodeLib");
        StartCoroutine(LoadCodeLib());
    }

    IEnumerator LoadCodeLib() {
        // This resolves to the persisted copy if one exists, otherwise to the bundled streaming
        // copy.
        string codeAssetPath = FileCfg.GetLocalAssetBundlePath(FileCfg.CODELIB_FILE_NAME);
        WWW www = new WWW(codeAssetPath);
        yield return www;
        if (www.error != null)
        {
            OutLog2.Error(null, "1010,ERROR=" + www.error);
            OutLog2.UploadErrorCode("1010", www.error);
            www.Dispose();
            UpdateView.Instance.OpenConfirm("游戏初始化失败，请重新登录试试\n（1010）", null);
        }
        else
        {
            AssetBundle bundle = www.assetBundle;
            // The bundle must hold the assembly as a TextAsset under its first asset name; an
            // empty bundle makes the [0] index throw.
            TextAsset text = bundle.LoadAsset<TextAsset>( bundle.GetAllAssetNames()[0] );
            Assembly assembly = Assembly.Load(text.bytes);
            gameObject.AddComponent(assembly.GetType("Main"));
            // Unload(false) frees the bundle data but keeps the TextAsset that was already loaded.
            bundle.Unload(false);
            www.Dispose();
            OutLog2.Info("LoadCodeLib END");
        }

        // This is reached after both the success branch and the failure branch, so log handling
        // stops either way.
        OutLog2 log = gameObject.GetComponent<OutLog2>();
        if( log ) {
            log.StopHandleLog();
        }
    }

}
