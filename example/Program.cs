// The engine's part of starting the launcher, which Unity does from the scene: the application's settings,
// the scene's objects that AppStart looks up, AppStart itself, and the frame loop. Each line of standard
// input names an object to click.
using System;
using System.IO;
using System.Threading;
using UnityEngine;

if (args.Length < 3)
{
    Console.WriteLine("usage: example CFG_URL STREAMING_DIR PERSISTENT_DIR [PLATFORM] [NETWORK]");
    return 1;
}
UrlCfg.cfgUrl = args[0];
Application.streamingAssetsPath = Path.GetFullPath(args[1]);
Application.persistentDataPath = Path.GetFullPath(args[2]);
Directory.CreateDirectory(Application.persistentDataPath);
if (args.Length > 3)
{
    Application.platform = Enum.Parse<RuntimePlatform>(args[3]);
}
if (args.Length > 4)
{
    Application.internetReachability = Enum.Parse<NetworkReachability>(args[4]);
}

GameObject appStart = new GameObject("AppStart");
Transform parent = appStart.transform;
foreach (string name in new string[] { "uiroot", "camera_ui", "default_ui" })
{
    Transform child = new GameObject(name).transform;
    child.SetParent(parent);
    parent = child;
}

Thread clicks = new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        Engine.Click(line.Trim());
    }
});
clicks.IsBackground = true;
clicks.Start();

appStart.AddComponent<AppStart>();
Engine.Run();
return 0;
