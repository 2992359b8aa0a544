/// <summary>
/// Listens for global coin events and keeps one CoinView in step. ShowCoinView true opens the view
/// when none exists or it is hidden, false hides it, and a request matching the current visibility
/// does nothing. Added coins animate the counter through CoinView.AddCoin, while a reduction just
/// sets it to CoinManager's balance. Both are ignored while the view is absent or hidden.
/// </summary>
public class CoinController : SingletonController<CoinController>
{
    CoinView view;

    public override void Initialize()
    {
        base.Initialize();
        globalDispatcher.addEventListener<bool>(EventName.ShowCoinView, OnShowCoinView);
        globalDispatcher.addEventListener<int>(EventName.AddCoin, OnAddCoin);
        globalDispatcher.addEventListener<int>(EventName.ReduceCoin, OnReduceCoin);
    }

    private void OnShowCoinView(bool show)
    {
        if (show && view == null)
        {
            view = Singleton<UIManager>.Instance.ShowView<CoinView>(View.CoinView);
            return;
        }

        if (view == null || show == view.isVisible) return;

        if (show)
        {
            view = Singleton<UIManager>.Instance.ShowView<CoinView>(View.CoinView);

            return;
        }

        Singleton<UIManager>.Instance.HideView(View.CoinView);
    }

    public void OnAddCoin(int num)
    {
        if (view == null || !view.isVisible)
        {
            return;
        }

        view.AddCoin(num);
    }

    public void OnReduceCoin(int num)
    {
        if (view == null || !view.isVisible)
        {
            return;
        }

        view.SetCoin(SingletonManager<CoinManager>.Instance.GetCoin());
    }
}
