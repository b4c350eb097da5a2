/*
 * Puts the Unity player window at a fixed position with the taskbar auto-hidden and the cursor
 * hidden, and undoes those changes on exit. Awake keeps the object across scene loads, stores it
 * as the shared instance, clears saved PlayerPrefs and applies the taskbar and cursor changes.
 * Start loads the settings file through EnvironmentSetting.Init and only then moves the window,
 * because MoveWindow reads statics that Init fills in. Keys in Update and the quit and focus
 * callbacks restore or reapply the taskbar and cursor state.
 */
using UnityEngine;
using WindowManager;

public class BigWindowObject : MonoBehaviour
{ 
    private static BigWindowObject _instance;

    public static BigWindowObject Instance
    {
        get
        {
            // Until an Awake has run, this looks up the object named WindowManager and takes its
            // component; it returns null when no such object exists.
            if (_instance == null)
            {
                GameObject gameObject = GameObject.Find("WindowManager");
                if(gameObject != null)
                {
                    _instance = gameObject.GetComponent<BigWindowObject>();
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);

        // Only the first instance is kept; a later copy still persists and changes the taskbar and
        // cursor, but it does not replace the stored reference.
        if (_instance == null)
        {
            _instance = this.gameObject.GetComponent<BigWindowObject>();
        }


        PlayerPrefs.DeleteAll();

        WindowsAPI.SetTaskbarState(WindowsAPI.AppBarStates.AutoHide);
        WindowsAPI.ShowCursor(false);
    }
    void Start()
    {
        EnvironmentSetting.Init();
        // MoveWindow depends on Init running on the line above; before Init the window statics are
        // all zero.
        MoveWindow();
        GetDisplayInfo();
    }

    public void MoveWindow()
    {
        float width = EnvironmentSetting.WindowWidth;
        float height = EnvironmentSetting.WindowHeight;
        float left = EnvironmentSetting.WindowLeft;
        float top = EnvironmentSetting.WindowTop;

        // With the default settings this is left 0, top 0, 1920 x 1080; the sources are ints, so
        // the casts back to int lose nothing.
        Rect wndRect = new Rect(left, top, width, height);
        WindowsAPI.MoveWindow((int)wndRect.x, (int)wndRect.y, (int)wndRect.width, (int)wndRect.height);
    }

    public string GetDisplayInfo()
    {
        System.Text.StringBuilder sbInfo = new System.Text.StringBuilder();
        sbInfo.AppendFormat("UnityEngine.Screen: {0} x {1}\r\n", Screen.width, Screen.height);

        WindowsAPI.DisplayInfoCollection display = WindowsAPI.GetDisplays();
        sbInfo.AppendFormat("{0} Displays\r\n", display.Count);

        for (int i = 0; i < display.Count; i++)
        {
            sbInfo.AppendFormat("Display[{0}] {1} {2}", i, display[i].DevieName, display[i].Flags);
            sbInfo.AppendFormat(" ({0}, {1}) {2} x {3}\r\n", display[i].MonitorArea.left, display[i].MonitorArea.top, display[i].ScreenWidth, display[i].ScreenHeight);
        }
        Debug.Log(sbInfo.ToString());
        // The same text is logged and returned; Start ignores the returned value.
        return sbInfo.ToString();
    }

    // Update is called once per frame
    void Update()
    {
        // Restores the taskbar to always-on-top and shows the cursor before quitting;
        // OnApplicationQuit does the same restore again.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Debug.Log("Escape");
            WindowsAPI.SetTaskbarState(WindowsAPI.AppBarStates.AlwaysOnTop);
            WindowsAPI.ShowCursor(true);
            Application.Quit();
        }

        if (Input.GetKeyUp(KeyCode.F12))
        {
            WindowsAPI.ToggleCursorVisible();
        }
        // F11 minimizes the window but leaves the app running; when focus returns,
        // OnApplicationFocus auto-hides the taskbar again but leaves the cursor visible.
        if (Input.GetKeyUp(KeyCode.F11))
        {
            WindowsAPI.MinimizeUnityMainWindow();
            WindowsAPI.SetTaskbarState(WindowsAPI.AppBarStates.AlwaysOnTop);
            WindowsAPI.ShowCursor(true);
        }
    }


    #region unity app method
    /// <summary>
    /// Sent to all game objects when the player gets or loses focus.
    /// </summary>
    /// <param name="focusStatus">Focus.</param>
    void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus == true) // for Resume
        {
            WindowsAPI.SetTaskbarState(WindowsAPI.AppBarStates.AutoHide);
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {

    }

    public void OnApplicationQuit()
    {
        WindowsAPI.SetTaskbarState(WindowsAPI.AppBarStates.AlwaysOnTop);
        WindowsAPI.ShowCursor(true);

        PlayerPrefs.DeleteAll();
    }
    #endregion
}
