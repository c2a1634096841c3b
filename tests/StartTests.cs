/*
 * Starts the example program with dotnet in a separate process for each run. It points the program
 * at a temporary root holding streaming, persistent and CDN folders plus cfg.xml. Each run is
 * judged by its console output and the files it leaves under persistent/StreamingAssets. The
 * constructor builds the default layout, and each test alters it before starting. Launch passes
 * the platform and network as the fourth and fifth arguments. Finish ends input and collects
 * everything printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// One start a job through the example, each in a process of its own, as ClientUpdate keeps its state in statics.
/// The app has resources 1.0.0 (a.txt, b.txt) and this assembly as its code lib; the CDN has 1.0.1, a.txt changed.
public class StartTests
{
    private readonly string root = Directory.CreateTempSubdirectory("start").FullName;

    private string Streaming { get { return root + "/streaming"; } }
    private string Downloads { get { return root + "/persistent/StreamingAssets/"; } }
    private string Cdn { get { return root + "/cdn/StreamingAssets"; } }

    public StartTests()
    {
        Write(Streaming, "version.assetbundle", "apk:1.0.0\nres:1.0.0\n");
        Write(Streaming, "assetslist.assetbundle", Entry("a.txt", "a1", 2) + Entry("b.txt", "b1", 2));
        Write(Streaming, "a.txt", "a1");
        Write(Streaming, "b.txt", "b1");
        // The test assembly, which contains Main, is copied in as the code lib, so a game that
        // starts prints "Main started".
        File.Copy(typeof(Main).Assembly.Location, Streaming + "/assembly-csharp.assetbundle");
        Write(root, "cfg.xml", "<cfg><cdn_url>file://" + root + "/cdn</cdn_url></cfg>");
        // On the CDN the apk version is unchanged, res is 1.0.1, a.txt becomes a2 and b.txt stays
        // as shipped.
        CdnVersion("1.0.0", "1.0.1", 2);
    }

    /// <summary>
    /// lengthOfA only goes into the list entry. a.txt itself stays two bytes, so this sets the size
    /// the updater counts, not the real file size.
    /// </summary>
    private void CdnVersion(string apk, string res, int lengthOfA)
    {
        Write(Cdn, "version.assetbundle", "apk:" + apk + "\nres:" + res + "\n");
        Write(Cdn, "assetslist.assetbundle", Entry("a.txt", "a2", lengthOfA) + Entry("b.txt", "b1", 2));
        Write(Cdn, "a.txt", "a2");
    }

    internal static void Write(string dir, string name, string text)
    {
        Directory.CreateDirectory(dir);
        File.WriteAllText(dir + "/" + name, text);
    }

    internal static string Entry(string name, string text, int length)
    {
        // An entry is three lines: the name, the lowercase hex MD5 of the content, and the length,
        // for example "a.txt", the MD5 of "a1", and "2".
        return name + "\n" + Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text))) + "\n" + length + "\n";
    }

    private Process Launch(string platform, string network = "ReachableViaLocalAreaNetwork")
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet");
        foreach (string arg in new string[] { AppContext.BaseDirectory + "example.dll", "file://" + root + "/cfg.xml", Streaming, root + "/persistent", platform, network })
        {
            info.ArgumentList.Add(arg);
        }
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.StandardOutputEncoding = Encoding.UTF8;
        return Process.Start(info);
    }

    private static string Finish(Process process)
    {
        // Closing standard input ends the example's read loop. Output is read concurrently so that
        // a full pipe cannot stall the child during the wait.
        process.StandardInput.Close();
        Task<string> output = process.StandardOutput.ReadToEndAsync();
        // After 60 seconds the child is killed, and whatever it printed is still returned.
        if (!process.WaitForExit(60000))
        {
            process.Kill();
        }
        return output.Result;
    }

    private string Start(string platform = "LinuxPlayer")
    {
        using (Process process = Launch(platform))
        {
            return Finish(process);
        }
    }

    [Fact]
    public void UpdateDownloadsWhatChangedAndStartsTheGame()
    {
        Assert.Contains("Main started", Start());
        Assert.Equal("a2", File.ReadAllText(Downloads + "a.txt"));
        // b.txt is identical to the shipped copy, so it must not be downloaded.
        Assert.False(File.Exists(Downloads + "b.txt"));
        Assert.Equal(File.ReadAllText(Cdn + "/assetslist.assetbundle"), File.ReadAllText(Downloads + "assetslist.assetbundle"));
        Assert.Equal("apk:1.0.0\nres:1.0.1\n", File.ReadAllText(Downloads + "version.assetbundle"));

        // With a.txt gone from the CDN, the second start can only succeed if the saved version and
        // list mark resources as current, so nothing is fetched.
        File.Delete(Cdn + "/a.txt");
        string output = Start();
        Assert.Contains("Main started", output);
        Assert.DoesNotContain("download file:", output);
    }

    [Fact]
    public void EditorStartsTheGameWithoutUpdate()
    {
        // The test expects the editor to start the game with no config present, and never to
        // create the downloads folder.
        File.Delete(root + "/cfg.xml");
        Assert.Contains("Main started", Start("WindowsEditor"));
        Assert.False(Directory.Exists(Downloads));
    }

    [Fact]
    public void ErrorsEndInTheDialogWithTheirCode()
    {
        File.Delete(root + "/cfg.xml");
        // The error code appears in full-width brackets as the dialog's last text: 1000 for a
        // missing config on a player.
        Assert.EndsWith("（1000）\nconfirm shown\n", Start());
        File.Delete(Streaming + "/assembly-csharp.assetbundle");
        // 1010 when the code lib is missing, on the editor.
        Assert.EndsWith("（1010）\nconfirm shown\n", Start("WindowsEditor"));
    }

    [Fact]
    public void CarrierNetworkAsksBeforeABigDownload()
    {
        // 0x100001 is 1048577 bytes, just over 1 MB, as the size of a.txt in the list.
        CdnVersion("1.0.0", "1.0.1", 0x100001);
        using (Process process = Launch("LinuxPlayer", "ReachableViaCarrierDataNetwork"))
        {
            string line;
            // Reads until the download button's label is printed. A null line means the process
            // ended without showing it, which fails the test.
            while ((line = process.StandardOutput.ReadLine()) != "btnDownload: 更新")
            {
                Assert.NotNull(line);
            }
            // Half a second to check that nothing is downloaded before the click.
            Thread.Sleep(500);
            Assert.False(File.Exists(Downloads + "a.txt"));
            // This line goes to the example's input thread, which queues it as a click for
            // Engine.Run.
            process.StandardInput.WriteLine("btnDownload");
            Assert.Contains("Main started", Finish(process));
        }
        Assert.Equal("a2", File.ReadAllText(Downloads + "a.txt"));
    }

    [Fact]
    public void IPhoneWithANewerAppOnTheCdnSendsToTheAppStore()
    {
        CdnVersion("1.0.1", "1.0.1", 2);
        // On iPhone, a newer apk on the CDN must end in the App Store dialog before any resource
        // is downloaded.
        Assert.EndsWith("confirm: 发现新版本，请前往App Store更新游戏\nconfirm shown\n", Start("IPhonePlayer"));
        Assert.False(File.Exists(Downloads + "a.txt"));
    }

    [Fact]
    public void StartAfterAFailedDownloadFetchesOnlyWhatItLacks()
    {
        // The list now names a b2 that the CDN does not have, so the first start is expected to
        // fail with 1006.
        Write(Cdn, "assetslist.assetbundle", Entry("a.txt", "a2", 2) + Entry("b.txt", "b2", 2));
        Assert.EndsWith("（1006）\nconfirm shown\n", Start());

        // a.txt is deleted before the second start, so the success that follows shows a.txt was
        // kept from the failed run and only b.txt is fetched.
        File.Delete(Cdn + "/a.txt");
        Write(Cdn, "b.txt", "b2");
        Assert.Contains("Main started", Start());
        Assert.Equal("b2", File.ReadAllText(Downloads + "b.txt"));
    }
}
