/*
 * Runs the viewer end to end in one process: the static constructor gives it a temporary data
 * folder, a free port with its own broker and console output captured in Log, then loads the scene
 * once and waits for the MQTT client to connect. xUnit runs this class's tests one after another,
 * each on a new instance whose constructor empties Log, so each test sees only its own output but
 * inherits the scene, window and cursor state left by earlier tests. Time moves only through
 * Player.Frame, called per key press or by Logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using static WindowManager.WindowsAPI;
using Xunit;

// One scene for all tests, on a mosquitto of their own.
public class ViewerTests
{
    static readonly StringWriter Log = new StringWriter();
    static readonly int Port;
    static Process broker;
    static Scene Scene => Scene.Instance;

    [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
    [DllImport("shell32.dll")] static extern AppBarStates SHAppBarMessage(uint message, IntPtr data);
    [DllImport("user32.dll")] static extern bool GetWindowRect(IntPtr window, int[] rect);
    [DllImport("user32.dll")] static extern bool IsIconic(IntPtr window);

    static ViewerTests()
    {
        // Two monitors in width x height + left + top form; the start-up test expects the second,
        // 1280 x 1024 at left 1920, in the log.
        setenv("WIN32_DISPLAYS", "1920x1080+0+0,1280x1024+1920+0", 1);
        Application.dataPath = Directory.CreateTempSubdirectory().FullName;
        // Binding port 0 lets the system pick a free port; the listener is stopped so the broker
        // can take it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        broker = Process.Start("mosquitto", "-p " + Port);
        // The handler reads the field at exit, so it kills the broker started last, including the
        // one the reconnect test starts.
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => broker.Kill();
        // Debug output goes to the console, so from here on it lands in Log, where the tests
        // search it.
        Console.SetOut(Log);
        Player.Load("tcp://127.0.0.1:" + Port);
        Logged("Client connected");
    }

    public ViewerTests() => Log.GetStringBuilder().Clear();

    // Runs frames until the text is logged, 5 s at most.
    static bool Logged(string text)
    {
        for (int i = 0; i < 150 && !Log.ToString().Contains(text); i++)
        {
            Player.Frame(KeyCode.None);
            Thread.Sleep(33);
        }
        return Log.ToString().Contains(text);
    }

    /// <summary>
    /// Waits for mosquitto_pub to exit, so the message has left before the test goes on.
    /// </summary>
    static void Publish(string topic, string message) => Process.Start("mosquitto_pub", new[] { "-p", Port.ToString(), "-t", topic, "-m", message }).WaitForExit();

    /// <summary>
    /// The key is down in one frame and up in the next, so handlers of both GetKeyDown and GetKeyUp
    /// see it.
    /// </summary>
    static void Press(KeyCode key)
    {
        Player.Frame(key);
        Player.Frame(KeyCode.None);
    }

    static bool CursorShown()
    {
        // Raising the counter and lowering it again leaves it unchanged; a result above 0 means it
        // was at least 0, so shown, while from -1 it gives 0 and reads as hidden.
        bool shown = ShowCursor(true) > 0;
        ShowCursor(false);
        return shown;
    }

    static AppBarStates Taskbar() => SHAppBarMessage(4, IntPtr.Zero); // ABM_GETSTATE

    [Fact]
    public void SettingsAreWrittenLoadedAndSaved()
    {
        string path = Path.Combine(Application.dataPath, "localSetting.xml");
        File.Delete(path);
        EnvironmentSetting.Init();
        Assert.Contains("<WindowWidth>1920</WindowWidth>", File.ReadAllText(path));
        File.WriteAllText(path, File.ReadAllText(path).Replace("<GameTime>60<", "<GameTime>90<"));
        EnvironmentSetting.Init();
        Assert.Equal(90, EnvironmentSetting.GameTime);
        EnvironmentSetting.setting.RankingTime = 3;
        EnvironmentSetting.Update();
        Assert.Equal(3, EnvironmentSetting.LocalSetting.Load(path).RankingTime);
    }

    [Fact]
    public void StartUpHidesTaskbarAndCursorAndPlacesTheWindow()
    {
        // An 800 x 600 window at (10, 20); after Awake and Start run again, GetWindowRect's left,
        // top, right and bottom must be 10, 20, 810 and 620.
        new EnvironmentSetting.LocalSetting { WindowLeft = 10, WindowTop = 20, WindowWidth = 800, WindowHeight = 600 }.Save(Path.Combine(Application.dataPath, "localSetting.xml"));
        BigWindowObject.Instance.gameObject.SendMessage("Awake");
        BigWindowObject.Instance.gameObject.SendMessage("Start");
        int[] rect = new int[4];
        GetWindowRect(IntPtr.Zero, rect);
        Assert.Equal(new[] { 10, 20, 810, 620 }, rect);
        Assert.Equal(AppBarStates.AutoHide, Taskbar());
        Assert.False(CursorShown());
        Assert.Contains("Display[1] \\\\.\\DISPLAY2 0 (1920, 0) 1280 x 1024", Log.ToString());
    }

    [Fact]
    public void KeysAndFocusDriveTaskbarCursorAndWindow()
    {
        bool shown = CursorShown();
        Press(KeyCode.F12);
        Assert.NotEqual(shown, CursorShown());
        Press(KeyCode.Escape);
        Assert.True(Taskbar() == AppBarStates.AlwaysOnTop && CursorShown() && Application.isQuitting);
        Player.Send("OnApplicationFocus", true);
        Assert.Equal(AppBarStates.AutoHide, Taskbar());
        Press(KeyCode.F11);
        Assert.True(IsIconic(IntPtr.Zero) && Taskbar() == AppBarStates.AlwaysOnTop && CursorShown());
        Press(KeyCode.F12);
        Assert.False(CursorShown());
    }

    [Fact]
    public void MessagesFromAnotherClientReachTheScene()
    {
        Publish("braranor/270/vr/control", "{\"dir\":7}");
        Publish("braranor/270/vr/open", "{\"path\":\"/tmp/clip.mp4\"}");
        Thread.Sleep(99);
        Assert.True(Logged("{\"dir\":7}") && Logged("MediaPlayer: opened /tmp/clip.mp4"));
        Press(KeyCode.Q);
        Assert.True(Logged("_01.jpg\""));
        Press(KeyCode.E);
        Assert.True(Logged("\"PlayOrPause\":false"));
    }

    [Fact]
    public void ConnectsAndSubscribesAgainWhenTheBrokerIsBack()
    {
        broker.Kill();
        Assert.True(Logged("Client connection lost"));
        broker = Process.Start("mosquitto", "-p " + Port);
        Assert.True(Logged("Client connected"));
        // The broker restarted on the same port must deliver this to the scene, which shows that
        // the client subscribed again.
        Publish("braranor/270/vr/control", "{\"back\":1}");
        Assert.True(Logged("{\"back\":1}"));
    }

    [Fact]
    public void OpenImageLoadsItOntoTheSphere()
    {
        string path = Path.Combine(Application.dataPath, "a.PNG");
        File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAAAAAC4HznGAAAAC0lEQVR4nGNggAAAAAgAAbdYc5UAAAAASUVORK5CYII="));
        // Open finishes before returning because HTTPRequest.Send reads the file and calls back on
        // this thread.
        Scene.Open("{\"path\":\"" + path + "\"}");
        Assert.True(Scene.ImageObj.activeSelf && !Scene.VideoObj.activeSelf);
        Texture2D texture = Scene.ImageSphere.material.mainTexture;
        Assert.Equal((3, 2), (texture.width, texture.height));
        Assert.Contains("done", Log.ToString());
    }

    [Fact]
    public void MissingImageLogsTheErrorAndKeepsTheTexture()
    {
        Texture2D texture = Scene.ImageSphere.material.mainTexture;
        // Reading the missing file throws, so the callback gets state Error and no response, and
        // the old texture must stay.
        Scene.Open("{\"path\":\"/missing/b.jpg\"}");
        Assert.Contains("Request Finished with Error!", Log.ToString());
        Assert.Same(texture, Scene.ImageSphere.material.mainTexture);
    }

    [Fact]
    public void OpenVideoPlaysItAndRewindsPastHalf()
    {
        // With 100 ms, the 60 ms sleep passes half the clip, so the next frame is expected to
        // rewind and restart the clock near 0.
        Scene.MediaPlayer.DurationMs = 100;
        Scene.Open("{\"path\":\"/tmp/a.mp4\"}");
        Assert.True(Scene.VideoObj.activeSelf && !Scene.ImageObj.activeSelf && Scene.MediaPlayer.Control.IsPlaying());
        Thread.Sleep(60);
        Player.Frame(KeyCode.None);
        Assert.True(Scene.MediaPlayer.Control.GetCurrentTimeMs() < 50);
    }
}
