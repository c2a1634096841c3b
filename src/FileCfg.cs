using UnityEngine;
using System.IO;

public class FileCfg  {
    
    /// <summary>
    /// 获得文件路径
    /// </summary>
    public static string dataPathURL {
		get {
            if (Application.platform == RuntimePlatform.Android)
            {
                return Application.streamingAssetsPath + "/";
            }
			return "file:///" + Application.streamingAssetsPath + "/";
		}
	}

    /// <summary>
    /// This value is computed once, when the class is first used.
    /// </summary>
    public static readonly string PERSISTENT_DATA_PATH = "file:///" + Application.persistentDataPath + "/StreamingAssets/";

    public static readonly string CODELIB_FILE_NAME = "assembly-csharp.assetbundle";


    /// <summary>
    /// Gets the path of the local asset bundle.
    /// 资源已经全部下载到本地的情况：资源文件已经解压出来；这个时候有两种情况，
    ///    1.启动之后，CDN的版本号和本地版本号一致，ClientUpdate什么也不做。
    ///但是由于AppStart已经开始，所以资源文件要使用持久化数据所在的路径
    ///    2.启动之后，CDN版本号和本地版本号不一致，执行资源下载
    /// 资源只有部分下载到本地的情况：
    ///     资源文件要使用持久化数据的覆盖之前一次下载的部分资源，如果本次一致性检查，没有需要下载的资源，使用
    ///但会直接用之前的下载好的；有新资源，则应该覆盖之前的拉到的部分资源                
    /// </summary>
    /// <returns>The local asset bundle path.</returns>
    public static string GetLocalAssetBundlePath(string assetsName)
    {
        string path = string.Empty;
        // The check uses the plain file path and runs on every call, so a file written by
        // ClientUpdate earlier in the run is found on later calls.
        if (File.Exists(Application.persistentDataPath + "/StreamingAssets/" + assetsName))
            path = PERSISTENT_DATA_PATH + assetsName;
        else
            path = dataPathURL + assetsName;
        return path;
    }
    
}
