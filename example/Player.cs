// The start: the Unity player's part: builds the scene, runs frames, turns terminal keys into KeyCodes.
using System;
using System.Threading;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

public static class Player
{
    public static void Load(string host)
    {
        // Each AddComponent runs that component's Awake before returning, so the Scene fields and
        // the MqttHelper host set below are still unset during Awake and can only be read from
        // Start on.
        new GameObject("WindowManager").AddComponent<BigWindowObject>();
        Scene scene = new GameObject("Scene").AddComponent<Scene>();
        scene.VideoObj = new GameObject("VideoObj");
        scene.MediaPlayer = Child(scene.VideoObj, "MediaPlayer").AddComponent<MediaPlayer>();
        // A fixed clip length of 10,000 ms, which GetDurationMs reports for every video opened.
        scene.MediaPlayer.DurationMs = 10000;
        scene.ImageObj = new GameObject("ImageObj");
        scene.ImageSphere = Child(scene.ImageObj, "ImageSphere").AddComponent<MeshRenderer>();
        new GameObject("MqttHelper").AddComponent<MqttHelper>().host = host;
        Send("Start");
        Send("OnApplicationFocus", true);
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    public static void Send(string message, object value = null)
    {
        // Iterates over a copy, so objects created while handling the message don't change the
        // list mid-loop, which would throw.
        foreach (GameObject gameObject in GameObject.All.ToArray())
        {
            gameObject.SendMessage(message, value);
        }
    }

    // One frame: the key down last frame is up in this one.
    public static void Frame(KeyCode key)
    {
        Input.up = Input.down;
        Input.down = key;
        Send("Update");
    }

    static void Main(string[] args)
    {
        // Without an argument, connects to a broker on this machine at port 1883.
        Load(args.Length > 0 ? args[0] : "tcp://127.0.0.1:1883");
        while (!Application.isQuitting)
        {
            KeyCode key = KeyCode.None;
            if (Console.KeyAvailable)
            {
                // A key whose name is not a KeyCode, such as A, fails to parse and leaves key at
                // None; Q parses to KeyCode.Q.
                Enum.TryParse(Console.ReadKey(true).Key.ToString(), out key);
            }
            Frame(key);
            Thread.Sleep(33);
        }
        Send("OnApplicationQuit");
        Send("OnDisable");
    }
}
