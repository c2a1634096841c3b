/*
 * Tests the rules the update depends on, inside the test process itself. They cover version
 * comparison, version-file parsing, MD5 of files, where a local bundle is read from, XML text
 * decoding, the log collector and its upload, a second CheckUpdate in the same run, and the
 * confirm dialog. All tests share one temporary persistent directory, which the constructor
 * assigns to Application.persistentDataPath before each test.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// The rules that the update rests on, in this process.
public class RuleTests
{
    private static readonly string persistent = Directory.CreateTempSubdirectory("persistent").FullName;

    public RuleTests()
    {
        Application.persistentDataPath = persistent;
    }

    [Fact]
    public void ParserVersionComparesPartByPartAsNumbers()
    {
        // Parts compare as integers, so 10 beats 9 and 2 is below 10, unlike a string comparison.
        Assert.Equal(1, ClientUpdate.ParserVersion("1.0.10", "1.0.9"));
        Assert.Equal(-1, ClientUpdate.ParserVersion("1.2.0", "1.10.0"));
        Assert.Equal(0, ClientUpdate.ParserVersion("1.0.0", "1.0.0"));
        // The test expects "1.1" to be lower than "1.0.0", even though its second part is larger,
        // so a different number of parts decides the result here.
        Assert.Equal(-1, ClientUpdate.ParserVersion("1.1", "1.0.0"));
    }

    [Fact]
    public void GetVersionStringReadsTheApkAndResLines()
    {
        Assert.Equal(new string[] { "1.2.3", "4.5.6" }, ClientUpdate.getVersionString("apk:1.2.3\r\n\r\nres:4.5.6\r\n"));
        // With the res line missing, even the apk value comes back null.
        Assert.Equal(new string[2], ClientUpdate.getVersionString("apk:1.2.3"));
    }

    [Fact]
    public void GetMD5HashFromFileGivesLowerHexOrThrows()
    {
        File.WriteAllText(persistent + "/abc", "abc");
        // The hash of "abc" is expected in lowercase hex. Assert.Throws matches the exact type, so
        // a missing file must throw Exception itself, not a subclass.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ClientUpdate.GetMD5HashFromFile(persistent + "/abc"));
        Assert.Throws<Exception>(() => ClientUpdate.GetMD5HashFromFile(persistent + "/missing"));
    }

    [Fact]
    public void LocalAssetBundlePathTakesThePersistentCopyFirst()
    {
        Application.streamingAssetsPath = "/app";
        Assert.Equal("file:////app/x.assetbundle", FileCfg.GetLocalAssetBundlePath("x.assetbundle"));
        Directory.CreateDirectory(persistent + "/StreamingAssets");
        File.WriteAllText(persistent + "/StreamingAssets/x.assetbundle", "x");
        // Once the file exists under persistent/StreamingAssets, that copy is preferred.
        Assert.Equal("file:///" + persistent + "/StreamingAssets/x.assetbundle", FileCfg.GetLocalAssetBundlePath("x.assetbundle"));
    }

    [Fact]
    public void ConfigValuesComeBackPlain()
    {
        // The entities come back as & and <, because LoadXML stores the text escaped and
        // SecurityElement.Text unescapes it on read.
        Assert.Equal("http://h/?a=1&b=<2>", XMLParser.LoadXML("<cfg><cdn_url>http://h/?a=1&amp;b=&lt;2&gt;</cdn_url></cfg>").SearchForChildByTag("cdn_url").Text);
    }

    [Fact]
    public async Task OutLog2CollectsTheLogUntilStoppedAndReportsCodes()
    {
        // Port 0 lets the system choose a free port. The task accepts one connection, keeps its
        // request line, and answers 200 with an empty body so the request completes.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task<string> request = Task.Run(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                string line = new StreamReader(client.GetStream()).ReadLine();
                client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n"));
                return line;
            }
        });
        // Upload reads log_url from the shared AppStart.cfg. The test resets it to null afterwards
        // so later tests in this process send nothing.
        AppStart.cfg.log_url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/log";
        OutLog2 log = new GameObject("log").AddComponent<OutLog2>();
        OutLog2.UploadErrorCode("1003", "a b&c");
        // After StopHandleLog, Debug.Log still prints to the console, but the test expects the
        // line to stay out of outLog.txt.
        log.StopHandleLog();
        Debug.Log("after stop");
        AppStart.cfg.log_url = null;
        listener.Stop();

        Assert.Equal("GET /log?code=1003&msg=a%20b%26c HTTP/1.1", await request);
        string collected = File.ReadAllText(persistent + "/outLog.txt");
        Assert.Contains("[Error] ErrorCode=1003,msg=a b&c", collected);
        Assert.DoesNotContain("after stop", collected);
    }

    [Fact]
    public void UpdateCheckedAgainInTheSameRunAfterAFailedDownloadStartsAfresh()
    {
        // Uses a root of its own for streaming, CDN and config files, while persistent stays the
        // shared directory.
        string root = Directory.CreateTempSubdirectory("retry").FullName;
        Application.streamingAssetsPath = root + "/streaming";
        UrlCfg.cfgUrl = "file://" + root + "/cfg.xml";
        StartTests.Write(root, "cfg.xml", "<cfg><cdn_url>file://" + root + "/cdn</cdn_url></cfg>");
        StartTests.Write(root + "/streaming", "version.assetbundle", "apk:1.0.0\nres:1.0.0\n");
        StartTests.Write(root + "/streaming", "assetslist.assetbundle", StartTests.Entry("a.txt", "a1", 2));
        StartTests.Write(root + "/cdn/StreamingAssets", "version.assetbundle", "apk:1.0.0\nres:1.0.1\n");
        StartTests.Write(root + "/cdn/StreamingAssets", "assetslist.assetbundle", StartTests.Entry("a.txt", "a2", 2));
        new GameObject("ui").AddComponent<UpdateView>();
        bool finished = false;
        for (int run = 0; run < 2; run++)
        {
            IEnumerator update = ClientUpdate.CheckUpdate(() => finished = true);
            // The coroutine is stepped by hand without Engine.Run, and whatever it yields is
            // ignored.
            while (update.MoveNext()) { }
            // the first run fails (1006): a.txt is not on the CDN yet
            StartTests.Write(root + "/cdn/StreamingAssets", "a.txt", "a2");
        }
        Assert.True(finished);
        // 2 is a.txt's length from its list entry alone. The test expects the second run to count
        // from zero, not to add to the first run's total.
        Assert.Equal(2, ClientUpdate.totalSize);
        Assert.Equal("a2", File.ReadAllText(persistent + "/StreamingAssets/a.txt"));
    }

    [Fact]
    public void ConfirmDialogShowsItsTextAndAClickHidesItAndCallsBack()
    {
        // Awake runs inside AddComponent, so the confirm box and its button can be found
        // immediately.
        UpdateView view = new GameObject("ui").AddComponent<UpdateView>();
        bool called = false;
        view.OpenConfirm("（1000）", () => called = true);
        Transform confirm = view.transform.Find("confirm");
        Assert.True(confirm.gameObject.activeSelf);
        Assert.Equal("（1000）", confirm.GetComponent<Text>().text);

        // SendMessage calls UpdateButton.OnClick directly, without going through the frame loop.
        confirm.Find("btnConfirm").gameObject.SendMessage("OnClick");
        Assert.False(confirm.gameObject.activeSelf);
        Assert.True(called);
    }
}
