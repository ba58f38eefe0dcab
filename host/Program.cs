// The start: does the engine's part. It builds the scenes (Scenes.Build), loads the splash and ticks the
// engine stand-in's frame loop at real-time pace until the game quits. A line "quit" on standard input
// (or the end of input) presses the splash's Quit button.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    const float FrameTime = 1f / 60f;

    static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();

    public static int Main(string[] args)
    {
        SceneManager.sceneBuilder = Scenes.Build;
        SceneManager.LoadScene("Splash");

        Thread reader = new Thread(ReadInput) { IsBackground = true };
        reader.Start();

        Watcher watcher = new Watcher();
        Stopwatch clock = Stopwatch.StartNew();
        double next = 0;
        while (!Application.quitRequested)
        {
            string line;
            while (commands.TryDequeue(out line)) Command(line);

            EngineLoop.Step(FrameTime);
            Steamworks.SteamAPI.RunCallbacks();
            watcher.Report();

            next += FrameTime;
            double wait = next - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
        Console.WriteLine("The game quits.");
        return 0;
    }

    static void ReadInput()
    {
        string line;
        while ((line = Console.ReadLine()) != null) commands.Enqueue(line.Trim());
        commands.Enqueue("quit");
    }

    static void Command(string line)
    {
        if (!line.Equals("quit", StringComparison.OrdinalIgnoreCase))
        {
            if (line.Length > 0) Console.WriteLine("Commands: quit");
            return;
        }
        // The splash's Quit button; in another scene the game's own quit.
        SplashControl splash = UnityEngine.Object.FindObjectOfType<SplashControl>();
        Transform btn = splash != null ? splash.transform.Find("BtnQuit") : null;
        if (btn != null) btn.GetComponent<Button>().onClick.Invoke();
        else Application.Quit();
    }

    /// <summary>Prints what a player would see change: the scene, the fade and the splash's auth-fail panel.</summary>
    sealed class Watcher
    {
        string scene = "";
        bool faded;
        bool authFailShown;

        public void Report()
        {
            string now = SceneManager.GetActiveScene().name;
            if (now != scene)
            {
                scene = now;
                faded = authFailShown = false;
                Console.WriteLine("[" + Clock() + "] Scene: " + scene);
            }

            if (!faded && InterfaceFade.inst != null && InterfaceFade.inst.coverImage != null
                && !InterfaceFade.inst.coverImage.gameObject.activeSelf)
            {
                faded = true;
                Console.WriteLine("[" + Clock() + "] The screen has faded in.");
            }

            SplashControl splash = UnityEngine.Object.FindObjectOfType<SplashControl>();
            bool shown = splash != null && splash.panelAuthFail != null && splash.panelAuthFail.activeInHierarchy;
            if (shown != authFailShown)
            {
                authFailShown = shown;
                if (shown)
                {
                    foreach (Text t in splash.panelAuthFail.GetComponentsInChildren<Text>())
                        Console.WriteLine("[" + Clock() + "] " + t.text);
                    Console.WriteLine("(type quit and Enter to press Quit)");
                }
            }
        }

        static string Clock() { return Time.unscaledTime.ToString("0.0") + " s"; }
    }
}
