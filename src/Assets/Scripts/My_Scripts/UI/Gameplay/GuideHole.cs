/*
 * Cuts a hole into this object's Image through its material's shader and lets clicks pass inside a
 * given rectangle. Init() must run first to fetch the material. SetCenter writes _Center at once,
 * while SetRadius only stores r and Update copies it to _Radius when it changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/*
 ---实现引导挖洞功能---
 1.挂载Image（SMY_Hole），对于包含Masked功能的Image，上下执行顺序对效果有影响，应该放在最上层，使UGUI的遮罩功能不会影响挖洞的实现
 2.设置好层级位置和大小
 3.通过Init(Vector2 vector)方法来设置挖洞的初始位置
 4.挖洞的大小可以在里面设置默认值（建议不设置，在父类设置大小），然后在第一次运行的时候会赋值调整
 5.通过hole.SetRadius(r)方法来改变挖洞的大小
 6.通过hole.SetCenter(vec)方法来改变挖洞的位置
 */
[ExecuteInEditMode()]
public class GuideHole : MonoBehaviour, ICanvasRaycastFilter
{
    public RectTransform rect;   //该区域内的点击可穿透

    Material holeMat;                                    //这里是shader参数

    [Range(1, 1000)]
    public float r;

    float lastR;

    /// <summary>
    /// Every other member that touches holeMat depends on this call having run first.
    /// </summary>
    public void Init()
    {
        holeMat = GetComponent<Image>().material;
    }

    public void Init(Vector2 vector)
    {
        SetCenter(vector);
    }

    void Update()
    {
        // lastR starts at 0, so the first Update with any nonzero r pushes the radius to the
        // shader.
        if (Mathf.Approximately(lastR, r))
        {
            return;
        }
        lastR = r;
        holeMat.SetFloat("_Radius", r);
    }

    //用于设置挖洞位置
    public void SetCenter(Vector2 vec)
    {
        holeMat.SetVector("_Center", vec);
    }

    public void SetRadius(float _r)
    {
        r = _r;
    }

    bool ICanvasRaycastFilter.IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        // Returns false inside rect, so this Image does not catch the pointer there and clicks
        // reach the UI beneath it.
        return !RectTransformUtility.RectangleContainsScreenPoint(rect, sp, eventCamera);
    }
}
