using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh game for each test, started as the host starts it: a new profile folder (prefs.json seeded or not), the
/// engine reset, the game's static state back at its start values, then scene 0, which loads scene 1 and the map.
/// </summary>
public sealed class GameSession : IDisposable
{
    private static Dictionary<FieldInfo, object> startStatics;

    public readonly string ProfileDir;

    public GameSession(string prefs = null, float wait = 6)
    {
        // Each session has its own temporary folder, deleted in Dispose.
        ProfileDir = Directory.CreateTempSubdirectory("tripeaks").FullName;
        if (prefs != null)
            File.WriteAllText(Path.Combine(ProfileDir, "prefs.json"), prefs);
        // This is set before the scene loads, so the game starts from this session's prefs.json.
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", ProfileDir);
        // Statics are restored before the engine reset and the scene load, so nothing from the
        // previous test survives into the new game.
        RestoreStatics();
        // Purchases fail unless a test turns this on.
        IapManager.TestPurchasesSucceed = false;
        EngineHost.Reset();
        Program.RegisterScenes();
        EngineHost.LoadScene(0);
        Wait(wait);
    }

    public void Wait(float seconds)
    {
        EngineHost.Step(seconds);
    }

    public GameObject Find(string path)
    {
        GameObject go = EngineHost.Find(path);
        Assert.True(go != null, "no object " + path);
        return go;
    }

    public bool Active(string path)
    {
        GameObject go = EngineHost.Find(path);
        return go != null && go.activeInHierarchy;
    }

    public void Click(string path, float wait = 1)
    {
        Assert.True(EngineHost.Click(Find(path)), "not active: " + path);
        Wait(wait);
    }

    public string Text(string path)
    {
        return Find(path).GetComponent<UnityEngine.UI.Text>().text;
    }

    public string Show(string path)
    {
        return EngineHost.Print(Find(path));
    }

    // Plays the level on the table to its end as a player would: a table card that fits the open one (any card on a
    // wild), else a card drawn, else a wild (the profile must own wilds and show the wild button).
    public void PlayLevel()
    {
        GameModel model = Singleton<GameModel>.Instance;
        for (int step = 0; EventSingleton<GameController>.Instance.state == GameState.InGame; step++)
        {
            // This caps the level at 200 moves so a stuck level fails instead of looping.
            Assert.True(step < 200, "the level does not end");
            // When the open card is SUPER, any card that passes GetTrigger fits.
            TableCard fit = model.inTableList.Find(c => c.GetTrigger() &&
                (model.curCoreCard.GetCardType() == CardType.SUPER || model.CanEliminate(c.GetID(), model.curCoreCard)));
            if (fit != null)
                Assert.True(EngineHost.Click(fit.GetObj()));
            else
                Click(model.bottomList.Count > 0 ? "Second/GameView/BottomArea/BtnSupply" : "Second/GameView/BottomUI/ButtonGroup/Super/BtnSuper", 0);
            Wait(1.5f);
        }
    }

    public void Dispose()
    {
        // A test fails if the engine logged any error. The folder is deleted only after this
        // assert passes.
        Assert.Empty(EngineHost.Errors);
        Directory.Delete(ProfileDir, true);
    }

    // Every static field of the game (generic holders' closed types included) is put back to the value it had
    // before the first test ran, as in a new process.
    private static void RestoreStatics()
    {
        if (startStatics == null)
        {
            startStatics = new Dictionary<FieldInfo, object>();
            HashSet<Type> types = new HashSet<Type>();
            foreach (Type type in typeof(GameMain).Assembly.GetTypes())
            {
                // Base types are walked within the game assembly so closed generic bases such as
                // Singleton<GameModel> are included. Open generics have no readable static fields.
                for (Type t = type; t != null && t.Assembly == type.Assembly; t = t.BaseType)
                {
                    if (!t.ContainsGenericParameters)
                        types.Add(t);
                }
            }
            foreach (Type type in types)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Const fields have no storage, and .NET throws when SetValue targets a static
                    // readonly field, so both are skipped.
                    if (!field.IsLiteral && !field.IsInitOnly)
                        startStatics[field] = field.GetValue(null);
                }
            }
        }
        foreach (KeyValuePair<FieldInfo, object> pair in startStatics)
            pair.Key.SetValue(null, pair.Value);
    }
}
