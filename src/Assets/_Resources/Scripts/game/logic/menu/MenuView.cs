/*
 * Drives the pause/settings menu. OnInit finds each button under Root, wires its click handler and
 * loads the on/off sprites once. OnShow takes the caller's index, sets the quit label from it, and
 * refreshes the three toggles from SoundManager and GameData. The settings button plays an
 * Animator transition and locks the toggles until a 1.1 s timer clears inChangeAni. Each toggle
 * changes its stored setting first, switches the Animator off, then shows the new state through a
 * short scale tween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MenuView : UIBase {

    /// <summary>
    /// 菜单从哪里打开 (OnShow 的参数; 地图传 0, 局内传 1): 章节页的设置按钮
    /// </summary>
    public enum MenuType {
        MENU_SETTING = 2,
    }

    private const string QuitAppTitle = "Quit the game?";
    private const string QuitAppContent = "Are you sure you want to \nquit the game?";
    private const string QuitGameTitle = "Quit the level?";
    private const string QuitGameContent = "Are you sure you want to \nquit the level?";
    private const string EMAIL_ADRESS = "feedback@solitaire.example";
    private const string EMAIL_TITLE = "Solitaire Tripeaks Feedback";

    private GameObject btnMask;

    private GameObject objBtnShop;

    private GameObject objBtnQuit;
    private GameObject objBtnSetting;
    private GameObject objBtnClose;
    private GameObject objBtnPrivacy;
    private GameObject objBtnContact;

    private Text txtText;

    private GameObject objBtnMusic;
    private GameObject objBtnNotifiy;
    private GameObject objBtnSound;

    private Text soundTxt;
    private Text musicTxt;
    private Text notifyTxt;
    
    private Sprite OffSprite;
    private Sprite OnSprite;

    private Animator animator;

    private bool inChangeAni;

    private int fromIndex;

    public override void OnInit() {
        base.OnInit();

        btnMask = Root.FindChild("BtnMask");
        // The background mask and the close button both go to OnClickClose, so tapping outside the
        // panel closes it too.
        UITrigger.Get(btnMask, false).onClick = OnClickClose;

        objBtnShop = Root.FindChild("Buttons/BtnShop");
        UITrigger.Get(objBtnShop).onClick = OnClickBtnShop;

        objBtnQuit = Root.FindChild("Buttons/BtnQuit");
        UITrigger.Get(objBtnQuit).onClick = OnClickBtnQuit;

        objBtnSetting = Root.FindChild("Buttons/BtnSetting");
        UITrigger.Get(objBtnSetting).onClick = OnClickBtnSetting;

        objBtnPrivacy = Root.FindChild("Buttons/BtnPrivacy");
        UITrigger.Get(objBtnPrivacy).onClick = OnClickBtnPrivacy;
        objBtnContact = Root.FindChild("Buttons/BtnContact");
        UITrigger.Get(objBtnContact).onClick = OnClickBtnContact;

        this.animator = Root.GetComponent<Animator>();

        objBtnMusic = Root.FindChild("SettingPage/Buttons/BtnMusic");
        UITrigger.Get(objBtnMusic, false).onClick = OnClickBtnMusic;

        objBtnNotifiy = Root.FindChild("SettingPage/Buttons/BtnNotifiy");
        UITrigger.Get(objBtnNotifiy, false).onClick = OnClickBtnNotifiy;

        objBtnSound = Root.FindChild("SettingPage/Buttons/BtnSound");
        UITrigger.Get(objBtnSound, false).onClick = OnClickBtnSound;

        objBtnClose = Root.FindChild("Bg/BtnClose");
        UITrigger.Get(objBtnClose).onClick = OnClickClose;

        // Both sprites are loaded once here and shared by all three toggles through
        // SetSettingConfig.
        OnSprite = ResourceManager.LoadSprite("Sprites/Menu/on");
        OffSprite = ResourceManager.LoadSprite("Sprites/Menu/off");


        soundTxt = objBtnSound.GetChildComponent<Text>("Text");
        musicTxt = objBtnMusic.GetChildComponent<Text>("Text");
        notifyTxt = objBtnNotifiy.GetChildComponent<Text>("Text");

        // This label is rewritten on every OnShow, depending on where the menu was opened from.
        txtText = Root.GetChildComponent<Text>("Buttons/BtnQuit/Text");
    }

    public override void OnShow(object param = null) {
        // The parameter must be a boxed int; a null or non-int value throws on this unboxing.
        fromIndex = (int) param;
        // Index 0 shows "QUIT APP"; any other value, including MENU_SETTING, shows "QUIT".
        if(fromIndex == 0 ) {
            txtText.text = "QUIT APP";
        }else {
            txtText.text = "QUIT";
        }
        ResetView();

        // Toggles start unlocked on each show.
        inChangeAni = false;
    }

    private void ResetView() {
        Singleton<SoundManager>.Instance.PlaySound(SoundName.H2);
        // Toggle clicks disable the Animator, and it stays off until this line turns it back on
        // for the next show.
        animator.enabled = true;

        // Visuals are set directly here, without the tween, so the toggles already match the
        // stored settings when the panel appears.
        SetSettingConfig(soundTxt, objBtnSound.GetComponent<Image>(), Singleton<SoundManager>.Instance.GetSoundSwitch());
        SetSettingConfig(musicTxt, objBtnMusic.GetComponent<Image>(), Singleton<SoundManager>.Instance.GetBGMSwitch());
        // An unset notify_switch counts as on, the same default that OnClickBtnNotifiy reads.
        SetSettingConfig(notifyTxt, objBtnNotifiy.GetComponent<Image>(), GameData.GetInstance().GetBool("notify_switch", true));
    }

    private void OnClickBtnShop(GameObject obj) {
        // The shop entry source is recorded before the menu hides and the shop event is sent.
        GlobalRunningData.showShopFrom = 3;
        Singleton<UIManager>.Instance.HideView(View.MenuView);
        // Index 0 opens the shop on ProductView5; any other index opens it on ProductView2.
        if (fromIndex == 0) {
            EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ShowShopView, View.ProductView5);
        } else {
            EventSingleton<EventManager>.Instance.dispatchEvent(EventName.ShowShopView, View.ProductView2);
        }
    }

    private void OnClickBtnQuit(GameObject obj) {
        // The menu is hidden first, then the confirmation dialog opens; the lambda passed to
        // ShowDialog holds the quit action.
        Singleton<UIManager>.Instance.HideView(View.MenuView);
        if(fromIndex == 0) {
            EventSingleton<CommonDialogController>.Instance.ShowDialog(QuitAppTitle, QuitAppContent, () => {
                Application.Quit();
            });
        }else if(fromIndex == 1) {
            EventSingleton<CommonDialogController>.Instance.ShowDialog(QuitGameTitle, QuitGameContent, () => {
                EventSingleton<EventManager>.Instance.dispatchEvent(EventName.Quit);
            });
        }else {
            EventSingleton<CommonDialogController>.Instance.ShowDialog(QuitAppTitle, QuitAppContent, () => {
                Application.Quit();
            });
        }
        
    }

    private void OnClickBtnSetting(GameObject obj) {
        animator.Play("menu2Setting");
        inChangeAni = true;
        // For 1.1 s after the transition starts, the music, notify and sound handlers return
        // early.
        Singleton<TimeManager>.Instance.AddOnceTimer(1.1f, false, x => {
            inChangeAni = false;
        });
    }

    private void OnClickBtnMusic(GameObject obj) {
        if (inChangeAni) {
            return;
        }

        animator.enabled = false;
        // ChangeBGMConfig's return value is what the button then displays; ChangeSoundConfig is
        // used the same way below.
        var isOn = Singleton<SoundManager>.Instance.ChangeBGMConfig();
        ToggleTween(musicTxt, objBtnMusic, isOn);
    }

    private void OnClickBtnNotifiy(GameObject obj) {
        if (inChangeAni) {
            return;
        }

        animator.enabled = false;
        // The notify setting is read with a default of true, inverted, and saved before the
        // animation runs.
        var isOn = GameData.GetInstance().GetBool("notify_switch", true);
        isOn = !isOn;
        GameData.GetInstance().SetBool("notify_switch", isOn);
        ToggleTween(notifyTxt, objBtnNotifiy, isOn);
    }

    private void OnClickBtnSound(GameObject obj) {
        if (inChangeAni) {
            return;
        }

        animator.enabled = false;
        var isOn = Singleton<SoundManager>.Instance.ChangeSoundConfig();
        ToggleTween(soundTxt, objBtnSound, isOn);
    }

    private void OnClickClose(GameObject obj) {
        Singleton<SoundManager>.Instance.PlaySound(SoundName.H3);
        Singleton<UIManager>.Instance.HideView(View.MenuView);
    }

    private void OnClickBtnPrivacy(GameObject obj) {
        EventSingleton<MenuController>.Instance.OnShowPrivacy();
    }

    private void OnClickBtnContact(GameObject obj) {
        GG0Util.sendEmailWithCommonInfo(EMAIL_ADRESS, EMAIL_TITLE, string.Empty);
    }

    /// <summary>
    /// The button shrinks to 0.8 X scale over 0.1 s, swaps its text and sprite at that point, then
    /// grows back to 1.0 over 0.1 s, for about 0.2 s in all; the stored setting has already changed
    /// before the picture does.
    /// </summary>
    private void ToggleTween(Text txt, GameObject obj, bool isOn) {
        obj.transform.DOScaleX(0.8f, 0.1f).OnComplete(() => {
            SetSettingConfig(txt, obj.GetComponent<Image>(), isOn);
            obj.transform.DOScaleX(1.0f, 0.1f);
        });
    }

    /// <summary>
    /// Maps a bool to the "ON"/"OFF" text and the matching sprite; ResetView and ToggleTween both
    /// use it.
    /// </summary>
    private void SetSettingConfig(Text txt, Image img, bool isOn) {
        txt.text = isOn ? "ON" : "OFF";
        img.sprite = isOn ? OnSprite : OffSprite;
    }

    public override string GetViewPath() {
        return "Prefab/View/MenuView";
    }

    public override Layer GetLayer() {
        return Layer.Fourth;
    }
}
