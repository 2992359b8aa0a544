// Host example: does Unity's part of starting the game. It registers the two scenes, loads scene 0 and
// runs the engine stand-in's frame loop on commands read from standard input:
//   wait S | click PATH | drag PATH DX | show [PATH] | quit
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    /// <summary>Scene 0: the loading scene. Scene 1: the main scene, a camera-space Canvas holding GameMain.</summary>
    public static void RegisterScenes()
    {
        EngineHost.RegisterScene(0, () => new GameObject("LoadController").AddComponent<LoadController>());
        EngineHost.RegisterScene(1, () =>
        {
            GameObject canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            // Each canvas unit is 1/108 of a world unit, so 1080 canvas units span 10 world units.
            canvas.transform.localScale = new Vector3(1 / 108f, 1 / 108f, 1 / 108f);
            canvas.AddComponent<GameMain>();
        });
    }

    public static int Main()
    {
        RegisterScenes();
        EngineHost.LoadScene(0);
        string line;
        // The loop ends at the end of input, when the engine asks to quit, or on "quit".
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // Only the first space splits, so the argument keeps any spaces inside a path.
            string[] parts = line.Trim().Split(' ', 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            switch (parts[0])
            {
                case "":
                    break;
                case "wait":
                    // The invariant culture makes "0.5" parse the same on every system locale.
                    EngineHost.Step(float.Parse(arg, CultureInfo.InvariantCulture));
                    break;
                case "click":
                    Act(arg, go => EngineHost.Click(go));
                    break;
                case "drag":
                    // DX is taken after the last space, so the path itself may contain spaces.
                    int cut = arg.LastIndexOf(' ');
                    if (cut < 0 || !float.TryParse(arg.Substring(cut + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float dx))
                        Console.WriteLine("usage: drag PATH DX");
                    else
                        Act(arg.Substring(0, cut), go => EngineHost.Drag(go, dx));
                    break;
                case "show":
                    // With no argument the whole scene is printed, and "no object" is reported
                    // only when a path was given.
                    GameObject root = arg.Length == 0 ? null : EngineHost.Find(arg);
                    Console.Write(arg.Length > 0 && root == null ? "no object " + arg + "\n" : EngineHost.Print(root));
                    break;
                case "quit":
                    return 0;
                default:
                    Console.WriteLine("unknown command: " + parts[0] + " (wait S, click PATH, drag PATH DX, show [PATH], quit)");
                    break;
            }
        }
        return 0;
    }

    /// <summary>
    /// The action returns false when the object is found but not active.
    /// </summary>
    private static void Act(string path, Func<GameObject, bool> action)
    {
        GameObject go = EngineHost.Find(path);
        if (go == null)
            Console.WriteLine("no object " + path);
        else if (!action(go))
            Console.WriteLine("not active: " + path);
    }
}
