/*
 * Builds the update screen in Awake as child Text objects of its own GameObject, then exposes
 * setters for the updater to fill in step by step. Instance points to the most recently awoken
 * view, so a later UpdateView replaces an earlier one. The confirm box stays hidden until
 * OpenConfirm. Its button hides the box again and runs the stored callback. btnDownload is created
 * hidden for callers to show and wire up. Download progress is a running total of sizes against
 * the size set by SetDownloadSize.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// 更新界面：更新的每一步、版本、下载进度和确认框
/// </summary>
public class UpdateView : MonoBehaviour
{
    public static UpdateView Instance { get; private set; }

    /// iOS上CDN有新的应用版本时确认框的提示
    public string IOSUpdateViewText = "发现新版本，请前往App Store更新游戏";

    public UpdateButton btnDownload;

    private Text info;
    private Text currVersion;
    private Text newVersion;
    private Text leftInfo;
    private Text rightInfo;
    private Text confirm;
    private Action confirmCallback;
    private int downloadSize;
    private int currSize;

    void Awake()
    {
        Instance = this;
        info = AddText(transform, "info");
        currVersion = AddText(transform, "currVersion");
        newVersion = AddText(transform, "newVersion");
        leftInfo = AddText(transform, "leftInfo");
        rightInfo = AddText(transform, "rightInfo");
        confirm = AddText(transform, "confirm");
        // Because btnConfirm is a child of confirm, it stays inactive in the hierarchy while
        // confirm is hidden, so it cannot be clicked until OpenConfirm shows the box.
        confirm.gameObject.SetActive(false);
        UpdateButton btnConfirm = AddButton(confirm.transform, "btnConfirm");
        btnConfirm.label.text = "确定";
        btnConfirm.onClick = OnConfirm;
        // btnDownload hangs off the view itself, not off confirm, so it is shown and hidden
        // independently of the dialog.
        btnDownload = AddButton(transform, "btnDownload");
        btnDownload.SetActive(false);
    }

    private static Text AddText(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<Text>();
    }

    private static UpdateButton AddButton(Transform parent, string name)
    {
        // A button is a Text object with an UpdateButton added, so its label and its click target
        // are one GameObject.
        Text label = AddText(parent, name);
        UpdateButton button = label.gameObject.AddComponent<UpdateButton>();
        button.label = label;
        return button;
    }

    public void SetInfo(string text)
    {
        info.text = text;
    }

    public void SetLeftInfo(string text)
    {
        leftInfo.text = text;
    }

    public void SetRightInfo(string text)
    {
        rightInfo.text = text;
    }

    public void SetCurrVersion(string version)
    {
        currVersion.text = "当前版本：" + version;
    }

    public void SetNewVersion(string version)
    {
        newVersion.text = "最新版本：" + version;
    }

    public void SetDownloadSize(int size)
    {
        downloadSize = size;
        leftInfo.text = "需要下载：" + ToMB(size);
    }

    /// <summary>
    /// 加上一个下载完的文件的大小，显示进度
    /// </summary>
    public void SetCurrSize(int size)
    {
        // This adds rather than sets: callers pass each finished file's size. Nothing here resets
        // currSize, so it keeps growing for the life of this view.
        currSize += size;
        rightInfo.text = "已下载：" + ToMB(currSize) + "/" + ToMB(downloadSize);
    }

    private static string ToMB(int size)
    {
        // Uses 1048576 bytes per MB. Example: 1572864 shows as 1.50MB and 0x100001 as 1.00MB. The
        // decimal separator follows the current culture.
        return (size / 1048576f).ToString("0.00") + "MB";
    }

    public void OpenConfirm(string text, Action callback)
    {
        // A second call before the click replaces the callback, so only the latest one runs.
        confirmCallback = callback;
        confirm.text = text;
        confirm.gameObject.SetActive(true);
    }

    private void OnConfirm(GameObject go)
    {
        // The box is hidden before the callback runs, so the callback can reopen it with new text.
        confirm.gameObject.SetActive(false);
        if (confirmCallback != null)
        {
            confirmCallback();
        }
    }
}

/// <summary>
/// 按钮：收到点击（OnClick）时调用onClick
/// </summary>
public class UpdateButton : MonoBehaviour
{
    public Text label;

    public Action<GameObject> onClick;

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    /// <summary>
    /// Invoked by name through SendMessage("OnClick"). With no onClick set, a click does nothing.
    /// </summary>
    void OnClick()
    {
        if (onClick != null)
        {
            onClick(gameObject);
        }
    }
}
