/*
 * Abstract base for UI views, where subclasses supply a prefab path and a layer. InitView stores
 * the root object, and DoShow and DoHide set whether that root is active, then invoke the
 * callback. The lifecycle hooks are empty virtual methods.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// 基类UIView
/// </summary>
public abstract class UIBase
{
    private GameObject _root;
    public View _view;
    public bool isVisible = false;

    public GameObject Root
    {
        get
        {
            return _root;
        }
    }

    public abstract string GetViewPath();

    public abstract Layer GetLayer();

    public void InitView(GameObject root)
    {
        _root = root;
    }

    public virtual void OnInit()
    {
    }

    public virtual void OnShow(object param = null)
    {
    }

    public virtual void OnHide()
    {
    }

    public virtual void OnDestroy()
    {
    }

    public virtual void DoContinue()
    {

    }

    public virtual void DoPause()
    {

    }

    public virtual void Update(float deltaTime)
    {
    }

    public virtual void LateUpdate(float deltaTime)
    {

    }

    public virtual void DoHide(Action func)
    {
        // Unity treats a GameObject as false when it was never set or has been destroyed, so
        // hiding before InitView only runs the callback.
        if (_root)
            _root.SetActive(false);
        if (func != null) func.Invoke();
    }

    public virtual void DoShow(Action func)
    {
        if (_root)
            _root.SetActive(true);
        if (func != null) func.Invoke();
    }
}
