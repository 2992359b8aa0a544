/*
 * Level-end screen shown after a win or a loss, with a bool win flag as the OnShow parameter. A
 * win runs timed star and firework sounds, pays the level-clear reward after four seconds with a
 * count-up, and from unlock level 12 shows the piggy bank with the stars just earned, which can
 * then open the pig guide or the bank screen. A loss shows a replay-cost button plus a retry or
 * map button, chosen by a 300-second cooldown that Update counts down. Clicks are logged and
 * forwarded to OverController, and are ignored while the exit animation, pig guide or automatic
 * bank popup is pending.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class OverView : UIBase
{
	private bool isWin;

	private GameObject objBody;
	private GameObject imgR1;
	private Text txtLvClearCoin;
	private Text txtTotalCoin;
	private GameObject objFireWork;
	private Image imgM2m;
	private GameObject imgM1;
	private GameObject imgL1;
	private GameObject imgL2;
	private Text txtCollectCoin;
	private GameObject imgR2;
	private GameObject imgM2;
	private GameObject objFAIL;
	private Image imgL2m;
	private Image imgR2m;
	/// <summary>
	/// Light sweeps over the left, middle and right star images, moved by the repeat timer set up
	/// in OnShow.
	/// </summary>
	private GameObject[] guangArr;
	/// <summary>
	/// Repeat timer for the light sweep, disposed in OnHide.
	/// </summary>
	private Timer timer;

	private GameObject objREPLAY;
	private GameObject objNEXT;
	private GameObject objDRETRY;
	private GameObject objRETRY;
	private GameObject objTOMAP;

	private GameObject btnREPLAY;
	private GameObject btnNEXT;
	private GameObject btnDRETRY;
	private GameObject btnRETRY;
	private GameObject btnTOMAP;

	private GameObject btnClose;

	private Text txtFree;

	private GameObject objLine;
	private Text txtDRetryText;
	private Text txtTxtCost;
	private Text txtTomapText;

	/// <summary>
	/// OUT_ANIMATION is a state played by name, while the hashes set bool parameters on the view
	/// and pig animators.
	/// </summary>
	private string OUT_ANIMATION = "Over_Out";
	private int OUT_ANIMATION_HASH = Animator.StringToHash("out");
	private int FULL_ANIMATION_HASH = Animator.StringToHash("full");

	private Animator animator;

	private OverController controller;

	public override void OnInit()
	{
		base.OnInit();

		controller = OverController.GetInstance();

		objBody = Root.FindChild("Bg/Body");
		imgR1 = objBody.FindChild("R1");
		txtLvClearCoin = objBody.GetChildComponent<Text>("Text 20");
		txtTotalCoin = objBody.GetChildComponent<Text>("Text 1000");

		objFireWork = Root.FindChild("FireWorks");

		imgM2m = objBody.GetChildComponent<Image>("M2m");
		imgM1 = objBody.FindChild("M1");
		imgL1 = objBody.FindChild("L1");
		imgL2 = objBody.FindChild("L2");
		txtCollectCoin = objBody.GetChildComponent<Text>("Text 50");
		imgR2 = objBody.FindChild("R2");
		imgM2 = objBody.FindChild("M2");
		objFAIL = objBody.FindChild("FAIL");
		imgL2m = objBody.GetChildComponent<Image>("L2m");
		imgR2m = objBody.GetChildComponent<Image>("R2m");

		objREPLAY = objBody.FindChild("BtnGroup/REPLAY");
		objNEXT = objBody.FindChild("BtnGroup/NEXT");
		objDRETRY = objBody.FindChild("BtnGroup/DRETRY");
		objRETRY = objBody.FindChild("BtnGroup/RETRY");
		objTOMAP = objBody.FindChild("BtnGroup/TOMAP");

		btnRETRY = objRETRY.FindChild("Btn");
		btnNEXT = objNEXT.FindChild("Btn");
		btnREPLAY = objREPLAY.FindChild("Btn");
		btnTOMAP = objTOMAP.FindChild("Btn");

		// Each button's click goes to a guarded handler further down.
		UITrigger.Get(btnREPLAY, true).onClick = OnClickReplay;
		UITrigger.Get(btnNEXT, true).onClick = OnClickNext;
		UITrigger.Get(btnRETRY, true).onClick = OnClickRetry;
		UITrigger.Get(btnTOMAP, true).onClick = OnClickToMap;
		btnClose = Root.FindChild("Bg/BtnClose");
		UITrigger.Get(btnClose, true).onClick = OnClickClose;

		guangArr = new GameObject[3];
		guangArr[0] = imgL2.FindChild("L2 (1)/guang");
		guangArr[1] = imgM2.FindChild("M2 (1)/guang (1)");
		guangArr[2] = imgR2.FindChild("R2 (1)/guang (2)");

		animator = Root.GetComponent<Animator>();

		txtFree = objBody.GetChildComponent<Text>("BtnGroup/REPLAY/Coin/Free");
		objLine = objBody.FindChild("BtnGroup/REPLAY/Coin/Cost/Line");
		txtTomapText = objBody.GetChildComponent<Text>("BtnGroup/TOMAP/Time/Text");
		txtTxtCost = objBody.GetChildComponent<Text>("BtnGroup/REPLAY/Coin/Cost/TxtCost");
		txtDRetryText = objBody.GetChildComponent<Text>("BtnGroup/DRETRY/Time/Text");

		objPig = Root.FindChild("Bg/Body/Pig");
		aniPig = objPig.GetComponent<Animator>();
		objFull = objPig.FindChild("Pig/Full");
		objOverFlow = objPig.FindChild("Pig/OverFlow");

		objPigStars = Root.FindChild("Bg/Body/PigStars").transform;
		// Sized for three stars, so the PigStars object must have at most three children.
		pigStarsArr = new GameObject[3];
		for (int i = 0; i < objPigStars.childCount; i++)
		{
			pigStarsArr[i] = objPigStars.GetChild(i).gameObject;
		}

		objBtnPig = Root.FindChild("Bg/Body/Pig/Pig/BtnPig");
		UITrigger.Get(objBtnPig, true).onClick = OnClickBtnPig;
		txtCoins = Root.GetChildComponent<Text>("Bg/Body/Pig/Button/Coins");
	}

	public override void OnShow(object param = null)
	{
		Singleton<UIManager>.Instance.HideView(View.GuideView);
		// Flags left from a previous show are cleared before the new one is laid out.
		animator.SetBool(OUT_ANIMATION_HASH, false);
		inAni = false;
		inPig = false;

		// param must be a boxed bool because it is unboxed directly.
		isWin = (bool)param;
		needPigGuide = false;
		autoShowPig = false;
		
		// Starts from the replay button alone; the win and loss branches below enable the rest.
		objTOMAP.SetActive(false);
		objRETRY.SetActive(false);
		objDRETRY.SetActive(false);
		objREPLAY.SetActive(true);
		objNEXT.SetActive(false);
		objPig.SetActive(false);

		for (int i = 0; i < pigStarsArr.Length; i++)
		{
			pigStarsArr[i].SetActive(false);
		}

		objFireWork.SetActive(isWin);
		imgL1.SetActive(isWin);
		imgM1.SetActive(isWin);
		imgR1.SetActive(isWin);
		imgL2.SetActive(isWin);
		imgM2.SetActive(isWin);
		imgR2.SetActive(isWin);
		objFAIL.SetActive(!isWin);

		imgL2m.enabled = isWin;
		imgM2m.enabled = isWin;
		imgR2m.enabled = isWin;

		objNEXT.SetActive(isWin);

		txtCollectCoin.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(GlobalRunningData.singleCollected);

		txtLvClearCoin.text = "0";
		txtTotalCoin.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(GlobalRunningData.singleCollected);

		var state = "fail";
		if (isWin)
		{
			// The pig appears only after a win past unlock level 11 that added new stars, and the
			// pig guide takes priority over the automatic bank popup.
			if (GameData.GetInstance().GetInt("unlock_level", 1) > 11 && GlobalRunningData.newAddStarCount > 0)
			{
				inPig = true;
				txtCoins.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(PigBankModel.GetInstance().GetCurMaxNum());
				state = "winPig";
				if (GuideController.Instance.NeedShowPigGuide())
				{
					needPigGuide = true;
				}
				else if (PigBankModel.GetInstance().NeedAutoShow()) 
				{
					autoShowPig = true;
				}
			}
			else
			{
				state = "win";
			}
			
		}
		animator.Play(state);

		// && binds tighter than ||, so replay is hidden on guided levels below 4 and on level 4
		// once the unlock level has passed 4.
		if (controller.curLv < 4 && GameController.Instance.IsGuide || controller.curLv == 4 && GameData.GetInstance().GetInt("unlock_level", 1) > 4)
		{
			objREPLAY.SetActive(false);
		}

		if (isWin)
		{
			Singleton<SoundManager>.Instance.PlaySound("S28");
			int starCount = GlobalRunningData.starCount;
			// Win timeline: star sound at 1.5 s, fireworks at 2.6 s, pig and payout at 4 s;
			// starCount is captured now for use in the callbacks.
			Singleton<TimeManager>.Instance.AddOnceTimer(2.6f, false, (object[] x) =>
		    {
			    PlayFireWorkSound();
		    });

			// The sound name is built from the count, so 3 stars plays S32.
			string soundName = $"S3{starCount - 1}";
			Singleton<TimeManager>.Instance.AddOnceTimer(1.5f, false, (object[] x) =>
			{
				Singleton<SoundManager>.Instance.PlaySound(soundName);
			});
			
			Singleton<TimeManager>.Instance.AddOnceTimer(4f, false, (object[] x) =>
		    {
				if (inPig)
				{
					objPig.SetActive(true);
					UpdatePiggyState();
					// Lights only the star slots added in this play, for example slots 1 and 2 for
					// 3 stars with 2 new.
					for (int i = starCount - GlobalRunningData.newAddStarCount; i < starCount; i++)
					{
						pigStarsArr[i].SetActive(true);
					}

					// After a further 1.2 s the pig animates and then shows the guide or the bank
					// screen; clearing autoShowPig re-enables the buttons.
					Singleton<TimeManager>.Instance.AddOnceTimer(1.2f, false, (object[] y) => 
					{
						aniPig.Play("Pig7");
						if (needPigGuide)
						{
							GuideController.Instance.ShowView(11);
							GuideController.Instance.HasShownPigGuide();
						} else if (autoShowPig)
						{
							EventManager.Instance.dispatchEvent(EventName.ShowPiggyView, (int)PiggyShowFrom.INIT);
							autoShowPig = false;
						}
					});
				}
				Singleton<SoundManager>.Instance.PlaySound("N1");
				// The reward is added here, so the cost colour is refreshed against the new
				// balance.
				SingletonManager<CoinManager>.Instance.AddCoin(GlobalRunningData.levelCleared);
				txtTxtCost.color = SingletonManager<CoinManager>.Instance.GetCoin() < controller.replayCost ? Color.red : Color.white;
				SingletonManager<CoroutineManager>.Instance.StartCoroutine(IAddCoin(GlobalRunningData.levelCleared));
			});

			// Star images follow the star count and override the isWin settings above.
			imgL2.SetActive(starCount > 0);
			imgL2m.enabled = starCount > 0;
			imgM2.SetActive(starCount > 1);
			imgM2m.enabled = starCount > 1;
			imgR2.SetActive(starCount > 2);
			imgR2m.enabled = starCount > 2;

			// Every 2 s the three lights jump back to the left and slide right with staggered
			// delays.
			timer = Singleton<TimeManager>.Instance.AddRepeatTimer(2f, false, (object[] y) =>
		    {
				guangArr[0].transform.SetLocalPosX(-202f);
				guangArr[1].transform.SetLocalPosX(-245f);
				guangArr[2].transform.SetLocalPosX(-230f);

				guangArr[0].transform.DOLocalMoveX(230f, 0.67f).SetDelay(1f);
				guangArr[1].transform.DOLocalMoveX(245f, 0.67f).SetDelay(1.1f);
				guangArr[2].transform.DOLocalMoveX(230f, 0.67f).SetDelay(1.2f);
		    });
		}
		else
		{
			Singleton<SoundManager>.Instance.PlaySound(SoundName.H3);

			// A timestamp in the future is treated as no video; otherwise the cooldown runs for
			// CD_TIME seconds after it.
			lastVideoTime = GameData.GetInstance().GetLong("last_video_time", 0);
			if (lastVideoTime > TimeUtils.GetNowTimeStamp()) lastVideoTime = 0;
			if (lastVideoTime == 0 || TimeUtils.GetNowTimeStamp() - lastVideoTime > CD_TIME) inTimeCount = false;
			else inTimeCount = true;

			var coin = SingletonManager<CoinManager>.Instance.GetCoin();
			// Replay counts as affordable with a free-play item or enough coins for replayCost.
			canPay = SingletonManager<OwnManager>.Instance.GetOwn("ownitem_freeplay") > 0 || coin >= controller.replayCost;

			// Without the means to pay, the map button shows while cooling and retry otherwise;
			// with them, the countdown retry shows while cooling and retry otherwise.
			if (!canPay) {
					objTOMAP.SetActive(inTimeCount);
					objRETRY.SetActive(!inTimeCount);
					objDRETRY.SetActive(false);
			} else {
				objTOMAP.SetActive(false);
				objRETRY.SetActive(!inTimeCount);
				objDRETRY.SetActive(inTimeCount);
			}
		}

		// Runs for both outcomes, after the branch above.
		SetReplayCost(controller.replayCost);
	}

	/// <summary>
	/// Counts the level-clear figure up in 20 steps of 0.04 s, then writes the exact totals; num/20
	/// truncates, so 1010 climbs to 1000 before the final 1010 is set.
	/// </summary>
	private IEnumerator IAddCoin(int num)
	{
		int collectCoin = GlobalRunningData.singleCollected;
		int lvclearCoin = 0;
		int addTime = 0;

		int addPer = num / 20;
		while (addTime < 20)
		{
			addTime++;
			lvclearCoin += addPer;
			txtLvClearCoin.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(lvclearCoin);
			txtTotalCoin.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(collectCoin + lvclearCoin);

			yield return new WaitForSeconds(0.04f);
		}

		txtLvClearCoin.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(GlobalRunningData.levelCleared);
		txtTotalCoin.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(GlobalRunningData.singleCollected + GlobalRunningData.levelCleared);

		yield return null;
	}

	private void PlayFireWorkSound()
	{
		Singleton<SoundManager>.Instance.PlaySound("S9.2");
		Singleton<TimeManager>.Instance.AddOnceTimer(0.4f, false, (object[] x) => 
	    {
			Singleton<SoundManager>.Instance.PlaySound("S9.2");
	    });
	}

	/// <summary>
	/// Shows the cost in red when the player can't afford it, and a crossed line with the free-play
	/// count when such items are held.
	/// </summary>
	private void SetReplayCost(int num)
	{
		txtTxtCost.color = SingletonManager<CoinManager>.Instance.GetCoin() < num ? Color.red : Color.white;
		txtTxtCost.text = SingletonManager<CoinManager>.Instance.GetFormatCoin(num);

		if (SingletonManager<OwnManager>.Instance.GetOwn("ownitem_freeplay") > 0)
		{
			objLine.SetActive(true);
			txtFree.text = $"Free x {SingletonManager<OwnManager>.Instance.GetOwn("ownitem_freeplay")}";
			txtFree.gameObject.SetActive(true);
		}
		else
		{
			objLine.SetActive(false);
			txtFree.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// inAni blocks every click handler until the view hides 0.67 s later.
	/// </summary>
	public void DoAnimationOut()
	{
		inAni = true;
		animator.Play(OUT_ANIMATION);
		Singleton<TimeManager>.Instance.AddOnceTimer(0.67f, false, (object[] x) => 
		{
			Singleton<UIManager>.Instance.HideView(View.OverView);
		});
	}

	private bool inTimeCount;
	private const int CD_TIME = 300;
	private bool canPay;
	private Timer fireworksTimer;
	private bool inAni;

	/// <summary>
	/// Logs whether the click came from a win, a loss during cooldown or a plain loss, then
	/// replays.
	/// </summary>
	private void OnClickReplay(GameObject obj)
	{
		if (inAni || needPigGuide || autoShowPig) return;

		if (isWin) {
			StaticsUploader.Upload103("tripeaks_win_click", "1", string.Empty, "1");
		} else if (inTimeCount) {
			StaticsUploader.Upload103("tripeaks_fail_hit", "1", string.Empty, "1");
		} else {
			StaticsUploader.Upload103("tripeaks_fail_click", "1", string.Empty, "1");
		}

		controller.OnReplay(isWin);
	}

	private void OnClickNext(GameObject obj)
	{
		if (inAni || needPigGuide || autoShowPig) return;
		
		StaticsUploader.Upload103("tripeaks_win_click", "1", string.Empty, "2");

		controller.OnNext();
	}

	private void OnClickRetry(GameObject obj)
	{
		if (inAni || needPigGuide || autoShowPig) return;

		StaticsUploader.Upload103("tripeaks_fail_click", "1", string.Empty, "2");

		controller.OnRetry();
	}

	private void OnClickToMap(GameObject obj)
	{
		if (inAni || needPigGuide || autoShowPig) return;

		controller.OnToMap();
	}

	/// <summary>
	/// Closing after a win moves on to the next level; closing after a loss returns to the map.
	/// </summary>
	private void OnClickClose(GameObject obj) {
		if (inAni || needPigGuide || autoShowPig) return;

		if (isWin) {
			StaticsUploader.Upload103("tripeaks_win_click", "1", string.Empty, "3");
		} else if (inTimeCount) {
			StaticsUploader.Upload103("tripeaks_fail_hit", "1", string.Empty, "2");
		} else {
			StaticsUploader.Upload103("tripeaks_fail_click", "1", string.Empty, "3");
		}

		if (isWin) {
			controller.OnNext();
		} else {
			controller.OnToMap();
		}
	}

	public override void OnHide()
	{
		Singleton<SoundManager>.Instance.StopSound();
		if (timer != null)
		{
			timer.Dispose();
		}
		
		if (fireworksTimer != null)
		{
			fireworksTimer.Dispose();
		}
	}

	#region Pig

	private GameObject objPig;
	private Animator aniPig; 
	private GameObject objFull;
	private GameObject objOverFlow;
	
	private bool inPig;
	private Transform objPigStars;
	private GameObject[] pigStarsArr;
	private GameObject objBtnPig;

	private Text txtCoins;

	private bool needPigGuide;
	private bool autoShowPig;
	
	private void OnClickBtnPig(GameObject obj)
	{
		// Tapping the pig dismisses a pending guide, which releases the other buttons, and opens
		// the bank screen.
		if (needPigGuide)
		{
			needPigGuide = false;
			Singleton<UIManager>.Instance.HideView(View.GuideView);
		}
		
		GlobalRunningData.piggyShowFrom = 6;
		GlobalRunningData.piggyFullShowFrom = 4;
		EventManager.Instance.dispatchEvent(EventName.ShowPiggyView, (int)PiggyShowFrom.INIT);
	}
	
	private long lastVideoTime;
	private float passTime;
	private float leftTime;
	/// <summary>
	/// Only a loss with a running cooldown is updated; when the cooldown ends the view switches to
	/// the plain retry button.
	/// </summary>
	public override void Update(float deltaTime)
	{
		if (!isWin)
		{
			if (!inTimeCount) return;
			passTime = TimeUtils.GetNowTimeStamp() - lastVideoTime;
			leftTime = CD_TIME - passTime;
			if (leftTime <= 0)
			{
				inTimeCount = false;
				objTOMAP.SetActive(false);
				objDRETRY.SetActive(false);
				objRETRY.SetActive(true);
			}
			else if (canPay)
			{
				// Formats the remaining seconds as mm:ss, so 125 becomes 02:05, on whichever
				// countdown button is showing.
				txtDRetryText.text = string.Format("{0:00}:{1:00}", Mathf.FloorToInt(leftTime / 60), leftTime % 60);
			}
			else
			{
				txtTomapText.text = string.Format("{0:00}:{1:00}", Mathf.FloorToInt(leftTime / 60), leftTime % 60);
			}
		}
	}

	public void UpdatePiggyState()
	{
		// Does nothing unless this show included the pig; the full and overflow markers follow the
		// bank state.
		if (!inPig)
		{
			return;
		}
		Debug.Log(">>>更新猪状态");
		objOverFlow.SetActive(PigBankController.Instance.IsOverFlow());
		objFull.SetActive(PigBankController.Instance.IsFull());
		aniPig.SetBool(FULL_ANIMATION_HASH, PigBankController.Instance.IsFull());
	}

	#endregion

	public override string GetViewPath()
	{
		return "Prefab/View/OverView(Old)";
	}

	public override Layer GetLayer()
	{
		return Layer.Third;
	}
}
