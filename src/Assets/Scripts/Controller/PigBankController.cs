/*
 * Connects the piggy bank model and its screen to game events. Stars earned at a level are turned
 * into bank coins, the bank screen opens on request, and purchase results are passed to that
 * screen. The model is initialized here, so Initialize must run before the full and overflow
 * queries.
 */
using UnityEngine;

public class PigBankController : SingletonController<PigBankController>
{
	private GameData gd;
	private PigBankModel model;
	private PigBankView view;
	public override void Initialize()
	{
		base.Initialize();
		globalDispatcher.addEventListener<int>(EventName.AddPigStar, OnAddPigStar);
		globalDispatcher.addEventListener<int>(EventName.BuyPiggyResult, OnBuyResult);
		globalDispatcher.addEventListener<int>(EventName.ShowPiggyView, OnShowPiggyView);
		gd = GameData.GetInstance();
		model = PigBankModel.GetInstance();
		model.Initialize();
	}

	private void OnAddPigStar(int lv)
	{

		// Coins come from the star table row for level lv, summed over only the stars newly added
		// in this play.
		var num = model.GetAddBankStar(lv, GlobalRunningData.newAddStarCount, GlobalRunningData.starCount);
		model.AddCoins(num);
	}

	public bool IsOverFlow()
	{
		return model.GetIsOverFlow();
	}

	public bool IsFull()
	{
		return model.GetIsFull();
	}

	public void OnBuyResult(int coins)
	{
		// Results are dropped unless the screen opened through OnShowPiggyView is still visible; a
		// negative coin count means the purchase failed.
		if (view == null || !view.isVisible)
		{
			return;
		}
		if (coins < 0)
		{
			view.BuyFail();
		}
		else
		{
			view.OpenPiggy(coins);
		}
	}

	private void OnShowPiggyView(int showFrom)
	{
		view = Singleton<UIManager>.Instance.ShowView<PigBankView>(View.PigBankView, showFrom);
	}
}
