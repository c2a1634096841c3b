/*
 * Brings the persisted resource folder up to date with the CDN before the game code loads.
 * CheckUpdate is a coroutine that runs these steps in order: it waits for network, loads the
 * config to set serverURL, and reads the persisted version. It then passes the bundled version to
 * checkOldRes, which can wipe the persisted folder, fetches the server version and compares
 * versions with ParserVersion. When an update is due, checkDownloadFileList compares the server
 * file list with the local list and with on-disk MD5s to fill downLoadList; each listed file is
 * then downloaded into downloadDir, followed by the new list and the new version file. The steps
 * share static state: the version strings, currentAssetFiles, downLoadList, totalSize and
 * NetWorkState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;


public class ClientUpdate {

    public static readonly string fontFileName = "simhei.assetbundle";
    /// <summary>
    /// This bundle holds the two-line version text. It is read from streaming assets, from the
    /// persisted folder and from the CDN, and it is rewritten into downloadDir after a successful
    /// update.
    /// </summary>
    public static readonly string versionFileName = "version.assetbundle";
    /// <summary>
    /// This bundle holds the file list as repeating lines of name, md5 and length, which
    /// getAllFileDes parses.
    /// </summary>
    public static readonly string assetListFileName = "assetslist.assetbundle";

    /// <summary>
    /// 最新的资源版本
    /// </summary>
    public static string LatestStreamVersion {
        // Returns the asset version from the CDN version file, which updateServerVersion stores;
        // it is empty until that runs.
        get {
            return strVersionFromServer;
        }
    }

    /// <summary>
    /// 最新的APK版本
    /// </summary>
    public static string LatestAPKVersion {
        // Returns the server APK version, which CheckUpdate copies once the CDN version file has
        // been read.
        get {
            return strAPKVersionFromServer;
        }
    }

    /// <summary>
    /// 本地的资源版本
    /// </summary>
    public static string LocalStreamVersion {
        // Returns the version of the resources in downloadDir. It comes from the persisted version
        // file, is replaced by the bundled version when checkOldRes resets the folder, and becomes
        // the server version after a full download.
        get {
            return localAssetVersion;
        }
    }
    /// <summary>
    /// Holds the sum of the listed lengths of every file queued in downLoadList; CheckUpdate resets
    /// it to 0 each time it runs.
    /// </summary>
    public static int totalSize{ get; private set; }

    public static int downedSize{ get; private set; }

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
    /// UpdateCdnUrl sets this from cdn_url; GetServerFilePath depends on it, so the config must
    /// load first.
    /// </summary>
    public static string serverURL { set; get; }

    /// <summary>
    /// 获得文件路径
    /// </summary>
    public static string downloadDir {
        get {
            // This is the same folder that FileCfg.GetLocalAssetBundlePath checks first. It ends
            // with a slash, so file names are appended to it directly.
            return Application.persistentDataPath + "/StreamingAssets/";
        }
    }

    private static string strVersionFromServer = string.Empty;
    private static string strAPKVersionFromServer = string.Empty;

    /// <summary>
    /// This starts as the persisted version, becomes the bundled version if checkOldRes resets the
    /// folder, and becomes the server version after a successful download.
    /// </summary>
    private static string localAssetVersion = string.Empty;
    private static string localApkVersion = string.Empty;
    private static string serverApkVersion = string.Empty;
    private static string serverAssetVersion = string.Empty;
    /// <summary>
    /// Read from the version file bundled in the app package by checkOldRes.
    /// </summary>
    private static string streamingApkVersion = string.Empty;

    public  static string streamingAssetVersion = string.Empty;

    /// <summary>
    /// 1 means waiting for network, 2 means reachable over carrier data (a large download waits for
    /// the user's confirmation), and 3 means downloading is allowed.
    /// </summary>
    private static int NetWorkState = 1;

    /// <summary>
    /// Maps names from the local asset list to their entries. It is filled only when an update is
    /// due, and a name listed twice makes Add throw.
    /// </summary>
    private static Dictionary<string, AssetFileDes> currentAssetFiles = new Dictionary<string, AssetFileDes>();

    /// <summary>
    /// Holds the files to fetch; each one added also adds its length to totalSize.
    /// </summary>
    public static List<AssetFileDes> downLoadList = new List<AssetFileDes>();
    private static DirectoryInfo storeDir;

    /// <summary>
    /// Set to true once, at the end of a check with no errors; the shown code never sets it back to
    /// false.
    /// </summary>
    public static bool updateFinish = false;

    /// <summary>
    /// Every failure path uploads an error code, opens a confirm dialog and ends with yield break,
    /// so callback runs only after the whole check succeeds.
    /// </summary>
    public static IEnumerator CheckUpdate(UpdateFinish callback)
    {
        UpdateView.Instance.SetInfo("正在检测资源更新...");
        // 上次检查失败后重试时，从头开始
        NetWorkState = 1;
        // Shared lists and the size total are reset here so that a retry does not add to entries
        // left by an earlier run.
        currentAssetFiles.Clear();
        downLoadList.Clear();
        totalSize = 0;

        // Stops the screen from sleeping while files may be downloading.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        UpdateView.Instance.SetInfo("正在检查网络状态...");
        NetworkReachability reachability = IOSSDK4399Conector.InternetReachability();
        // Yielding a plain number resumes on the next frame, so this loop checks reachability
        // again once per frame until a connection appears.
        while (NetWorkState == 1)
        {
            if (reachability == NetworkReachability.NotReachable)
            {
                // No network
                UpdateView.Instance.SetInfo("网络不可用，请检查网络环境");
                yield return 5;
                reachability = IOSSDK4399Conector.InternetReachability();
            }
            else
            {
                NetWorkState = 2;
            }
        }
        // Carrier data leaves the state at 2, so a large download later waits for the button; any
        // other reachable connection allows downloading straight away.
        if(reachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
            NetWorkState = 2;
            UpdateView.Instance.SetInfo("Wi-Fi环境下有更好的游戏体验");
        } else {
            NetWorkState = 3;
        }

        UpdateView.Instance.SetInfo("正在加载配置...");
        OutLog2.Info("cfgUrl:"+UrlCfg.cfgUrl);
        // The tick count added as a query string gives each request a distinct URL, so a cached
        // config is not reused.
        WWW cfgAsset = new WWW(UrlCfg.cfgUrl + "?" + DateTime.Now.Ticks);
        yield return cfgAsset;
        if (cfgAsset.error != null)
        {
            OutLog2.UploadErrorCode("1000", cfgAsset.error);
            cfgAsset.Dispose();
            UpdateView.Instance.OpenConfirm("加载配置失败，请重新登录试试 \n（1000）", null);
            yield break;
        }
        // Fills AppStart.cfg and serverURL and disposes cfgAsset.
        UpdateCdnUrl(cfgAsset);

        OutLog2.UploadEventCode("6010");
        OutLog2.Info("cdnUrl="+serverURL);

        storeDir = new DirectoryInfo(downloadDir);

        //local
        if (storeDir.Exists)
        {
            // The persisted version is read only when the folder is not empty and holds the
            // version file. Otherwise localApkVersion keeps its value, which is empty on a first
            // run, and that makes checkOldRes reset the folder.
            if (storeDir.GetDirectories().Length > 0 || storeDir.GetFiles().Length > 0)
            {
                FileInfo versionFile = new FileInfo(downloadDir + "/" + versionFileName);
                OutLog2.Info("localversion:" + versionFile.FullName);
                if (versionFile.Exists)
                {
                    // The file exists here, so this resolves to the persisted copy.
                    string localVersionPath = FileCfg.GetLocalAssetBundlePath(ClientUpdate.versionFileName);

                    WWW versionAsset = new WWW(localVersionPath);
                    yield return versionAsset;
                    if (versionAsset.error != null)
                    {
                        OutLog2.UploadErrorCode("1001", versionAsset.error);
                        versionAsset.Dispose();
                        UpdateView.Instance.OpenConfirm("更新资源失败，请重新登录试试\n（1001）", null);
                        yield break;
                    }
                    updateLocalVersion(versionAsset);
                }

            }
        }
        else
        {
            storeDir.Create();
        }

        UpdateView.Instance.SetInfo("正在清理缓存...");
        deleteSoundFile();

        OutLog2.Info("game start 5:update local version END");

        //streaming 版本信息
        UpdateView.Instance.SetInfo("正在获取版本信息...");
        // Reads the version file packed inside the app.
        string streamingVersionPath = ClientUpdate.dataPathURL + ClientUpdate.versionFileName;
        WWW apkVersionAsset = new WWW(streamingVersionPath);
        yield return apkVersionAsset;
        if (apkVersionAsset.error != null)
        {
            OutLog2.UploadErrorCode("1002", apkVersionAsset.error);
            apkVersionAsset.Dispose();
            UpdateView.Instance.OpenConfirm("更新资源失败，请重新登录试试 \n（1002）", null);
            yield break;
        }

        UpdateView.Instance.SetInfo("正在准备更新设置...");
        TextAsset txt = apkVersionAsset.assetBundle.LoadAllAssets<TextAsset>()[0];
        // Sets the bundled versions, may empty downloadDir and reset localAssetVersion, and
        // unloads and disposes apkVersionAsset.
        checkOldRes(txt, apkVersionAsset);
        OutLog2.Info("game start 6:check old res END");

        UpdateView.Instance.SetCurrVersion(localAssetVersion);
        OutLog2.Info("game start 7:request cdn END");

        // 请求CDN版本信息
        UpdateView.Instance.SetInfo("正在获取最新版本信息...");
        string serverVersionPath = GetServerFilePath(ClientUpdate.versionFileName, DateTime.Now.Ticks.ToString());
        OutLog2.Info("serverVersionPath = " + serverVersionPath);
        WWW serverversionAsset = new WWW(serverVersionPath);
        yield return serverversionAsset;
        if (!string.IsNullOrEmpty(serverversionAsset.error)) // 这里的检查不能使用是否将error置为null，因为超时的情况下error会为空字符串
        {
            // The request is retried once, with a new tick suffix.
            serverversionAsset.Dispose();
            serverVersionPath = GetServerFilePath(ClientUpdate.versionFileName, DateTime.Now.Ticks.ToString());
            serverversionAsset = new WWW(serverVersionPath);
            yield return serverversionAsset;
            if (!string.IsNullOrEmpty(serverversionAsset.error)) // 这里的检查不能使用是否将error置为null，因为超时的情况下error会为空字符串
            {
                string str = serverversionAsset.error;
                // If the error text contains the marker string, it is cut straight after it: index
                // + 10 covers the marker's ten characters, so the text that follows is dropped
                // before upload.
                var index = str.IndexOf("gm.example");
                if (index > -1)
                {
                    str = str.Substring(0, index + 10);
                }
                OutLog2.UploadErrorCode("1003", str);
                serverversionAsset.Dispose();
                UpdateView.Instance.SetInfo(string.Empty);
                UpdateView.Instance.OpenConfirm("更新资源失败，请重新登录试试\n（1003）", null);
                yield break;
            }
            else
            {
                updateServerVersion(serverversionAsset);
            }
        }
        else
        {
            updateServerVersion(serverversionAsset);
        }

        OutLog2.UploadEventCode("6020");
        UpdateView.Instance.SetNewVersion(serverAssetVersion);

        //判断apk版本
        bool apkVersionOk = true;
        strAPKVersionFromServer = serverApkVersion;
        // Any difference in the APK version string clears apkVersionOk, which skips the asset
        // update entirely. Only on iPhone with a newer server APK does the check stop and show the
        // iOS update dialog; other cases go on to the callback.
        if (serverApkVersion.CompareTo(streamingApkVersion) != 0)
        {
            apkVersionOk = false;
            if (Application.platform == RuntimePlatform.IPhonePlayer && ClientUpdate.ParserVersion(serverApkVersion, streamingApkVersion) > 0)
            {
                UpdateView.Instance.OpenConfirm(UpdateView.Instance.IOSUpdateViewText, null);
				yield break;
            }
        }
        Debug.Log("game start 8:server version END");

        // assetlist.assetbundle
        int versionCompare = ClientUpdate.ParserVersion(serverAssetVersion, localAssetVersion);
        UpdateView.Instance.SetInfo("正在对比更新文件...");

        OutLog2.Info("serverApkVersion = " + serverApkVersion + ", streamingApkVersion = " + streamingApkVersion + ", serverAssetVersion = " + serverAssetVersion + ",localAssetVersion = " + localAssetVersion);
        OutLog2.Info("apkVersionOk=" + apkVersionOk + ",versionCompare=" + versionCompare);

        //待更新
        if (apkVersionOk)
        {
            // assetlist.assetbundle
            if (versionCompare > 0 || (!AppStart.IsFormalServer && versionCompare != 0))
            {
                //local
                string localAssetList = FileCfg.GetLocalAssetBundlePath(ClientUpdate.assetListFileName);
                // The local list comes from downloadDir if it is there, otherwise from the bundled
                // copy. Its entries become the baseline that the server list is compared against.
                WWW localAsset = new WWW(localAssetList);
                yield return localAsset;
                if (localAsset.error != null)
                {
                    OutLog2.UploadErrorCode("1004", localAsset.error);
                    localAsset.Dispose();
                    UpdateView.Instance.OpenConfirm("更新资源失败，请重新登录试试 \n（1004）", null);
                    yield break;
                }
                //local
                txt = localAsset.assetBundle.LoadAllAssets<TextAsset>()[0];
                List<AssetFileDes> localFiles = ClientUpdate.getAllFileDes(txt);
                foreach (AssetFileDes file in localFiles)
                {
                    currentAssetFiles.Add(file.fileName, file);
                }
                // Unload(true) also destroys the loaded TextAsset; txt is reassigned before it is
                // used again.
                localAsset.assetBundle.Unload(true);
                localAsset.Dispose();


                //server
                string serverAssetList = GetServerFilePath(ClientUpdate.assetListFileName, DateTime.Now.Ticks.ToString());
                OutLog2.Info("serverAssetList = " + serverAssetList);
                // This request stays open until its bytes are written to downloadDir as the new
                // local list, after all the files.
                WWW serverAsset = new WWW(serverAssetList);
                yield return serverAsset;
                if (serverAsset.error != null)
                {
                    // The server list is retried once, with a fresh tick suffix.
                    serverAssetList = GetServerFilePath(ClientUpdate.assetListFileName, DateTime.Now.Ticks.ToString());
                    serverAsset.Dispose();
                    serverAsset = new WWW(serverAssetList);
                    yield return serverAsset;
                    if (serverAsset.error != null)
                    {
                        OutLog2.UploadErrorCode("1005", serverAsset.error);
                        serverAsset.Dispose();
                        UpdateView.Instance.SetInfo(string.Empty);
                        UpdateView.Instance.OpenConfirm("更新资源失败，请重新登录试试\n（1005）", null);
                        yield break;
                    }
                    else
                    {
                        txt = serverAsset.assetBundle.LoadAllAssets<TextAsset>()[0];
                        // Fills downLoadList and totalSize.
                        checkDownloadFileList(txt);
                    }
                }
                else
                {
                    txt = serverAsset.assetBundle.LoadAllAssets<TextAsset>()[0];
                    checkDownloadFileList(txt);
                }

                OutLog2.Info("need download file count=" + downLoadList.Count);
                if (downLoadList.Count > 0)
                {
                    UpdateView.Instance.SetDownloadSize(totalSize);
                    UpdateView.Instance.SetInfo("正在下载资源...");
                    // 0x100000 is 1,048,576 bytes. On carrier data, a total of 2,000,000 bytes
                    // waits for the button while 500,000 bytes downloads at once.
                    if(NetWorkState == 2 && totalSize > 0x100000) {
                        UpdateView.Instance.SetInfo("当前非WiFi网络，确认下载更新？");
                        UpdateView.Instance.btnDownload.SetActive(true);
                        UpdateView.Instance.btnDownload.label.text = "更新";
                        // The click only changes the state; the loop below sees the change on its
                        // next frame.
                        UpdateView.Instance.btnDownload.onClick = (go) => {
                            NetWorkState = 3;
                            UpdateView.Instance.btnDownload.SetActive(false);
                        };
                    } else {
                        NetWorkState = 3;
                        UpdateView.Instance.btnDownload.SetActive(false);
                    }
                    while(NetWorkState == 2) {
                        yield return 5;
                    }
                }

                // Each URL uses the file's md5 as its query suffix, so the URL changes only when
                // the listed hash changes.
                foreach (AssetFileDes file in downLoadList)
                {
                    OutLog2.Info("download file:" + file.fileName);
                    WWW download = new WWW(GetServerFilePath(file.fileName,file.md5));
                    yield return download;
                    // A failed download is retried once before error 1006 ends the check.
                    if (download.error != null)
                    {
                        download.Dispose();
                        download = new WWW(GetServerFilePath(file.fileName,file.md5));
                        yield return download;
                        if (download.error != null)
                        {
                            OutLog2.UploadErrorCode("1006", download.error);
                            download.Dispose();
                            UpdateView.Instance.SetInfo(string.Empty);
                            UpdateView.Instance.OpenConfirm("更新资源失败，请重新登录试试\n（1006）", null);
                            yield break;
                        }
                        else
                        {
                            // Progress advances by the listed length, not by the number of bytes
                            // received.
                            UpdateView.Instance.SetCurrSize(file.length);
                            // A false result from CreateFile is reported as a lack of storage
                            // space.
                            if (!CreateFile(downloadDir, file.fileName, download.bytes))
                            {
                                OutLog2.UploadErrorCode("1007", file.fileName);
                                download.assetBundle.Unload(true);
                                download.Dispose();
                                UpdateView.Instance.OpenConfirm("更新资源失败，存储空间不足，请整理存储空间后再重试\n（1007）", null);
                                yield break;
                            }

                            download.assetBundle.Unload(true);
                            download.Dispose();
                        }
                    }
                    else
                    {
                        UpdateView.Instance.SetCurrSize(file.length);
                        if (!CreateFile(downloadDir, file.fileName, download.bytes))
                        {
                            OutLog2.UploadErrorCode("1007", file.fileName);
                            download.assetBundle.Unload(true);
                            download.Dispose();
                            UpdateView.Instance.OpenConfirm("更新资源失败，存储空间不足，请整理存储空间后再重试\n（1007）", null);
                            yield break;
                        }

                        download.assetBundle.Unload(true);
                        download.Dispose();
                    }
                }

                OutLog2.UploadEventCode("6030");
                // The list is written only after every file has been saved. If a run is
                // interrupted, the old list stays, and the next run skips files already saved with
                // matching MD5s.
                if (!CreateFile(downloadDir, assetListFileName, serverAsset.bytes))
                {
                    OutLog2.UploadErrorCode("1008", ClientUpdate.assetListFileName);
                    serverAsset.assetBundle.Unload(true);
                    serverAsset.Dispose();
                    UpdateView.Instance.OpenConfirm("更新资源失败，存储空间不足，请整理存储空间后再重试\n（1008）", null);
                    yield break;
                }
                serverAsset.assetBundle.Unload(true);
                serverAsset.Dispose();

                // The version file is written last, so the persisted version advances only after
                // the files and the list are stored.
                if (!CreateFile(downloadDir, versionFileName, serverversionAsset.bytes))
                {
                    OutLog2.UploadErrorCode("1009", ClientUpdate.versionFileName);
                    serverversionAsset.assetBundle.Unload(true);
                    serverversionAsset.Dispose();
                    UpdateView.Instance.OpenConfirm("更新资源失败，存储空间不足，请整理存储空间后再重试\n（1009）", null);
                    yield break;
                }
                localAssetVersion = serverAssetVersion;
            }
        }
        // This is reached whether or not an update ran, so the server version bundle is always
        // released here.
        serverversionAsset.assetBundle.Unload(true);
        serverversionAsset.Dispose();
        currentAssetFiles.Clear();
        downLoadList.Clear();

        updateFinish = true;
        UpdateView.Instance.SetInfo("正在加载资源");
		UpdateView.Instance.SetLeftInfo(string.Empty);
		UpdateView.Instance.SetRightInfo(string.Empty);
        OutLog2.Info("game start 9:ClientStart END");

        OutLog2.UploadEventCode("6040");

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Deletes every file, but not any subfolder, directly inside the audio folder under
    /// persistentDataPath. A failed delete is logged and the loop moves on to the next file. The
    /// folder is then created if it is missing.
    /// </summary>
    static void deleteSoundFile() {
        // 清理音频文件
        string audioPath = Application.persistentDataPath + "/audio";
        if(Directory.Exists(audioPath)) {
            string[] files = Directory.GetFiles(audioPath);
            foreach(string f in files) {
                try {
                    File.Delete(f);
                } catch(Exception er) {
                    OutLog2.Error(null, "deleteSoundFile ERROR2:" + er.Message);
                }
            }
        }
        if(!Directory.Exists(audioPath)) {
            try {
                Directory.CreateDirectory(audioPath);
            } catch(Exception er) {
                OutLog2.Error(null, "create audio fail2:" + er.Message);
            }
        }
    }

    private static void UpdateCdnUrl(WWW cfgAsset) {
        // For each child element whose tag matches a public UrlCfg property and whose text is not
        // empty, the text is converted to that property's type. It is set on AppStart.cfg when the
        // conversion gives a value that is not null, and unknown tags are ignored.
        System.Security.SecurityElement result = XMLParser.LoadXML(cfgAsset.text);

        System.Reflection.PropertyInfo[] infos = typeof(UrlCfg).GetProperties();
        foreach( System.Security.SecurityElement node in result.Children ) {
            foreach( System.Reflection.PropertyInfo info in infos ) {
                if(info!=null && info.Name == node.Tag && !string.IsNullOrEmpty(node.Text) ) {
                    object val = FileUtils.GetValue(node.Text,info.PropertyType);
                    if(val!=null) {
                        info.SetValue(AppStart.cfg, val,null);
                    }
                }
            }
        }

        // cfgAsset is disposed here, so the caller must not read it afterwards.
        serverURL = AppStart.cfg.cdn_url;
        cfgAsset.Dispose();
    }


    private static void updateServerVersion(WWW versionAsset)
    {
        // With no bundle the server versions keep their current values, which are empty on a first
        // run. Exceptions are logged and not rethrown.
        if(versionAsset==null || versionAsset.assetBundle == null) { return; }

        try {
            TextAsset txt = versionAsset.assetBundle.LoadAllAssets<TextAsset>()[0];
            string[] vers = ClientUpdate.getVersionString(txt.text);
            // getVersionString always returns two slots; both are null when the text has fewer
            // than two lines.
            if (vers.Length >= 2)
            {
                serverApkVersion = vers[0];
                serverAssetVersion = vers[1];
            }
            strVersionFromServer = serverAssetVersion;
            txt = null;
        } catch(Exception e) {
            OutLog2.Error(null, "updateServerVersion ERROR:" + e.Message);
        }
    }

    private static void updateLocalVersion(WWW versionAsset)
    {
        // The caller must pass a loaded bundle. This method unloads and disposes it itself.
        TextAsset txt = versionAsset.assetBundle.LoadAllAssets<TextAsset>()[0];
        string[] vers = ClientUpdate.getVersionString(txt.text);
        if (vers.Length >= 2)
        {
            localApkVersion = vers[0];
            localAssetVersion = vers[1];
            OutLog2.Info("localApkVersion=" + localApkVersion + ",localAssetVersion=" + localAssetVersion);
        }
        txt = null;
        versionAsset.assetBundle.Unload(true);
        versionAsset.Dispose();
    }

    /// <summary>
    /// 第0行為Apk的版本,第1行為Asset的版本
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static string[] getVersionString(string str)
    {
        char[] splitChars = new char[] { '\r', '\n' };
        // Blank lines are dropped and only the first two lines are used. Each value is the text
        // after the first colon, up to any second colon, so "apk:1.0.2" gives "1.0.2". A line with
        // no colon throws.
        string[] lines = str.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
        string[] vers = new string[2];
        //load version.txt
        if (lines.Length >= 2)
        {
            vers[0] = lines[0].Split(':')[1];
            vers[1] = lines[1].Split(':')[1];
        }
        return vers;
    }

    /// <summary>
    /// 文件资源比较、可能的话删除Streaming资源
    /// </summary>
    /// <param name="txt"></param>
    /// <param name="apkVersionAsset"></param>
    private static void checkOldRes(TextAsset txt, WWW apkVersionAsset)
    {
        // Stores the bundled versions and then compares them with the persisted ones.
        string[] vers = getVersionString(txt.text);
        if (vers.Length == 2)
        {
            streamingApkVersion = vers[0];
            streamingAssetVersion = vers[1];
            OutLog2.Info("streamingApkVersion=" + streamingApkVersion + ",streamingAssetVersion=" + streamingAssetVersion);
        }
        // The folder is reset when no persisted APK version is known, or when the bundled APK or
        // asset version is newer. localApkVersion is checked first, so ParserVersion never sees an
        // empty local version here.
        if (string.IsNullOrEmpty(localApkVersion) || ClientUpdate.ParserVersion(streamingApkVersion, localApkVersion) > 0 || ClientUpdate.ParserVersion(streamingAssetVersion, localAssetVersion) > 0)
        {

            if (storeDir.Exists)
            {
                // Every subfolder and file is deleted, and errors are ignored one at a time, so
                // one locked file does not stop the rest.
                DirectoryInfo[] childDirs = storeDir.GetDirectories();
                foreach (DirectoryInfo dir in childDirs)
                {
                    try { dir.Delete(true); }
                    catch { }
                }
                FileInfo[] childFiles = storeDir.GetFiles();
                foreach (FileInfo file in childFiles)
                {
                    try { file.Delete(); }
                    catch { }
                }
            }
            localAssetVersion = streamingAssetVersion;

                string fileName = downloadDir + "/" + versionFileName;
                string fileNameStream = Application.streamingAssetsPath + "/" + versionFileName;
                Debug.Log("fileName=" + fileName);
                Debug.Log("fileNameStream=" + fileNameStream);
                try
                {
                    // The Windows editor copies the raw file from disk. Other platforms write the
                    // bytes of the bundle already loaded. Any exception is swallowed.
                    if (Application.platform == RuntimePlatform.WindowsEditor)
                    {
                        if (File.Exists(fileNameStream))
                        {
                            File.Copy(fileNameStream, fileName);
                        }
                    }
                    else
                    {
                        CreateFile(downloadDir, versionFileName, apkVersionAsset.bytes);
                    }
                }
                catch
                {

                }
        }
        txt = null;
        // apkVersionAsset is released here, so CheckUpdate must not use it after this call.
        apkVersionAsset.assetBundle.Unload(true);
        apkVersionAsset.Dispose();
    }

    /// <summary>
    /// 解析版本号
    /// </summary>
    /// <returns> 1=serverVer大于localVer, 0=serverVer等于localVer, -1=serverVer小于localVer </returns>
    /// 
    ///  修改解析版本号的方法，采用逐位对每个数进行比较，例如1.3.29
    public static int ParserVersion(string serverVer, string localVer)
    {
        // Compares dot-separated segments as integers from left to right, so "1.3.29" against
        // "1.3.3" gives 1. A different segment count returns -1 at once: "1.3" against "1.3.0"
        // gives -1. A segment that is empty or not numeric makes int.Parse throw.
        string[] arrSerVer = serverVer.Split('.');
        string[] arrlocVer = localVer.Split('.');
        if(arrSerVer.Length!=arrlocVer.Length) {
            Debug.Log("ClientUpdate::ParserVersion, arrSerVer.Length != arrlocVer.Length, serverVer = " +serverVer+", localVer = " + localVer);
            return -1;
        }
        int i = 0;
        for(i = 0; i < arrSerVer.Length; i++) {
            if(int.Parse(arrSerVer[i]) > int.Parse(arrlocVer[i])) {
                return 1;
            } else if(int.Parse(arrSerVer[i]) < int.Parse(arrlocVer[i])) {
                return -1;
            }
        }
        // The loop finishes only when every segment matched, so i equals the length here and the
        // result is 0.
        if(i==arrSerVer.Length) {
            return 0;
        }
        return -1;
    }



    /// <summary>
    /// 创建一个assetbundle文件
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    private static bool CreateFile(string path, string fileName, byte[] bytes)
    {
        Stream result = null;
        // fileName may contain subfolders. The folder part is everything before the last "/" and
        // is created if missing, so "ui/a.assetbundle" creates a "ui" folder under path.
        string newPath = path + "/" + fileName;

        string pathDir = newPath.Substring(0, newPath.LastIndexOf("/"));
        bool reBool = false;
        try
        {
            DirectoryInfo dirInfo = new DirectoryInfo(pathDir);
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }
            FileInfo fileInfo = new FileInfo(newPath);
            // FileMode.Create replaces any existing file.
            result = new FileStream(fileInfo.FullName, FileMode.Create, FileAccess.Write);
            result.Write(bytes, 0, bytes.Length);
            result.Flush();
            reBool = true;
        }
        catch (IOException ex)
        {
            // Only IOException becomes a false result; other exceptions reach the caller.
            Debug.LogError("写文件失败:" + ex.Message);
        }
        finally
        {
            if (result != null)
            {
                result.Close();
                result.Dispose();
            }
        }
        return reBool;
    }


    private static string GetServerFilePath(string fileName, string suffix)
    {
        // A base without a trailing slash gets one added, so both forms give
        // base/StreamingAssets/name?suffix. serverURL must already be set.
        if (serverURL.EndsWith("/"))
            return serverURL + "StreamingAssets/" + fileName + "?" + suffix;
        else
            return serverURL + "/StreamingAssets/" + fileName + "?" + suffix;
    }


    private static List<AssetFileDes> getAllFileDes(TextAsset txt)
    {
        string[] lines = getLineString(txt.text);

        List<AssetFileDes> filelist = new List<AssetFileDes>();
        if (lines.Length % 3 != 0)
        {
            Debug.LogWarning("文件列表解析格式错误");
        }
        for (int i = 0; i < lines.Length - 2; i += 3)
        {
            AssetFileDes des = new AssetFileDes(lines[i], lines[i + 1], int.Parse(lines[i + 2]));

            filelist.Add(des);
        }
        return filelist;
    }

    /// <summary>
    /// 遍历文本获得行数组
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    private static string[] getLineString(string str)
    {
        char[] splitChars = new char[] { '\r', '\n' };
        string[] lines = str.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
        return lines;
    }


    /// <summary>
    /// 以一个TextAsset的对象, 解析里面的内容, 并检查本地的内容是否一致, 标记下载为true;
    /// </summary>
    /// <param name="txt"></param>
    private static void checkDownloadFileList(TextAsset txt)
    {
        // A server entry is skipped when the file in downloadDir exists and its MD5 matches.
        // Otherwise it is queued when it is missing from the local list or its md5 differs there.
        // On the Windows player, names containing BinData are queued even when the md5 is
        // unchanged.
        List<AssetFileDes> filelist = getAllFileDes(txt);
        string msg = string.Empty;
        foreach (AssetFileDes file in filelist)
        {
            string CurrentPath = downloadDir + file.fileName; //文件的绝对路径
            if (File.Exists(CurrentPath)) //判断是否存在文件
            {
                string perssMd5 = GetMD5HashFromFile(CurrentPath); //计算文件MD5值
                // Equals compares with case, and the hash is lowercase hex, so list hashes must be
                // lowercase to match.
                if (file.md5.Equals(perssMd5))
                {
                    msg += CurrentPath;
                    msg += " \n";
                    continue;
                }
            }
            // An entry that matches the local list but has no persisted file is not queued, and is
            // then loaded from the bundled copy through FileCfg.
            if (currentAssetFiles.ContainsKey(file.fileName))
            {
                AssetFileDes localFile = currentAssetFiles[file.fileName];
                if ((!file.md5.Equals(localFile.md5)) || (Application.platform == RuntimePlatform.WindowsPlayer && file.fileName.Contains("BinData")))
                {
                    downLoadList.Add(file);
                    totalSize += file.length;
                }
            }
            else
            {
                downLoadList.Add(file);
                totalSize += file.length;
            }
        }
        Debug.Log("持久化路径已存在且MD5相同的有： files = " + msg);
    }

    public static string GetMD5HashFromFile(string fileName)
    {
        try
        {
            FileStream file = new FileStream(fileName, FileMode.Open);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits (0x0A becomes "0a"), giving 32
                // characters for MD5.
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
        catch (Exception ex)
        {
            // Any failure is rethrown as a plain Exception that carries only the original message.
            throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
        }
    }
}
