/// <summary>
/// 更新结束的回调
/// </summary>
public delegate void UpdateFinish();
