/// <summary>
/// 章节界面控制器: 收到 ShowChapterView(是否播放解锁) 时打开章节界面
/// </summary>
public class ChapterController : SingletonController<ChapterController>
{
    public override void Initialize()
    {
        base.Initialize();
        globalDispatcher.addEventListener<bool>(EventName.ShowChapterView, OnShowChapterView);
    }

    private void OnShowChapterView(bool unLock)
    {
        // The unLock flag is passed as ShowView's param, so it reaches the view's OnShow boxed;
        // repeated events reuse the one cached view.
        Singleton<UIManager>.Instance.ShowView<ChapterView>(View.ChapterView, unLock);
    }
}
