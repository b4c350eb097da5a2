/*
 * Wraps Win32 calls through P/Invoke to set the taskbar's state, flip the cursor's visibility,
 * move or minimize the active window and list the monitors. The private structs mirror the native
 * layouts, so their field order and types must stay as they are, and each caller sets cbSize to
 * the marshalled size before a call. The methods keep no state of their own: window calls act on
 * whatever window is active for the calling thread at that moment.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WindowManager
{
    public static class WindowsAPI
    {
        /// <summary>
        /// Passed as the lParam of ABM_SETSTATE: AutoHide lets the taskbar hide, and AlwaysOnTop
        /// keeps it shown above other windows.
        /// </summary>
        public enum AppBarStates { AutoHide = 0x01, AlwaysOnTop = 0x02 }

        const uint ABM_SETSTATE = 0x0a;
        const int SW_MINIMIZE = 6;

        public struct RECT { public int left, top, right, bottom; }

        struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public uint uCallbackMessage, uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        struct MONITORINFOEX
        {
            public int cbSize;
            public RECT rcMonitor, rcWork;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDevice;
        }

        delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData);

        [DllImport("shell32.dll")] static extern IntPtr SHAppBarMessage(uint dwMessage, ref APPBARDATA pData);
        [DllImport("user32.dll")] static extern IntPtr GetActiveWindow();
        [DllImport("user32.dll")] static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);
        [DllImport("user32.dll")] static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")] static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);
        [DllImport("user32.dll")] static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFOEX lpmi);

        [DllImport("user32.dll")] public static extern int ShowCursor(bool bShow);

        public class DisplayInfo
        {
            public string DevieName;
            public uint Flags;
            public RECT MonitorArea;
            public int ScreenWidth, ScreenHeight;
        }

        public class DisplayInfoCollection : List<DisplayInfo> { }

        public static void SetTaskbarState(AppBarStates option)
        {
            APPBARDATA msgData = new APPBARDATA();
            msgData.cbSize = Marshal.SizeOf(msgData);
            msgData.lParam = (IntPtr)option;
            SHAppBarMessage(ABM_SETSTATE, ref msgData);
        }

        public static void ToggleCursorVisible()
        {
            // ShowCursor shows the cursor while its counter is at least 0 and returns the new
            // count. This first call lowers it by one, so a result below -1 means it was hidden
            // and is to be shown. From 0 the call gives -1, which already hides it; from -1 it
            // gives -2, and the loop raises it through -1 to 0.
            int count = ShowCursor(false);
            bool show = count < -1;
            while (count >= 0 != show)
            {
                count = ShowCursor(show);
            }
        }

        public static void MoveWindow(int x, int y, int width, int height)
        {
            MoveWindow(GetActiveWindow(), x, y, width, height, true);
        }

        public static void MinimizeUnityMainWindow()
        {
            ShowWindow(GetActiveWindow(), SW_MINIMIZE);
        }

        public static DisplayInfoCollection GetDisplays()
        {
            DisplayInfoCollection displays = new DisplayInfoCollection();
            // Null hdc and clip rectangle enumerate every monitor; the callback runs once per
            // monitor before EnumDisplayMonitors returns.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, delegate (IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData)
            {
                MONITORINFOEX info = new MONITORINFOEX();
                info.cbSize = Marshal.SizeOf(info);
                // A monitor whose info cannot be read is left out, and returning true keeps the
                // enumeration going.
                if (GetMonitorInfo(hMonitor, ref info))
                {
                    RECT area = info.rcMonitor;
                    // Size comes from the corners: a monitor from (1920, 0) to (3200, 1024) is
                    // 1280 x 1024.
                    displays.Add(new DisplayInfo { DevieName = info.szDevice, Flags = info.dwFlags, MonitorArea = area, ScreenWidth = area.right - area.left, ScreenHeight = area.bottom - area.top });
                }
                return true;
            }, IntPtr.Zero);
            return displays;
        }
    }
}
