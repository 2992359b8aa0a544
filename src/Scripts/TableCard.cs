/*
 * Drives one card of a card-table game on a Unity canvas: table cards are dealt in with a tween,
 * stay face down while any card in their father list still covers them, flip face up once
 * uncovered, and accept clicks only when uncovered, unlocked and inside the table border.
 * Bottom-row cards are laid out in a horizontal strip and shifted as that row changes, while
 * bonus, change and bomb table cards react to game events with count-ups, rank shifts and
 * countdowns. Eliminating a card calls DisposeF on each of its sons and MoveBack calls AddF on
 * them, so covering state spreads through the card graph. Cards share state through the GameModel
 * singleton and GlobalRunningData flags such as inFlip, inCardMove and isUndoAni. Awake must run
 * before Init, and Init subscribes to events that InitCardObj removes again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

public class TableCard : MonoBehaviour {
	private CardType cardType;
	private UITrigger trigger;
	private GameObject cardObj;
	private CardData cardData;
	public  Canvas canvas;
	private GameObject objShadow;
	
	/// <summary>
	/// Canvas sorting order from GetOrder; the shadow sits one below it, and moving cards get 100
	/// added so they draw above the table.
	/// </summary>
	private int viewOrder;
	
	/// <summary>
	/// Whether the card counts as face up; event handlers and DisposeF/AddF use it to decide
	/// whether to react or flip.
	/// </summary>
	private bool isPositive;
	/// <summary>
	/// Ids of cards still covering this one, copied from cardData.father in Init, shrunk by
	/// DisposeF and grown by AddF; an empty list means the card is uncovered.
	/// </summary>
	private List<int> curFather;
	private int curNum;
	private int curColor;

	/// <summary>
	/// Slot in the bottom row; must be set through SetBottomIndex before BottomDealTween or
	/// DoBottomMove place the card.
	/// </summary>
	private int bottomIndex;

	public bool hasShown;

	public bool isLocked;
	public int lockedId;
	public bool outside;

	public bool isMade;

	private GameObject objUp;
	private GameObject objDown;
	private RawImage imgUp;
	private RawImage imgDown;
	private GameObject objOutLine;
	private Image imgFace;
	
	private GameObject objBonus;
	private Text txtBonus;
	private Text txtMask;

	private Timer timer;
	
	private GameObject objBomb;
	private GameObject objBombBody;
	private Text txtBomb;
	private Animator aniBomb;
	private Animator aniBombTip;
	private Animator aniBombTxt;

	private GameObject objBombFire;
	
	private bool inFlip;
	
	/// <summary>
	/// Remaining bomb count, starting at cardData.bombNum; TakeBombOption events move it down or
	/// up, and at zero or below the bomb blows.
	/// </summary>
	private int curBomb;

	/// <summary>
	/// True while the card lies on the table; MoveToBottom and CrushLock clear it so the event
	/// handlers ignore cards already leaving.
	/// </summary>
	private bool inTable;

	/// <summary>
	/// Remembers that CheckBonusWithoutF already released this bonus card, so each transition of
	/// the trigger acts only once.
	/// </summary>
	private bool bonusWithoutFRelease = false;
	/// <summary>
	/// Repeating tick-sound timer for a low bomb count, disposed through BombTimerDispose before a
	/// new one is started.
	/// </summary>
	private Timer bombTipTimer;

	/// <summary>
	/// Caches child objects by name; every other method relies on these references, so Awake has to
	/// run before any Init call.
	/// </summary>
	void Awake() {
		objUp = ExtendFun.FindChild(gameObject, "Up");
		imgUp = ExtendFun.GetChildComponent<RawImage>(objUp, "Arrow");
		objDown = ExtendFun.FindChild(gameObject, "Down");
		imgDown = ExtendFun.GetChildComponent<RawImage>(objDown, "Arrow");
		
		objOutLine = ExtendFun.FindChild(gameObject, "OutLine");
		
		objBonus = ExtendFun.FindChild(gameObject, "Bonus");
		txtBonus = ExtendFun.GetChildComponent<Text>(objBonus, "Text");
		txtMask = ExtendFun.GetChildComponent<Text>(objBonus, "Mask");
		
		objBomb = ExtendFun.FindChild(gameObject, "Bomb");
		objBombBody = ExtendFun.FindChild(objBomb, "Body");
		objBombFire = ExtendFun.FindChild(objBombBody, "Fire");
		txtBomb = ExtendFun.GetChildComponent<Text>(objBombBody, "Text");
		aniBombTxt = txtBomb.GetComponent<Animator>();
		aniBomb = objBomb.GetComponent<Animator>();
		aniBombTip = ExtendFun.GetChildComponent<Animator>(objBombBody, "Tip");
		
		imgFace = ExtendFun.GetChildComponent<Image>(gameObject, "Face");
		
		trigger = gameObject.GetComponent<UITrigger>();
		canvas = gameObject.GetComponent<Canvas>();
		trigger.onClick = OnClickCard;

		cardObj = gameObject;
		objShadow = ExtendFun.FindChild(gameObject, "Shadow");
		curFather = new List<int>();
	}
	
	/// <summary>
	/// Hides every overlay and drops event listeners from an earlier Init, so a pooled card object
	/// is reused without duplicate subscriptions or leftover visuals.
	/// </summary>
	public void InitCardObj() {
		hasShown = false;
		trigger.enabled = false;
		isMade = false;
		objUp.SetActive(false);
		objDown.SetActive(false);
		objOutLine.SetActive(false);
		objBonus.SetActive(false);
		imgFace.color = Color.white;
		objBomb.SetActive(false);
		objShadow.SetActive(false);
		objBombFire.SetActive(false);
		EventSingleton<EventManager>.Instance.removeEventListener<bool>(EventName.TakeOption, OnTakeOption);
		EventSingleton<EventManager>.Instance.removeEventListener<bool>(EventName.TakeBombOption, OnTakeBombOption);
	   BombTimerDispose();
	}

	public void Reset() {
		InitCardObj();
	}

	/// <summary>
	/// Sets up a bottom-row card without CardData: isSuper picks SUPER, otherwise BONUS_BOTTOM, and
	/// the face shows the super image or the back.
	/// </summary>
	public void InitBonusBottom(GameObject _cardObj, CardInfo info, bool isSuper = false) {
		cardType = isSuper ? CardType.SUPER : CardType.BONUS_BOTTOM;
		cardObj = _cardObj;
		cardObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
		isPositive = false;
		InitCardObj();
		SetBottomImage();
		SetInfo(info);
	}

	/// <summary>
	/// Branches on type: BOTTOM cards draw a random rank and suit from CardGroup, SUPER only sets
	/// its face, and every other type becomes a dealt table card.
	/// </summary>
	public void Init(CardType _cardType, GameObject _cardObj, CardData _cardData) {
		cardType = _cardType;
		cardObj = _cardObj;
		cardData = _cardData;
		InitCardObj();
		if(cardType == CardType.BOTTOM) {
			isPositive = false;
			SetCardImage();
			SetInfo(Singleton<CardGroup>.Instance.GetRandomCard());
			objShadow.SetActive(false);
		} else if(cardType == CardType.SUPER) {
			SetImageFace(ResourceDef.CARD_FACE_SUPER);
		}else {
			inTable = true;
			objShadow.SetActive(true);

			SetImageFace(ResourceDef.CARD_FACE_BACK);
			
			// A private copy of the fathers, so removing ids later leaves cardData.father intact
			// for undo and order calculations.
			curFather.Clear();
			for(int i = 0; i < cardData.father.Count; i++) {
				curFather.Add(cardData.father[i]);
			}
			
			// Example: a card whose longest father chain is 2 deep gets order 100 - 4 = 96, with
			// its shadow at 95.
			viewOrder = GetOrder(cardData.id);
			objShadow.GetComponent<Canvas>().sortingOrder = viewOrder - 1;
			canvas.sortingOrder = viewOrder;
			
			// Order matters: CheckLocked sets isLocked before CheckTableBorder picks the alpha
			// from it, and CheckTrigger needs both flags.
			CheckLocked();
			CheckTableBorder();
			CheckTrigger();

			if(cardType == CardType.BONUS) {
				SetImageFace(ResourceDef.CARD_FACE_BONUS);
				txtBonus.text = "+" + cardData.bonusNum;
				txtMask.text = txtBonus.text;
				objBonus.SetActive(true);
				isPositive = true;
				// An uncovered bonus card is listed so CheckBonusWithoutF can release it once it
				// becomes clickable.
				if(!HasFather()) {
					Singleton<GameModel>.Instance.bonusWithoutFList.Add(this);
				}
			}else {
				if(cardType == CardType.CHANGE) {
					if(!cardData.isRandomNum) {
						SetInfo(Singleton<TableGenerator>.Instance.tableDict[cardData.id]);
					}else {
						// Integer Random.Range excludes the upper bound, giving rank 0–12 and suit
						// 0–3.
						curNum = UnityEngine.Random.Range(0, 13);
						curColor = UnityEngine.Random.Range(0, 4);	
					}
					
					if(cardData.positive) {
						// Even suit indices get the black tint and odd ones the red tint.
						imgUp.color = curColor % 2 == 0 ? Singleton<GameModel>.Instance.blackChangeColor : Singleton<GameModel>.Instance.redChangeColor;
						imgDown.color = curColor % 2 == 0 ? Singleton<GameModel>.Instance.blackChangeColor : Singleton<GameModel>.Instance.redChangeColor;
						objOutLine.SetActive(true);
						// changeType true shows the up arrow, false shows the down arrow.
						objUp.SetActive(cardData.changeType);
						objDown.SetActive(!cardData.changeType);
						SetImageFace(ResourceDef.RES_CARD_PATH + GetSpritePath());

					} 
				}else {
					SetInfo(Singleton<TableGenerator>.Instance.tableDict[cardData.id]);
					if(cardData.positive) {
						SetImageFace(ResourceDef.RES_CARD_PATH + GetSpritePath());
					}
				}

				if(cardData.isBomb) {
					curBomb = cardData.bombNum;
					if(cardData.positive) {
						objBomb.SetActive(true);
						txtBomb.text = cardData.bombNum.ToString();
					}
						
				}
				
				// A card with no fathers counts as face up even when cardData.positive is false.
				isPositive = cardData.positive || !HasFather();

				if(cardData.cardType == CardType.CHANGE) {
					EventSingleton<EventManager>.Instance.addEventListener<bool>(EventName.TakeOption, OnTakeOption);
				}

				if(cardData.isBomb) {
					EventSingleton<EventManager>.Instance.addEventListener<bool>(EventName.TakeBombOption, OnTakeBombOption);
				}
			}
			
			// The card starts above the table, turned 88 degrees on X and Y so it is nearly
			// edge-on, and the tween brings it into place.
			cardObj.transform.localPosition = new Vector3(0, 640, 0);
			cardObj.transform.eulerAngles = new Vector3(88, 88, cardData.cardRot);
			// Each card waits dealOrder * 0.1 s, so dealOrder 5 starts 0.5 s after dealOrder 0.
			GlobalRunningData.tweenManager.TweenDealCard(cardObj.transform, cardData.cardPos, cardData.cardRot, cardData.dealOrder * 0.1f, () => {
				// Stops the deal sound for the last four cards; once maxDealOrder is reset to -1
				// below, later callbacks skip this.
				if(cardData.dealOrder >= Singleton<GameModel>.Instance.maxDealOrder - 3 && Singleton<GameModel>.Instance.maxDealOrder != -1) {
					Singleton<SoundManager>.Instance.StopSound();
				}
				if(cardData.dealOrder == Singleton<GameModel>.Instance.maxDealOrder) {
					Debug.Log(">>>发牌第一阶段结束");
					Singleton<GameModel>.Instance.maxDealOrder = -1;
					EventSingleton<EventManager>.Instance.dispatchEvent(EventName.DealCoverFinish);
				}
			});			
		}
	}
	
	public void SetInfo(CardInfo info) {
		curNum = info.num;
		curColor = info.color;
	}

	public void SetBottomIndex(int index) {
		bottomIndex = index;
	}
	
	/// <summary>
	/// Starts at the deck spot (420, -134) and slides left to its slot; only the last 23 slots are
	/// shown. Example: bottomNum 30 and bottomIndex 27 give index 2, so posX = 262 - 40 = 222, and
	/// slots 0–6 stay hidden.
	/// </summary>
	public void BottomDealTween() {
		cardObj.transform.localPosition = new Vector3(420, -134, 0);
		cardObj.transform.eulerAngles = new Vector3(88, 88, 0);
		bool showBottom = bottomIndex - Singleton<GameModel>.Instance.levelData.bottomNum >= -23;
		cardObj.SetActive(showBottom);
		int index = Singleton<GameModel>.Instance.levelData.bottomNum - 1 - bottomIndex;
		int posX = 262 - 20 * index;
		GlobalRunningData.tweenManager.TweenDealBottomCard(cardObj.transform, posX, bottomIndex * 0.04f, () => {
			if(bottomIndex == Singleton<GameModel>.Instance.levelData.bottomNum - 1) {
				EventSingleton<EventManager>.Instance.dispatchEvent(EventName.BottomDealFinish);
			}
		});
	}

	/// <summary>
	/// The first callback switches to the real face partway through the tween (SUPER keeps its own
	/// face); the second hides the card and announces SupplyOver.
	/// </summary>
	public void DoSupplyTween() {
		Debug.Log(">>>DOSUPPLY");
		hasShown = true;
		GlobalRunningData.tweenManager.TweenSupplyCard(cardObj.transform, () => {
			if(cardType != CardType.SUPER) {
				SetImageFace(ResourceDef.RES_CARD_PATH + GetSpritePath());
			}
		}, () => {
			cardObj.SetActive(false);
			EventSingleton<EventManager>.Instance.dispatchEvent(EventName.SupplyOver);
		});
	}

	/// <summary>
	/// Reactivates the card and draws it above its siblings; isUndoAni stays true until the tween
	/// ends, and BOTTOM cards turn back to the card back.
	/// </summary>
	public void DoUndoSupplyTween() {
		cardObj.SetActive(true);
		cardObj.transform.SetAsLastSibling();
		GlobalRunningData.isUndoAni = true;
		GlobalRunningData.tweenManager.TweenUndoSupplyCard(cardObj.transform, () => {
			if(cardType == CardType.BOTTOM) {
				SetImageFace(ResourceDef.CARD_FACE_BACK);
			}
		}, () => {
			GlobalRunningData.isUndoAni = false;
		});
	}

	/// <summary>
	/// Same layout formula as BottomDealTween, but measured against the current bottomList length
	/// so the strip shifts 20 units per slot when that list changes.
	/// </summary>
	public void DoBottomMove(bool isRight) { 
		bool showBottom = bottomIndex - Singleton<GameModel>.Instance.bottomList.Count >= -23;
		cardObj.SetActive(showBottom);
		int index = Singleton<GameModel>.Instance.bottomList.Count - 1 - bottomIndex;
		int posX = 262 - 20 * index;
		cardObj.transform.DOLocalMoveX(posX, 0.15f);
	}
	
	public void SetObjVisable(bool show) {
		cardObj.SetActive(show);
	}

	/// <summary>
	/// Each level of covering depth lowers the order by 2, leaving one free order for the shadow
	/// below each card.
	/// </summary>
	private int GetOrder(int i) {
		int fatherAddNum = 2 * GetFatherCount(i);
		return 100 - fatherAddNum;
	}

	/// <summary>
	/// Recursive depth of the longest father chain. Example: card 0 has no fathers, card 1 has
	/// father 0, card 3 has father 1, which gives 0, 1 and 2.
	/// </summary>
	private int GetFatherCount(int i) {
		CardData info = Singleton<GameModel>.Instance.levelData.cardArr[i];
		if(ExtendFun.IsListNullOrEmpty<int>(info.father)) {
			return 0;
		}
		int max = 0;
		int value = 0;
		for(int j = 0; j < info.father.Count; j++) {
			value = GetFatherCount(info.father[j]);
			if(value > max) {
				max = value;
			}
		}
		return 1 + max;
	}
	
	private bool HasFather() {
		return curFather.Count > 0;
	}
	
	private void SetImageFace(string path) {
		imgFace.sprite = ResourceManager.LoadSprite(path, true);
	}
	
	private void SetBottomImage() {
		if(cardType == CardType.SUPER) {
			SetImageFace(ResourceDef.CARD_FACE_SUPER);
		}else {
			SetImageFace(ResourceDef.CARD_FACE_BACK);
		}
	}

	/// <summary>
	/// Bonus cards and cards already face up in the data keep the face set in Init. With isFirst,
	/// the flip waits dealOrder * 0.03 s and plays a sound, so opening flips ripple across the
	/// table.
	/// </summary>
	public void SetCardImage(bool isFirst = false) {
		if(cardType == CardType.BONUS || (cardData != null && cardData.positive)) {
			return;
		}
		if(cardType == CardType.SUPER) {
			SetImageFace(ResourceDef.CARD_FACE_SUPER);
			return;
		} 
		if(isPositive) {
			if(isFirst) {
				Singleton<TimeManager>.Instance.AddOnceTimer(cardData.dealOrder * 0.03f, false, x => {
					Singleton<SoundManager>.Instance.PlaySound("S20");
					DoFilp();
				});
			}else {
				DoFilp();
			}
		}else {
			SetImageFace(ResourceDef.CARD_FACE_BACK);
		}
	}
	
	/// <summary>
	/// Turns the card edge-on (Y = 90) in 0.2 s, swaps face and overlays while it is invisible,
	/// then turns it back; back = true shows the back and hides the overlays.
	/// GlobalRunningData.inFlip marks the flip for other code.
	/// </summary>
	private void DoFilp(bool back = false) {
		GlobalRunningData.inFlip = true;
		inFlip = true;
		cardObj.transform.DORotate(new Vector3(0, 90, cardData.cardRot), 0.2f, RotateMode.Fast).OnComplete(() => {
			inFlip = false;
			GlobalRunningData.inFlip = false;
			if(cardData.cardType == CardType.BONUS) {
				objBonus.SetActive(true);
			}
			if(cardData.cardType == CardType.CHANGE) {
				imgUp.color = curColor % 2 == 0 ? Singleton<GameModel>.Instance.blackChangeColor : Singleton<GameModel>.Instance.redChangeColor;
				imgDown.color = curColor % 2 == 0 ? Singleton<GameModel>.Instance.blackChangeColor : Singleton<GameModel>.Instance.redChangeColor;
				objOutLine.SetActive(!back);
				objUp.SetActive(cardData.changeType && !back);
				objDown.SetActive(!cardData.changeType && !back);
			}
			// A bomb card flipped face down, or any card without a bomb, loses its bomb overlay
			// and tick timer.
			if(cardData.isBomb && !back) {
				objBomb.SetActive(true);
			}else {
				objBomb.SetActive(false);
				BombTimerDispose();
			}
			txtBomb.text = curBomb.ToString();
			SetImageFace(back ? ResourceDef.CARD_FACE_BACK : ResourceDef.RES_CARD_PATH + GetSpritePath());

			cardObj.transform.DORotate(new Vector3(0, 0, cardData.cardRot), 0.2f, RotateMode.Fast);
		});
	}
	
	/// <summary>
	/// Builds the sprite name from rank and suit, for example rank 5 with suit 2 gives "card_5"
	/// followed by CardColorChar[2].
	/// </summary>
	public string GetSpritePath() {
		if(cardType == CardType.BONUS) {
			return "bonus";
		}else {
			return string.Format("card_{0}{1}", curNum, GameConstants.CardColorChar[curColor]);
		}
	}
	
	public int GetNum() {
		return curNum;
	}
	
	public int GetColor() {
		return curColor;
	}

	public bool GetTrigger() {
		return trigger.enabled;
	}

	public GameObject GetObj() {
		return cardObj;
	}
	
	/// <summary>
	/// Bottom-row cards built through InitBonusBottom have no CardData, so they report -1.
	/// </summary>
	public int GetID() {
		if(cardData == null) {
			return -1;
		}
		return cardData.id;
	}

	public CardType GetCardType() {
		return cardType;
	}

	public void SetSuper() {
		cardType = CardType.SUPER;
	}
	
	public float GetPosX() {
		if(cardData == null) {
			return -1f;
		}
		return cardData.cardPos.x;
	}

	public Image GetFace() {
		return imgFace;
	}
	
	/// <summary>
	/// Releases every son before announcing the elimination; a son bonus card left without fathers
	/// moves and eliminates itself in turn through DisposeF.
	/// </summary>
	public void OnEliminate() {
		if(cardData == null) {
			return;
		}
		for(int i = 0; i < cardData.son.Count; i++) {
			Singleton<GameModel>.Instance.tableList[cardData.son[i]].DisposeF(cardData.id);
		}
		EventSingleton<EventManager>.Instance.dispatchEvent(EventName.EliminateCard, cardData.id);
	}

	/// <summary>
	/// Pulses the card once per bonus point, 0.2 s apart, counting the label down; bonusNum 3 shows
	/// +2, +1, +0, then the card is hidden.
	/// </summary>
	IEnumerator BonusCardTween() {
		for(int i = 0; i < cardData.bonusNum; i++) {
			cardObj.transform.DOScale(1.5f * Vector3.one, 0.1f).OnComplete(() => {
				Singleton<SoundManager>.Instance.PlaySound("S21");
				txtBonus.text = "+" + (cardData.bonusNum - i - 1);
				txtMask.text = txtBonus.text;
				EventSingleton<GameController>.Instance.OnAddBonusCard(i, cardData.id, cardData.bonusNum);
				cardObj.transform.DOScale(1.3f * Vector3.one, 0.1f);	
			});
			yield return new WaitForSeconds(0.2f);
		}
		cardObj.SetActive(false);
		yield return null;
	}

	/// <summary>
	/// Adding 100 to the order lifts the card above the table; inCardMove counts cards in flight
	/// and drops again when the tween completes.
	/// </summary>
	public void CrushLock(UnLockData lockData, Vector3 des) {
		Debug.Log(">>>撞击路线");
		inTable = false;
		canvas.sortingOrder = 100 + viewOrder;
		GlobalRunningData.inCardMove++;
		if(cardData.cardType == CardType.CHANGE) {
			objUp.SetActive(false);
			objDown.SetActive(false);
			objOutLine.SetActive(false);
		}
		if(cardData.isBomb) {
			objBomb.SetActive(false);
			Debug.Log(">>>移除了");
			EventSingleton<EventManager>.Instance.removeEventListener<bool>(EventName.TakeBombOption, OnTakeBombOption);
			BombTimerDispose();
		}

		objShadow.SetActive(false);
		trigger.enabled = false;
		GlobalRunningData.hasSupply = false;
		GlobalRunningData.tweenManager.TweenCrushLock(cardObj.transform, lockData, des, () => {
			GlobalRunningData.inCardMove--;
			cardObj.SetActive(false);
			objShadow.SetActive(true);
			EventSingleton<GameController>.Instance.OnEniminateMoveOver(ResourceDef.RES_CARD_PATH + GetSpritePath());
		});
		
	}
	
	/// <summary>
	/// A bonus card arriving while another bonus animation runs is queued in bonusCallQueue instead
	/// of starting.
	/// </summary>
	public void MoveToBottom(Vector3 des) {
		inTable = false;
		Debug.Log(">>>MoveToBottom");
		if(cardData.cardType == CardType.BONUS) {
			if(GlobalRunningData.isInBonusAni) {
				Singleton<GameModel>.Instance.bonusCallQueue.Enqueue(() => { MoveToBottom(des); });
				return;
			}else {
				GlobalRunningData.isInAni = true;
				GlobalRunningData.isInBonusAni = true;
				// Tilt scales with horizontal offset: a card 200 units right of the table origin
				// tilts 10 degrees, then settles back to 0.
				float eulerZ = (cardObj.transform.localPosition.x + GlobalRunningData.tableX) / 20f;
				cardObj.transform.DOLocalRotate(new Vector3(0, 0, eulerZ), 0.25f, RotateMode.Fast).OnComplete(() => {
					cardObj.transform.DOLocalRotate(Vector3.zero, 0.25f, RotateMode.Fast);
				});
				cardObj.transform.DOMove(GlobalRunningData.screenCenter, 0.5f);
				cardObj.transform.DOScale(1.3f * Vector3.one, 0.5f).OnComplete(() => {
					StartCoroutine(BonusCardTween());
				});
			}
		}else {
			GlobalRunningData.inCardMove++;
			if(cardData.cardType == CardType.CHANGE) {
				objUp.SetActive(false);
				objDown.SetActive(false);
				objOutLine.SetActive(false);
			}
			if(cardData.isBomb) {
				objBomb.SetActive(false);
				Debug.Log(">>>移除了");
				EventSingleton<EventManager>.Instance.removeEventListener<bool>(EventName.TakeBombOption, OnTakeBombOption);
				BombTimerDispose();
			}

			objShadow.SetActive(false);
			trigger.enabled = false;
			GlobalRunningData.hasSupply = false;
			GlobalRunningData.tweenManager.TweenEliminate(cardObj.transform, des, () => {
				GlobalRunningData.inCardMove--;
				cardObj.SetActive(false);
				objShadow.SetActive(true);
				EventSingleton<GameController>.Instance.OnEniminateMoveOver(ResourceDef.RES_CARD_PATH + GetSpritePath());
			});
		}
		// The queued bonus path returns earlier, so its order is raised only when the queued call
		// runs.
		canvas.sortingOrder = 100 + viewOrder;
	}

	public void Trembling() {
		Singleton<SoundManager>.Instance.PlaySound("S22");
		Singleton<SoundManager>.Instance.PlaySound("S23");
		GlobalRunningData.tweenManager.TweenTrembling(cardObj.transform, cardData.cardRot);
	}

	/// <summary>
	/// A bonus card left with no fathers moves to the supply and eliminates itself; other cards
	/// update clickability and flip face up once uncovered, but never flip down here.
	/// </summary>
	public void DisposeF(int id) {
		if(curFather.Contains(id)) {
			curFather.Remove(id);
		}
		if(cardData.cardType == CardType.BONUS) {
			if(!HasFather()) {
				MoveToBottom(GlobalRunningData.supplyPos);
				OnEliminate();
			}
		}else {
			// Same rule as CheckTrigger, applied after the father was removed.
			trigger.enabled = !HasFather() && !isLocked && !outside;
			if(isPositive) {
				return;
			}
			isPositive = !HasFather();
			SetCardImage();
		}
	}
	
	/// <summary>
	/// Reverses DisposeF during undo: a bonus card goes back to the table when its first father
	/// returns, and other cards lose clickability and flip face down unless the data marks them
	/// face up.
	/// </summary>
	public void AddF(int id) {
		curFather.Add(id);
		if(cardData.cardType == CardType.BONUS) {
			if(curFather.Count == 1) {
				BonusBack();
			}
		}else {
			trigger.enabled = false;
			if(cardData.positive) {
				return;
			}
			if(isPositive) {
				isPositive = false;
				
				DoFilp(true);
			}
			
		}
	}

	/// <summary>
	/// Restores the full bonus label and scale, returns the card to the table, and reports bonusNum
	/// through ReduceCard.
	/// </summary>
	private void BonusBack() {
		txtBonus.text = "+" + cardData.bonusNum;
		txtMask.text = txtBonus.text;
		cardObj.transform.localScale = Vector3.one;
		MoveBack();
		EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ReduceCard, cardData.bonusNum);
	}
	
	/// <summary>
	/// Undo of an elimination: restores overlays and the bomb listener, returns the card to its
	/// table position, then calls AddF on every son so they are covered again.
	/// </summary>
	public void MoveBack() {
		inTable = true;
		GlobalRunningData.isUndoAni = true;
		ExtendFun.SetRotationZ(cardObj.transform, cardData.cardRot);
		if(cardData.cardType == CardType.CHANGE) {
			objUp.SetActive(cardData.changeType);
			objDown.SetActive(!cardData.changeType);
			objOutLine.SetActive(true);
		}
		if(cardData.isBomb) {
			objBomb.SetActive(true);
			Debug.Log(">>>添加了");
			EventSingleton<EventManager>.Instance.addEventListener<bool>(EventName.TakeBombOption, OnTakeBombOption);
			Debug.Log(">>>Active:" + objBomb.activeInHierarchy);
			Debug.Log(">>>curBomb:" + curBomb);
			// Restarts the bomb warning 0.05 s later. subNum = clamp(curBomb, 0, 4) / 2, so counts
			// 1, 2–3 and 4+ give 0, 1 and 2; counts below 4 tick every (subNum + 2) / 3 s, for
			// example 0.67 s at count 1.
			Singleton<TimeManager>.Instance.AddOnceTimer(0.05f, false, x => {
				int subNum = Mathf.Clamp(curBomb, 0, 4) / 2;
				if(curBomb < 4) {
					bombTipTimer = Singleton<TimeManager>.Instance.AddRepeatTimer((subNum + 2) / 3f, false, y => {
						Singleton<SoundManager>.Instance.PlaySound("Z4");
					});
				} 
				aniBombTip.Play(string.Format("BombRed{0}", subNum));
				
				if(curBomb == 1) {
					aniBomb.Play("Bomb");
				}else {
					aniBomb.Play("BombIdle");
				}
			});
		}
		cardObj.SetActive(true);
		Vector3 des = new Vector3(cardData.cardPos.x, cardData.cardPos.y, 0);
		if(cardData.cardType != CardType.BONUS) {
			trigger.enabled = true;
		}
		// The order drops back to viewOrder only after the move, so the card stays drawn above the
		// table while flying.
		cardObj.transform.DOLocalMove(des, 0.5f).OnComplete(() => {
			GlobalRunningData.isUndoAni = false;
			canvas.sortingOrder = viewOrder;
		});
		for(int i = 0; i < cardData.son.Count; i++) {
			Singleton<GameModel>.Instance.tableList[cardData.son[i]].AddF(cardData.id);
		}
	}
	
	private void OnClickCard(GameObject obj) {
		EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ClickTableCard, cardData.id);
	}
	
	/// <summary>
	/// Only face-up CHANGE cards on the table, other than the one just clicked, react while in
	/// game.
	/// </summary>
	private void OnTakeOption(bool isTake) {
		if(EventSingleton<GameController>.Instance.state != GameState.InGame) {
			return;
		}
		if(!isPositive || !inTable) {
			return;
		}
		if(cardData.id == GlobalRunningData.clickId) {
			return;
		}
		if(cardType != CardType.CHANGE) {
			return;
		}
		
		// Steps up when changeType equals isTake, otherwise down. Ranks wrap: 12 + 1 gives (13 +
		// 13) % 13 = 0, and 0 - 1 gives 12.
		bool changeOne = !(cardData.changeType ^ isTake);
		int addNum = changeOne ? 1 : -1;
		curNum = (13 + (curNum + addNum)) % 13;
		
		// During a flip only the number changes; the flip completion draws the face from
		// GetSpritePath with the new rank.
		if(inFlip) {
			return;
		}
		if(isPositive) {
			SetImageFace(ResourceDef.RES_CARD_PATH + GetSpritePath());
		}
	}

	/// <summary>
	/// Counts the bomb down on a take and up on an undo, but only for clickable or data-face-up
	/// cards on the table.
	/// </summary>
	private void OnTakeBombOption(bool isTake) {
		if(EventSingleton<GameController>.Instance.state != GameState.InGame) {
			return;
		}
		if(!isPositive || !inTable) {
			return;
		}
		if(cardData.id == GlobalRunningData.clickId) {
			return;
		}
		
		if(trigger.enabled || cardData.positive) {
			if(isTake) {
				curBomb--;
				Singleton<SoundManager>.Instance.PlaySound("Z3");
				aniBombTxt.Play("BombTxt");
				// The label changes 0.17 s later to line up with the text animation.
				Singleton<TimeManager>.Instance.AddOnceTimer(0.17f, false, x => {
					txtBomb.text = curBomb.ToString();
				});
				objBombFire.SetActive(true);
				// Fire stays lit only while the count is 3 or less; above that it goes out after
				// 0.8 s if the count is still above 3.
				if(curBomb > 3) {
					Singleton<TimeManager>.Instance.AddOnceTimer(0.8f, false, x => {
						if(curBomb > 3) {
							objBombFire.SetActive(false);
						}
					});
				}
			}else {
				curBomb++;
				txtBomb.text = curBomb.ToString();
				objBombFire.SetActive(curBomb <= 3);
			}
			// The old tick timer is disposed before a new one starts, so only one tick sound runs
			// per card.
			BombTimerDispose();
			int subNum = Mathf.Clamp(curBomb, 0, 4) / 2;
			if(curBomb < 4) {
				bombTipTimer = Singleton<TimeManager>.Instance.AddRepeatTimer((subNum + 2) / 3f, false, x => {
					Singleton<SoundManager>.Instance.PlaySound("Z4");
				});
			}
			aniBombTip.Play(string.Format("BombRed{0}", subNum));
			
			if(curBomb == 1) {
				aniBomb.Play("Bomb");
			}else {
				aniBomb.Play("BombIdle");
			}

			// At zero or below the card announces BombBlow and plays its explosion.
			if(curBomb <= 0) {
				EventSingleton<EventManager>.Instance.dispatchEvent(EventName.BombBlow, cardData.id);
				DoBombAnimation();
			}
		}
	}

	/// <summary>
	/// LockController decides from the x position; a locked card shows at half alpha without a
	/// shadow.
	/// </summary>
	public void CheckLocked() {
		isLocked = EventSingleton<LockController>.Instance.CheckLocked(cardData.cardPos.x, out lockedId);
		float alpha = isLocked ? 0.5f : 1f;
		imgFace.color = new Color(1, 1, 1, alpha);
		objShadow.SetActive(!isLocked);
	}
	
	/// <summary>
	/// Extends CheckLocked: an unlocked card outside the border drops to 0.2 alpha, and one inside
	/// fades to full over 0.5 s; clickability is recomputed afterwards.
	/// </summary>
	public void CheckLock() {
		CheckLocked();
		if(!isLocked) {
			if(outside) {
				imgFace.color = new Color(1, 1, 1, 0.2f);
				objShadow.SetActive(false);
			}else {
				imgFace.DOFade(1, 0.5f);
				objShadow.SetActive(true);
			}
		}else {
			imgFace.color = new Color(1, 1, 1, 0.5f);
			objShadow.SetActive(false);
		}
		CheckTrigger();
	}

	/// <summary>
	/// Clickable only when no father covers the card, it is not locked, and it lies inside the
	/// table border.
	/// </summary>
	private void CheckTrigger() {
		trigger.enabled = !HasFather() && !isLocked && !outside;
	}

	/// <summary>
	/// A card right of tableBorder shows at 0.2 alpha and raises GameModel.hasOutside; an inside
	/// card uses half alpha if locked.
	/// </summary>
	public void CheckTableBorder() {
		if(cardData.cardPos.x > Singleton<GameModel>.Instance.tableBorder) {
			imgFace.color = new Color(1, 1, 1, 0.2f);
			outside = true;
			Singleton<GameModel>.Instance.hasOutside = true;
		}else {
			imgFace.color = isLocked ? new Color(1, 1, 1, 0.5f) : Color.white;
			outside = false;
		}
	}

	/// <summary>
	/// Acts only when the card crosses the border, fading over 1 s, and then recomputes
	/// clickability.
	/// </summary>
	public void ChangeTableBorder() {
		if(outside) {
			if(cardData.cardPos.x > Singleton<GameModel>.Instance.tableBorder) {
				return;
			}
			float fadeVal = isLocked ? 0.5f : 1;
			imgFace.DOFade(fadeVal, 1f);
			outside = false;
		}else {
			if(cardData.cardPos.x <= Singleton<GameModel>.Instance.tableBorder) {
				return;
			}
			imgFace.DOFade(0.2f, 1f);
			outside = true;
		}
		CheckTrigger();
	}

	/// <summary>
	/// Releases a father-less bonus card the first time it becomes clickable, and puts it back on
	/// the table and into GameModel when it stops being clickable.
	/// </summary>
	public void CheckBonusWithoutF() {
		if(!bonusWithoutFRelease && trigger.enabled) {
			bonusWithoutFRelease = true;
			MoveToBottom(GlobalRunningData.supplyPos);
			OnEliminate();
		}else if(bonusWithoutFRelease && !trigger.enabled) {
			bonusWithoutFRelease = false;
			BonusBack();
			trigger.enabled = false;
			Singleton<GameModel>.Instance.AddTableCard(cardData.id, true);
		}
	}
  
	/// <summary>
	/// Example: index 2 falls in 0.55 - 0.1 = 0.45 s after a delay of 2 * 0.95 / 2 = 0.95 s; index
	/// 8 falls in 0.3 s after 2 + 3 * 0.3 = 2.9 s. The final callback fires for order 0 or index
	/// 22.
	/// </summary>
	public void DoOverTween(int index, int order, CallBack coinAdd, CallBack callback) {
		objShadow.SetActive(false);
		float fallTime = index > 5 ? 0.3f : (0.55f - 0.05f * index);
		float delay = index > 5 ? 2f + (index - 5) * 0.3f : index * (0.5f + fallTime) / 2f;
		Singleton<TimeManager>.Instance.AddOnceTimer(delay, false, x => {
			coinAdd.Invoke();
		});
		
		gameObject.transform.DOLocalMoveY(140f, fallTime).SetDelay(delay).OnComplete(() => {
			imgFace.DOFade(0, fallTime).OnComplete(() => {
				gameObject.SetActive(false);
				imgFace.color = Color.white;
				objShadow.SetActive(true);
				if(order == 0 || index == 22) {
					callback.Invoke();
				}
			});	
		});
	}
	
	/// <summary>
	/// Gives the current rank and suit back to CardGroup before taking the card assigned for num,
	/// so the group's pool is not drained.
	/// </summary>
	public void BottomMade(int num) {
		isMade = true;
		Singleton<CardGroup>.Instance.ReturnCard(curNum, curColor);
		SetInfo(Singleton<CardGroup>.Instance.GetAssignNum(num));
	}

	public void DoCannotEliminate() {
		Singleton<SoundManager>.Instance.PlaySound("U5");
		cardObj.transform.DOScale(0.9f * Vector3.one, 0.1f).OnComplete(() => {
			cardObj.transform.DOScale(Vector3.one, 0.1f);
		});
	}

	/// <summary>
	/// Cards right of the visible screen by more than 200 units stay put; the others fly outward
	/// from the table center.
	/// </summary>
	public void DoEndGameAni() {
		Debug.Log(">>>移除了4");
		EventSingleton<EventManager>.Instance.removeEventListener<bool>(EventName.TakeBombOption, OnTakeBombOption);
		float tableX = -GlobalRunningData.tableX;
		BombTimerDispose();
		if(cardData.cardType == CardType.CHANGE) {
			objOutLine.SetActive(false);
			objUp.SetActive(false);
			objDown.SetActive(false);
		}
		if(cardData.isBomb) {
			objBomb.SetActive(false);
		}
		if(cardData.cardPos.x > GlobalRunningData.screenWidth * 0.5f + tableX + 200f) {
			return;
		}
		float dirX = cardData.cardPos.x;
		float dirY = cardData.cardPos.y;
		float x, y;
		float curX = dirX - tableX;
		// A card exactly at the center has no direction, so it flies straight up to 1500.
		if(Mathf.Approximately(curX, 0) && Mathf.Approximately(dirY, 0)) {
			x = 0;
			y = 1500f;
		}else {
			// Scales the offset to length sqrt(2,000,000) ≈ 1414. Example: offset (300, 400) has
			// sqrDis 250000, so param = sqrt(8) ≈ 2.83 and the card flies to about (849, 1131)
			// from the center.
			float sqrDis = Mathf.Pow(curX, 2) + Mathf.Pow(dirY, 2);
			float param = Mathf.Sqrt(2000000f / sqrDis);
			x = tableX + curX * param;
			y = dirY * param;
		}
		
		
		Vector3 rotDir = dirX > tableX ? new Vector3(-90f, -360f, -225f) 
			: new Vector3(90f, 360f, 180f);
		
		// Flight lasts 1–3 s, and the face turns to the back after 2/15 of it, for example 0.2 s
		// into a 1.5 s flight; bonus cards keep their face.
		float flyTime = UnityEngine.Random.Range(1f, 3f);
		float delay = flyTime * 2f / 15f;
		Debug.Log(">>>FLYTIME:" + flyTime);
		transform.DOLocalMove(new Vector3(x, y, 0), flyTime);
		transform.DOLocalRotate(rotDir, flyTime, RotateMode.FastBeyond360);
		if(cardData.cardType == CardType.BONUS) {
			return;
		}
		Singleton<TimeManager>.Instance.AddOnceTimer(delay, false, args => {
			SetImageFace(ResourceDef.CARD_FACE_BACK);
		});
	}

	/// <summary>
	/// The bomb grows to 2x while flying to screen center, pops to 2.2x and shrinks to nothing,
	/// then gets its scale and local position (26, -64) back so it can be shown again.
	/// </summary>
	private void DoBombAnimation() {
		objShadow.SetActive(false);

		if(cardData.cardType == CardType.CHANGE) {
			objOutLine.SetActive(false);
			objUp.SetActive(false);
			objDown.SetActive(false);
		}
		Debug.Log(">>>移除了");
		EventSingleton<EventManager>.Instance.removeEventListener<bool>(EventName.TakeBombOption, OnTakeBombOption);
		BombTimerDispose();
		imgFace.DOFade(0, 1f);
		objBomb.transform.DOScale(2.0f * Vector3.one, 1f).OnComplete(() => {
			objBomb.transform.DOScale(2.2f * Vector3.one, 0.1f).OnComplete(() => {
				objBomb.transform.DOScale(Vector3.zero, 0.1f).OnComplete(() => {
					objBomb.SetActive(false);
					objBomb.transform.localScale = Vector3.one;
					objBomb.transform.localPosition = new Vector3(26f, -64f, 0);
				});
			});
		});
		// Rotating the body to 360 - cardRot cancels the card's own tilt, so the bomb ends
		// upright.
		objBombBody.transform.DOLocalRotate(new Vector3(0, 0, 360 - cardData.cardRot), 1f, RotateMode.FastBeyond360);
		objBomb.transform.DOMove(GlobalRunningData.screenCenter, 1f);
	}

	private void BombTimerDispose() {
		if(bombTipTimer != null) {
			bombTipTimer.Dispose();
		}
	}
}
