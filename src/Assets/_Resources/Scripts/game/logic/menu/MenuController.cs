/// <summary>
/// Opens menu screens through the UI manager: once Initialize subscribes it, each ShowMenuView
/// event's int is handed to MenuView, while OnShowPrivacy opens PrivacyView with no data.
/// </summary>
public class MenuController : SingletonController<MenuController> {

    public override void Initialize() {
        base.Initialize();
        globalDispatcher.addEventListener<int>(EventName.ShowMenuView, OnShowMenu);
    }

    public void OnShowMenu(int fromIndex) {
        Singleton<UIManager>.Instance.ShowView<MenuView>(View.MenuView, fromIndex);
    }

    public void OnShowPrivacy() {
        Singleton<UIManager>.Instance.ShowView<PrivacyView>(View.PrivacyView, null);
    }
}
