/*
 * Keeps one cached UIBase per View id and places each view's root under a per-Layer container on
 * the Canvas. The constructor looks up the GameObject named Canvas, so that object must exist
 * before the manager is built. GetView creates a view on first request, and ShowView, PreLoadView
 * and HideView all share that cache. Update and LateUpdate pass frame time only to views marked
 * visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 界面管理: 在 Canvas 下按 Layer 建层, 创建、显示、隐藏界面
/// </summary>
public class UIManager : Singleton<UIManager>
{
    private Dictionary<View, UIBase> views = new Dictionary<View, UIBase>();
    private List<Transform> layers = new List<Transform>();

    public UIManager()
    {
        Transform canvas = GameObject.Find("Canvas").transform;
        // Layers are made as siblings in enum order, so later values draw on top and
        // layers[(int)layer] finds each one.
        foreach (Layer layer in Enum.GetValues(typeof(Layer)))
        {
            GameObject go = new GameObject(layer.ToString());
            go.transform.SetParent(canvas, false);
            go.AddComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
            layers.Add(go.transform);
        }
    }

    public T ShowView<T>(View view, object param = null) where T : UIBase, new()
    {
        T ui = GetView<T>(view);
        // Being last in its layer puts the most recently shown view above the others in that
        // layer.
        ui.Root.transform.SetAsLastSibling();
        ui.DoShow(null);
        ui.isVisible = true;
        ui.OnShow(param);
        return ui;
    }

    public T PreLoadView<T>(View view, object param = null) where T : UIBase, new()
    {
        return GetView<T>(view);
    }

    public void HideView(View view)
    {
        UIBase ui;
        // An unknown or already hidden view is ignored, so OnHide runs once per show.
        if (!views.TryGetValue(view, out ui) || !ui.isVisible)
            return;
        ui.isVisible = false;
        ui.OnHide();
        ui.DoHide(null);
    }

    public void ChangeView(View view, CallBack callback, object param = null)
    {
        HideView(view);
        if (callback != null)
            callback();
    }

    /// <summary>
    /// 暂停并隐藏(show=false)或恢复(show=true)一个界面, 不改变其可见状态
    /// </summary>
    public void DoShow(View view, bool show)
    {
        UIBase ui;
        if (!views.TryGetValue(view, out ui))
            return;
        if (show)
        {
            ui.Root.SetActive(true);
            ui.DoContinue();
        }
        else
        {
            ui.DoPause();
            ui.Root.SetActive(false);
        }
    }

    public void Update(float deltaTime)
    {
        // A copy is iterated so that a view's Update can create new views through GetView during
        // the loop.
        foreach (UIBase ui in new List<UIBase>(views.Values))
        {
            if (ui.isVisible)
                ui.Update(deltaTime);
        }
    }

    public void LateUpdate(float deltaTime)
    {
        foreach (UIBase ui in new List<UIBase>(views.Values))
        {
            if (ui.isVisible)
                ui.LateUpdate(deltaTime);
        }
    }

    //没有则创建(先隐藏): 实例化预制体, 以界面名命名, 放到所属层下
    private T GetView<T>(View view) where T : UIBase, new()
    {
        UIBase ui;
        if (!views.TryGetValue(view, out ui))
        {
            ui = new T();
            GameObject root = UnityEngine.Object.Instantiate(ResourceManager.LoadPrefab(ui.GetViewPath(), false));
            // The root starts inactive, so PreLoadView builds and initialises a view without
            // showing it.
            root.SetActive(false);
            root.name = view.ToString();
            root.transform.SetParent(layers[(int)ui.GetLayer()], false);
            root.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
            ui._view = view;
            ui.InitView(root);
            views.Add(view, ui);
            ui.OnInit();
        }
        return (T)ui;
    }
}
