// The host example: it does Unity's part. It starts the player loop at the first scene (the first argument,
// LoadScene by default; --offline starts the device without network), runs the frames in real time and
// passes the player's input, one command a line on standard input:
//   tap NAME [ARG]   a tap on the button NAME (the ARG-th of the buttons so named), or the public method NAME
//                    of the scene's objects, given ARG (as the editor wires buttons); for a method without
//                    argument ARG picks the ARG-th of the objects that have it (an item of a list)
//   link URL         a link tapped in the web page
//   back             the Android back key
//   pause | resume   the app goes to the background and back
//   network on|off   the device's network
//   wait SECONDS     runs that much game time at once
//   screen           prints what the screen shows
//   quit
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    private static readonly BlockingCollection<string> commands = new BlockingCollection<string>();

    public static void Main(string[] args)
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        string scene = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "LoadScene";
        if (args.Contains("--offline"))
        {
            Application.internetReachability = NetworkReachability.NotReachable;
        }
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.Add("quit");
        });
        reader.IsBackground = true;
        reader.Start();

        SceneManager.LoadScene(scene);
        Console.WriteLine("[host] started " + scene);
        while (!EngineLoop.QuitRequested)
        {
            while (commands.TryTake(out string command))
            {
                Execute(command.Trim());
            }
            if (!EngineLoop.Paused)
            {
                EngineLoop.Run(1f / 30, true);
            }
            else
            {
                Thread.Sleep(30);
            }
        }
        Console.WriteLine("[host] quit");
    }

    private static void Execute(string command)
    {
        if (command.Length == 0)
        {
            return;
        }
        Console.WriteLine("[cmd] " + command);
        string[] words = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1] : null;
        switch (words[0])
        {
            case "tap":
                Tap(arg, words.Length > 2 ? words[2] : null);
                break;
            case "link":
                foreach (var webView in UnityEngine.Object.FindObjectsOfType<UniWebView>())
                {
                    webView.TapLink(arg);
                }
                break;
            case "back":
                Input.PressKey(KeyCode.Escape);
                break;
            case "pause":
                EngineLoop.Pause(true);
                break;
            case "resume":
                EngineLoop.Pause(false);
                break;
            case "network":
                Application.internetReachability = arg == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                break;
            case "wait":
                EngineLoop.Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture), false);
                break;
            case "screen":
                PrintScreen();
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("[host] unknown command: " + command);
                break;
        }
    }

    // A button named NAME is pressed; otherwise the public method NAME is called, as a button wired in the editor would.
    private static void Tap(string name, string arg)
    {
        var button = EngineLoop.ActiveObjects().Where(go => go.name == name)
            .SelectMany(go => go.GetComponents<Button>()).ElementAtOrDefault(int.TryParse(arg, out int index) ? index : 0);
        if (button != null)
        {
            if (button.interactable)
            {
                button.onClick.Invoke();
            }
            else
            {
                Console.WriteLine("[host] " + name + " is not interactable");
            }
            return;
        }
        var behaviours = EngineLoop.ActiveBehaviours().ToList();
        // A number given to a method that takes no argument picks the ARG-th of the objects that have it (from 0).
        int pick = -1;
        if (arg != null && int.TryParse(arg, out int nth) && !behaviours.Any(b => Method(b, name, 1) != null))
        {
            pick = nth;
            arg = null;
        }
        int called = 0, seen = 0;
        foreach (var behaviour in behaviours)
        {
            var method = Method(behaviour, name, arg == null ? 0 : 1);
            if (method == null || (pick >= 0 && seen++ != pick))
            {
                continue;
            }
            object[] parameters = arg == null ? null : new[] { Convert.ChangeType(arg, method.GetParameters()[0].ParameterType) };
            try
            {
                method.Invoke(behaviour, parameters);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            called++;
        }
        if (called == 0)
        {
            Console.WriteLine("[host] nothing to tap: " + name);
        }
    }

    private static MethodInfo Method(MonoBehaviour behaviour, string name, int parameters)
    {
        return behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
    }

    private static void PrintScreen()
    {
        Console.WriteLine("[screen] scene " + SceneManager.GetActiveScene().name);
        foreach (var go in EngineLoop.ActiveObjects())
        {
            foreach (var button in go.GetComponents<Button>())
            {
                Console.WriteLine("[screen] button " + go.name + (button.image != null && button.image.sprite != null ? " " + button.image.sprite.name : ""));
            }
            foreach (var text in go.GetComponents<Text>())
            {
                if (text.enabled && !string.IsNullOrEmpty(text.text))
                {
                    Console.WriteLine("[screen] " + go.name + ": " + text.text.Replace("\n", "\\n"));
                }
            }
        }
        foreach (var webView in UnityEngine.Object.FindObjectsOfType<UniWebView>())
        {
            string state = webView.IsShown ? "shown" : "hidden";
            var insets = webView.insets;
            Console.WriteLine("[screen] webview " + state + " " + webView.url + " \"" + webView.PageTitle + "\" " + webView.PageBody
                + " [insets " + insets.top + "," + insets.left + "," + insets.bottom + "," + insets.right + "]");
        }
        Console.WriteLine("[screen] end");
    }
}
