/*
 * Minimal view that is shown on the Fourth layer and built from Prefab/View/TestView.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestView : UIBase
{
    public override Layer GetLayer()
    {
        return Layer.Fourth;
    }

    public override string GetViewPath()
    {
        return ResourceDef.RES_VIEW_PATH + "TestView";
    }
}
