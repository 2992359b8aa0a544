/*
 * Keeps the piggy bank's coin total and open count in GameData, together with a per-level table of
 * the coins paid for each star. Initialize loads the table from a sheet. Earned stars are priced
 * with the table and added through AddCoins, which also decides whether the bank screen should pop
 * up when the fill crosses 50%, 80% or 100%. The open count, clamped to 0..3, selects the current
 * capacity, price and corner label, and OpenOneTime empties the bank and moves to the next tier.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One table row: the first level it applies from and the coins for the first, second and third
/// star.
/// </summary>
public struct StarBankData
{
	public int startLv;
	public int[] coins;

	public StarBankData(int _starLv, int _firstCoin, int _secondCoin, int _thirdoin)
	{
		startLv = _starLv;
		coins = new int[3];
		coins[0] = _firstCoin;
		coins[1] = _secondCoin;
		coins[2] = _thirdoin;
	}
}

public class PigBankModel : Singleton<PigBankModel>
{
	private GameData gd;
	public List<StarBankData> starBankDatas;

	/// <summary>
	/// Capacity per open count; index 0 applies before the first open and index 3 to every open
	/// from the third on.
	/// </summary>
	public int[] Max_Num = {3000, 15000, 75000, 225000};
	public string[] Price_Arr = { "FREE", "$0.99", "$3.99", "$9.99" };
	public string[] Corner_Arr = { "", "100%\nFREE", "150%\nFREE", "200%\nFREE" };

	public const int MAX_TIMES = 3;
	/// <summary>
	/// Minimum number of unlocked levels between two automatic shows of a full bank.
	/// </summary>
	public const int MIN_AUTO_SHOW_GAP = 3;

	/// <summary>
	/// Set by each AddCoins call to say whether that addition crossed a fill threshold.
	/// </summary>
	public bool needAutoShow;
	
	public override void Initialize()
	{
		starBankDatas = new List<StarBankData>();
		var jsonArray = ResourceManager.LoadSheet(string.Format("{0}_{1}", ResourceDef.STAR_BANK_CONFIG_FILE_PATH, "star_bank"));
		for (int i = 0; i < jsonArray.Count; i++)
		{
			var node = jsonArray[i];
			starBankDatas.Add(new StarBankData(node["start_lv"], node["first"], node["second"], node["third"]));
		}
		gd = GameData.GetInstance();
	}

	public void AddCoins(int addCoins)
	{
		var oldCoins = gd.GetInt("pig_cur_coins", 0);
		// Both fractions use the capacity from before the addition; the stored total is not
		// clamped, so it can exceed capacity.
		var oldP = oldCoins * 1f / GetCurMaxNum();
		
		var newP =  (oldCoins + addCoins) * 1f / GetCurMaxNum();
		needAutoShow = CheckNeedAutoShow(oldP, newP);
		
		gd.AddInt("pig_cur_coins", addCoins);
	}

	/// <summary>
	/// Only the band landed in counts: with capacity 3000, going from 1400 to 1600 (0.47 to 0.53)
	/// reports HALF, while going from 1200 to 2700 (0.4 to 0.9) skips HALF and reports EIGHT.
	/// </summary>
	private bool CheckNeedAutoShow(float oldp, float newp)
	{
		if (oldp < 0.5f && newp >= 0.5f && newp < 0.8f)
		{
			GlobalRunningData.piggyShowFrom = (int)PiggyShowFrom.HALF;
			return true;
		} else if (oldp < 0.8f && newp >= 0.8f && newp < 1f)
		{
			GlobalRunningData.piggyShowFrom = (int)PiggyShowFrom.EIGHT;
			return true;
		} else if (oldp < 1f && newp >= 1f)
		{
			// Reaching full also uploads a stat with the upcoming open number and the last played
			// level.
			StaticsUploader.Upload103("tripeaks_piggy_full", (GetOpenTimes() + 1).ToString(), string.Empty, GlobalRunningData.lastPlayLv.ToString());
			GlobalRunningData.piggyShowFrom = (int)PiggyShowFrom.FULL;
			GlobalRunningData.piggyFullShowFrom = (int)PigggyFullShowFrom.EIGHT;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Sums the coins of star slots from totalStar-addNewStar up to totalStar-1; for example, 3
	/// stars with 2 new adds coins[1] and coins[2]. totalStar must not exceed 3, the length of
	/// coins.
	/// </summary>
	public int GetAddBankStar(int lv, int addNewStar, int totalStar)
	{
		var data = GetLvBankData(lv);
		int num = 0;
		for (int i = totalStar - addNewStar; i < totalStar; i++)
		{
			num += data.coins[i];
		}

		return num;

	}

	/// <summary>
	/// Returns the row just before the first one starting above lv, so with rows starting at 1, 20
	/// and 50, level 25 gets the second row and level 60 the last. Rows must be sorted by start
	/// level and the list must be non-empty; any level below the second row's start gets the first
	/// row.
	/// </summary>
	private StarBankData GetLvBankData(int lv)
	{
		for (int i = 1; i < starBankDatas.Count; i++)
		{
			if (starBankDatas[i].startLv > lv)
			{
				return starBankDatas[i - 1];
			}
		}

		return starBankDatas[starBankDatas.Count - 1];
	}

	public int GetCurNum()
	{
		int cur = gd.GetInt("pig_cur_coins", 0);
		// Clamped for display and the full check, while GetIsOverFlow reads the unclamped value.
		cur = Mathf.Clamp(cur, 0, GetCurMaxNum());
		return cur;
	}

	public int GetCurMaxNum()
	{
		return Max_Num[GetOpenTimes()];
	}

	public int GetOpenTimes()
	{
		int openTimes = gd.GetInt("pig_open_times", 0);
		openTimes = Mathf.Clamp(openTimes, 0, MAX_TIMES);
		return openTimes;
	}

	public string GetCurPrice()
	{
		return Price_Arr[GetOpenTimes()];
	}

	public string GetCurFreePercent()
	{
		return Corner_Arr[GetOpenTimes()];
	}

	public bool GetIsFree()
	{
		// The bank is free only before the first open.
		return GetOpenTimes() < 1;
	}

	public string GetCornerStr()
	{
		return Corner_Arr[GetOpenTimes()];
	}

	public bool GetIsFull()
	{
		return GetCurNum() >= GetCurMaxNum();
	}

	public bool GetIsOverFlow()
	{
		int cur = gd.GetInt("pig_cur_coins", 0);
		return cur > GetCurMaxNum();
	}

	public void OpenOneTime()
	{
		gd.SetInt("pig_cur_coins", 0);
		gd.AddInt("pig_open_times", 1);
	}

	public bool NeedAutoShow()
	{
		// A threshold crossing takes priority and records the current unlock level as the last
		// show.
		if (needAutoShow)
		{
			gd.SetInt("pig_last_show_lv", gd.GetInt("unlock_level", 1));
			return true;
		}
		
		// Otherwise a full bank shows again once the unlock level is at least 3 past the last
		// show, for example last show 10 and unlock level 13.
		if (GetCurMaxNum() == GetCurNum() && gd.GetInt("unlock_level", 1) -
			gd.GetInt("pig_last_show_lv", 1) >= MIN_AUTO_SHOW_GAP)
		{
			GlobalRunningData.piggyShowFrom = (int)PiggyShowFrom.AUTO;
			GlobalRunningData.piggyFullShowFrom = (int)PigggyFullShowFrom.AUTO_SHOW;
			gd.SetInt("pig_last_show_lv", gd.GetInt("unlock_level", 1));
			return true;
		}

		return false;
	}
}
