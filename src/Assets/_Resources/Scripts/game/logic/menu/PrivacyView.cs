/*
 * A closable privacy screen on the fourth UI layer that fills its scrolling text from a text
 * resource when initialized and asks the UI manager to hide it when closed.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrivacyView : UIBase {

    private Text txtContent;
    private GameObject objBtnClose;

    private const string PRIVACY_FILE = "privacy";

    public override void OnInit() {
        txtContent = Root.GetChildComponent<Text>("Body/Scroll View/Viewport/Content/Text");

        objBtnClose = Root.FindChild("Body/BtnClose");
        UITrigger.Get(objBtnClose).onClick = OnClickBtnClose;

        // Builds the resource path Txt/privacy from the constant and loads it as a TextAsset.
        var textAsset = ResourceManager.LoadResource<TextAsset>(string.Format("Txt/{0}", PRIVACY_FILE));
        txtContent.text = textAsset.text;
    }

    private void OnClickBtnClose(GameObject obj) {
        Singleton<UIManager>.Instance.HideView(View.PrivacyView);
    }

    public override Layer GetLayer() {
        return Layer.Fourth;
    }

    public override string GetViewPath() {
        return "Prefab/View/PrivacyView";
    }
}
