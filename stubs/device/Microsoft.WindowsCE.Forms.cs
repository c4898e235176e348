/*
 * Stand-in for the handheld's Microsoft.WindowsCE.Forms assembly, which exists only on the device.
 * It holds the members that System.Hardware and System.HardKeys use: InputPanel (the soft input
 * panel), MessageWindow and Message. A MessageWindow sees the key presses of the program's windows
 * through a message filter; a key that the device library (coredll.c) holds as a registered hot key
 * reaches the WndProc of the window that registered it as WM_HOTKEY, with the hot key's id in
 * WParam. The handheld's buttons 0xC1 to 0xC5 are not on a PC keyboard: F1 to F5 stand for them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : System.ComponentModel.Component
    {
        private bool enabled;

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                if (EnabledChanged != null)
                    EnabledChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The panel lies across the bottom quarter of the screen, as on the device.
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                Rectangle screen = Screen.PrimaryScreen.Bounds;
                return new Rectangle(0, screen.Height - screen.Height / 4, screen.Width, screen.Height / 4);
            }
        }
    }

    public struct Message
    {
        public int Msg;
        public IntPtr WParam;
    }

    public class MessageWindow
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_HOTKEY = 0x0312;
        private static Dictionary<IntPtr, MessageWindow> windows = new Dictionary<IntPtr, MessageWindow>();
        private static int lastHwnd = 0x10000;
        private IntPtr hwnd;

        // Finds the hot key registered for a key: its id, and the window it was registered on.
        [DllImport("coredll.dll")]
        private static extern int HotKeyFind(int key, out IntPtr hWnd);

        public MessageWindow()
        {
            lock (windows)
            {
                if (windows.Count == 0)
                    Application.AddMessageFilter(new KeyFilter());
                hwnd = new IntPtr(++lastHwnd);
                windows.Add(hwnd, this);
            }
        }

        public IntPtr Hwnd
        {
            get { return hwnd; }
        }

        protected virtual void WndProc(ref Message m)
        {
        }

        private class KeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref System.Windows.Forms.Message m)
            {
                if (m.Msg != WM_KEYDOWN)
                    return false;
                int key = m.WParam.ToInt32();
                if (key >= (int)Keys.F1 && key <= (int)Keys.F5)
                    key = key - (int)Keys.F1 + 0xC1;
                IntPtr target;
                int id = HotKeyFind(key, out target);
                MessageWindow window;
                lock (windows)
                {
                    if (id < 0 || !windows.TryGetValue(target, out window))
                        return false;
                }
                Message hotKey = new Message();
                hotKey.Msg = WM_HOTKEY;
                hotKey.WParam = new IntPtr(id);
                window.WndProc(ref hotKey);
                return true;
            }
        }
    }
}
