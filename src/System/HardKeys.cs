/*
 * Captures selected hardware buttons and the cursor keys as system hot keys bound to a hidden
 * message window, and reports each press through HardKeyPressed with the key code stored in
 * KeyPressed. Each constructor picks the key set, releases those keys and then registers them on
 * this window's Hwnd. When asked to act only while a form is active, it hooks that form's
 * Activated and Deactivate events to register the keys again on activation and release them on
 * deactivation.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Runtime.CompilerServices;

namespace System
{
    public class HardKeys : MessageWindow
    {

        /// <summary>
        /// Add and remove lock on this instance. Handlers get the eventObject array as sender and
        /// null arguments, so they must read KeyPressed to learn which key was pressed.
        /// </summary>
        public event EventHandler HardKeyPressed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { hardKeyPressed += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { hardKeyPressed -= value; }
        }


        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int Modifiers, int key);
        [DllImport("coredll.dll")]
        private static extern bool UnregisterFunc1(int modifiers, int keyID);

        // The hardware key codes can be found at
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wcewin32buildios/htm/la_ent_consts_vks.asp
        public int Key1 = 0xC1;
        public int Key2 = 0xC2;
        public int Key3 = 0xC3;
        public int Key4 = 0xC4;
        public int Key5 = 0xC5;
        /// <summary>
        /// Cursor codes are read on every register and unregister call, unlike Key1 to Key5, whose
        /// values the first constructor copies into keys once.
        /// </summary>
        public int KeyLeft = 0x25; // VK_LEFT	Left arrow key
        public int KeyRight = 0x27; // VK_RIGHT	Right arrow key
        public int KeyUp = 0x26; // VK_UP	Up arrow key
        public int KeyDown = 0x28; // VK_DOWN	Down arrow key
        public int KeyEnter = 0x0D; // VK_RETURN Enter key

        private EventHandler hardKeyPressed;
        private object[] eventObject;

        private bool hardKeys;
        private bool cursor;

        /// <summary>
        /// Holds the last key code received; it is set just before HardKeyPressed is raised.
        /// </summary>
        public int KeyPressed;

        /// <summary>
        /// Null when the first constructor runs with HardKeys false; hardKeys is then false, which
        /// keeps every loop from touching it.
        /// </summary>
        private int[] keys;

        const int WM_HOTKEY = 0x0312;

        public HardKeys(Form FormName, bool OnlyWhenFormIsActive, bool HardKeys, bool CursorKeys)
        {
            if (HardKeys)
            {
                keys = new int[5] { Key1, Key2, Key3, Key4, Key5 };
            }
            hardKeys = HardKeys;
            cursor = CursorKeys;
            if (OnlyWhenFormIsActive)
            {
                FormName.Activated += new EventHandler(FormName_Activated);
                FormName.Deactivate += new EventHandler(FormName_Deactivate);
            }
            // Registration happens right away even when OnlyWhenFormIsActive is true, before any
            // activation event arrives.
            Unregister(this.Hwnd);
            RegisterRecordKey(this.Hwnd);
            eventObject = new object[2] { this, "HardKeyPressed" };
        }

        public HardKeys(Form FormName, bool OnlyWhenFormIsActive, int[] Keys, bool CursorKeys)
        {
            // The caller's array is kept by reference, so later changes to it alter which keys are
            // registered on the next activation.
            keys = Keys;
            hardKeys = true;            
            cursor = CursorKeys;
            if (OnlyWhenFormIsActive)
            {
                FormName.Activated += new EventHandler(FormName_Activated);
                FormName.Deactivate += new EventHandler(FormName_Deactivate);
            }
            Unregister(this.Hwnd);
            RegisterRecordKey(this.Hwnd);
            eventObject = new object[2] { this, "HardKeyPressed" };
        }

        protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message msg)
        {
            switch (msg.Msg)
            {
                case WM_HOTKEY:
                    {
                        // WParam carries the hot key id, which RegisterRecordKey sets equal to the
                        // key code, so KeyPressed gets values such as 0xC1 or 0x25.
                        ButtonPressed(msg.WParam.ToInt32());
                        // Handled hot keys return early and never reach the base window procedure.
                        return;
                    }
                default:
                    {
                        break;
                    }
            }
            base.WndProc(ref msg);
        }

        private void ButtonPressed(int button)
        {
            this.KeyPressed = button;
            if (this.hardKeyPressed != null)
                hardKeyPressed(eventObject, null);
        }

        private void RegisterRecordKey(System.IntPtr hWnd)
        {
            if (hardKeys)
            {
                foreach (int key in keys)
                {
                    // Hardware keys use modifier 0x0008 and cursor keys use none. Unregister must
                    // pass the same modifier for each group.
                    RegisterHotKey(hWnd, key, 0x0008, key);
                }
            }
            if (cursor)
            {
                RegisterHotKey(hWnd, KeyLeft, 0, KeyLeft);
                RegisterHotKey(hWnd, KeyRight, 0, KeyRight);
                RegisterHotKey(hWnd, KeyUp, 0, KeyUp);
                RegisterHotKey(hWnd, KeyDown, 0, KeyDown);
                RegisterHotKey(hWnd, KeyEnter, 0, KeyEnter);
            }
        }

        private void Unregister(System.IntPtr hWnd)
        {
            if (hardKeys)
            {
                foreach (int key in keys)
                {
                    UnregisterFunc1(0x0008, key);
                }
            }
            if (cursor)
            {
                UnregisterFunc1(0, KeyLeft);
                UnregisterFunc1(0, KeyRight);
                UnregisterFunc1(0, KeyUp);
                UnregisterFunc1(0, KeyDown);
                UnregisterFunc1(0, KeyEnter);
            }
        }

        private void FormName_Activated(object sender, EventArgs e)
        {
            try
            {
                // Exceptions are swallowed so that a failed registration never surfaces from the
                // form's event handler.
                Unregister(this.Hwnd);
                RegisterRecordKey(this.Hwnd);
            }
            catch { }
        }

        private void FormName_Deactivate(object sender, EventArgs e)
        {
            try
            {
                Unregister(this.Hwnd);
            }
            catch { }
        }
    }
}
