/*
 * A reusable modal with a title, a message, and either Yes/No or a single OK button. Each Init
 * overload sets the texts, replaces the callbacks it uses and chooses which buttons are visible.
 * No, close and OK share one handler that hides the view and then runs closeCallback; Yes hides it
 * and runs confirmCallback.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommonView : UIBase
{
    //界面组件
    private Text txtTitle;
    private GameObject objBtnNo;
    private Text txtContent;
    private GameObject objBtnYes;
    private GameObject objBtnClose;
    private GameObject objBtnOK;
    private Text txtBtnOK;

    //事件
    private CallBack confirmCallback;
    private CallBack closeCallback;

    public override void OnInit()
    {
        base.OnInit();
        txtTitle = ExtendFun.GetChildComponent<Text>(Root, "Body/Title");
        objBtnNo = ExtendFun.FindChild(Root, "Body/BtnGroup/BtnNo");
        UITrigger.Get(objBtnNo).onClick = OnClickBtnNo;
        txtContent = ExtendFun.GetChildComponent<Text>(Root, "Body/Content");

        objBtnYes = ExtendFun.FindChild(Root, "Body/BtnGroup/BtnYes");
        UITrigger.Get(objBtnYes).onClick = OnClickBtnYes;
        objBtnClose = ExtendFun.FindChild(Root, "Body/BtnClose");
        UITrigger.Get(objBtnClose).onClick = OnClickBtnNo;

        objBtnOK = ExtendFun.FindChild(Root, "Body/BtnGroup/BtnOK");
        // OK shares the No handler, so it closes the dialog and runs closeCallback.
        UITrigger.Get(objBtnOK).onClick = OnClickBtnNo;
        txtBtnOK = ExtendFun.GetChildComponent<Text>(objBtnOK, "Text");
    }

    public void Init(string title, string content, CallBack callback)
    {
        txtTitle.text = title;
        txtContent.text = content;
        this.confirmCallback = callback;
        // In this layout No and close only hide the dialog.
        closeCallback = null;

        objBtnOK.SetActive(false);
        objBtnYes.SetActive(true);
        objBtnNo.SetActive(true);
        objBtnClose.SetActive(true);
    }

    public void Init(string title, string content)
    {
        txtTitle.text = title;
        txtContent.text = content;
        confirmCallback = null;
        // Reset here because the third overload may have left a custom label on the same button.
        txtBtnOK.text = "OK";
        closeCallback = null;

        objBtnOK.SetActive(true);
        objBtnYes.SetActive(false);
        objBtnNo.SetActive(false);
        objBtnClose.SetActive(true);
    }

    public void Init(string title, string content, string btnStr, CallBack callBack)
    {
        txtTitle.text = title;
        txtContent.text = content;
        txtBtnOK.text = btnStr;
        closeCallback = callBack;

        objBtnOK.SetActive(true);
        objBtnYes.SetActive(false);
        objBtnNo.SetActive(false);
        // With close hidden, OK is the only button left, so leaving by button always runs
        // callBack.
        objBtnClose.SetActive(false);
    }


    //响应按钮
    private void OnClickBtnNo(GameObject obj)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundName.H3);

        Singleton<UIManager>.Instance.HideView(View.CommonView);

        if (closeCallback == null) return;
        closeCallback();
    }

    private void OnClickBtnYes(GameObject obj)
    {
        // With no confirm callback, Yes does nothing and the dialog stays open.
        if (confirmCallback == null) return;

        Singleton<UIManager>.Instance.HideView(View.CommonView);
        confirmCallback();
    }

    public override Layer GetLayer()
    {
        return Layer.Fourth;
    }

    public override string GetViewPath()
    {
        return "Prefab/View/CommonView";
    }
}
