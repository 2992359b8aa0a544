/*
 * Handles the buttons of the level-end screen: each path hides OverView and then restarts the last
 * played level, starts the next one or returns to the map. Button types arrive through the
 * ClickOverBtn event, and OnClickOverBtn routes them, working out the coin price of a replay
 * before it is charged. OverView calls the On* methods directly and reads replayCost and curLv to
 * lay out its buttons.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 过关界面的Controller
/// </summary>
public class OverController : SingletonController<OverController>
{
	private GameData gd;

	/// <summary>
	/// Coin price of a replay as last computed in OnClickOverBtn; OverView displays it and compares
	/// it with the player's coins.
	/// </summary>
	public int replayCost;
	/// <summary>
	/// Last played level, copied from GlobalRunningData when a button type is handled.
	/// </summary>
	public int curLv;

	/// <summary>
	/// 初始化
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		gd = GameData.GetInstance();

		//外部消息
		globalDispatcher.addEventListener<int>(EventName.ClickOverBtn, OnClickOverBtn);
	}

	public void OnClickOverBtn(int type){
		curLv = GlobalRunningData.lastPlayLv;
		switch (type)
		{
			case (int)OverBtnType.Replay:
				// On level 1 the price is the player's coins minus the level-clear reward, passed
				// through StableBy60.
				if (curLv == 1)
				{
					int needNum = SingletonManager<CoinManager>.Instance.GetCoin() - GlobalRunningData.levelCleared;
					replayCost = (int)SingletonManager<CoinManager>.Instance.StableBy60(needNum);
				}
				else
				{
					// On other levels the price comes from the stored base, 300 when unset, and
					// the base is then raised by 300 so the next replay starts from a higher base.
					replayCost = (int)SingletonManager<CoinManager>.Instance.StableBy60(gd.GetInt("replay_cost_base", 300));
					gd.AddInt("replay_cost_base", 300);
				}
				// The price must be set before OnClickReplay, which deducts it from the coins.
				OnClickReplay();
				break;
			case (int)OverBtnType.Next: OnClickNext(); break;
			case (int)OverBtnType.ReTry: OnClickRetry(); break;
			case (int)OverBtnType.ToMap: OnToMap(); break;
		}
	}

	#region 点击过关界面按钮
	/// <summary>
	/// 点击再试一次
	/// </summary>
	public void OnClickRetry()
	{
		Singleton<UIManager>.Instance.HideView(View.OverView);
		PlayingController.GetInstance().PlayNewLevel(GlobalRunningData.lastPlayLv);
	}

	public void OnClickReplay()
	{
		SingletonManager<CoinManager>.Instance.DecreaseCoin(replayCost);
		Singleton<UIManager>.Instance.HideView(View.OverView);
		PlayingController.GetInstance().PlayNewLevel(GlobalRunningData.lastPlayLv);
	}

	public void OnClickNext()
	{
		// Pays out the level-clear reward before the next level starts.
		SingletonManager<CoinManager>.Instance.AddCoin(GlobalRunningData.levelCleared);
		Singleton<UIManager>.Instance.HideView(View.OverView);
		PlayingController.GetInstance().PlayNewLevel(GlobalRunningData.lastPlayLv + 1);
	}

	/// <summary>
	/// After a win the replay goes through the ClickOverBtn event with type 0, so this controller's
	/// own listener computes and charges the price; after a loss the level restarts with no charge
	/// here.
	/// </summary>
	public void OnReplay(bool isWin)
	{
		if (isWin)
		{
			globalDispatcher.dispatchEvent<int>(EventName.ClickOverBtn, 0);
		}
		else
		{
			Singleton<UIManager>.Instance.HideView(View.OverView);
			PlayingController.GetInstance().PlayNewLevel(GlobalRunningData.lastPlayLv);
		}
	}

	public void OnNext()
	{
		Singleton<UIManager>.Instance.HideView(View.OverView);
		PlayingController.GetInstance().PlayNewLevel(GlobalRunningData.lastPlayLv + 1);
	}

	public void OnRetry()
	{
		Singleton<UIManager>.Instance.HideView(View.OverView);
		// Opens GetCoinView with the current replayCost and a true flag instead of restarting the
		// level directly.
		Singleton<UIManager>.Instance.ShowView(View.GetCoinView, new KeyValuePair<int, bool>(replayCost, true));
	}

	public void OnToMap()
	{
		Singleton<UIManager>.Instance.HideView(View.OverView);
		Singleton<UIManager>.Instance.HideView(View.GameView);
		// The map opens at the chapter that LevelManager reports.
		globalDispatcher.dispatchEvent<int>(EventName.ShowMapView, Singleton<LevelManager>.Instance.GetChapter());
	}
	#endregion
}
