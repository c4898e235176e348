/*
 * Wraps Windows CE system calls from coredll, aygshell and BthUtil behind one instance class that
 * a form application creates and later disposes. The constructor tries to create an InputPanel and
 * relays its EnabledChanged notifications through the SIPChanged event; if that fails, the panel
 * members return false or 0, or do nothing. Most members are independent single calls. BackLightOn
 * stores a power-requirement handle that BackLightNormal and Dispose release, and each clipboard
 * method opens and closes the clipboard around one read or write. The public ev and sf fields are
 * codes to pass to RunAppAtEvent and GetSpecialFolder.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Collections;
using Microsoft.WindowsCE.Forms;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Reflection;

namespace System
{
    public class Hardware : IDisposable
    {
        public double DLLVersion { get { return 3.4; } }
        /// <summary>
        /// Add and remove lock on this instance. Handlers are raised from sip_EnabledChanged with
        /// the eventObject array as sender and null arguments, not with this instance.
        /// </summary>
        public event EventHandler SIPChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { sipChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { sipChanged -= value; }
        }
        /// <summary>
        /// Event codes for RunAppAtEvent. They are instance fields, so a caller needs a Hardware
        /// object to read them even though RunAppAtEvent is static.
        /// </summary>
        public int evNone = 0;
        public int evTimeChange = 1;
        public int evSyncEnd = 2;
        public int evOnACPower = 3;
        public int evOffACPower = 4;
        public int evNetConnect = 5;
        public int evNetDisconnect = 6;
        public int evIRDiscovered = 8;
        public int evRS232Detected = 9;
        public int evRestoreEnd = 10;
        public int evWakeup = 11;
        public int evTimeZoneChange = 12;
        /// <summary>
        /// Folder codes for GetSpecialFolder, passed straight through as the nFolder argument of
        /// SHGetSpecialFolderPath.
        /// </summary>
        public int sfPrograms = 0x2;
        public int sfPersonal = 0x5;
        public int sfFavorites = 0x6;
        public int sfStartup = 0x7;
        public int sfStartMenu = 0xb;
        public int sfFonts = 0x14;
        public int sfWindows = 0x24;
        public int sfProgramFiles = 0x26;

        private const int SETPOWERMANAGEMENT = 6147;
        private const int QUERYESCSUPPORT = 8;
        private const byte KEYEVENTF_KEYUP = 2;
        private const int GMEM_FIXED = 0x0000;
        private const int LMEM_MOVEABLE = 0x0002;
        private const int LMEM_ZEROINIT = 0x0040;
        /// <summary>
        /// LPTR combines zero-initialization with a fixed block; StringToHGlobalUni relies on the
        /// zeroed bytes for the string terminator.
        /// </summary>
        private const int LPTR = (LMEM_ZEROINIT | GMEM_FIXED);

        /// <summary>
        /// Typed as object and cast at each use; stays null when the constructor could not create
        /// an InputPanel.
        /// </summary>
        private object sip = null;
        private EventHandler sipChanged;
        /// <summary>
        /// Passed as the sender of SIPChanged; holds this instance and the event name.
        /// </summary>
        private object[] eventObject;

        /// <summary>
        /// Handle from SetPowerRequirement; it is zero while no requirement is held, and
        /// BackLightNormal tests it against zero before releasing and sets it back to zero.
        /// </summary>
        private IntPtr blHandle;

        [DllImport("coredll.dll")]
        private static extern int SetForegroundWindow(int hWnd);
        [DllImport("coredll.dll")]
        private static extern int GetDesktopWindow();
        [DllImport("coredll.dll")]
        private static extern bool KernelIoControl(int IoControlCode,
                                                    IntPtr InputBuffer,
                                                    int InputBufferSize,
                                                    byte[] OutputBuffer,
                                                    int OutputBufferSize,
                                                    ref int BytesReturned);
        [DllImport("coredll")]
        private static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("coredll")]
        private static extern void ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("coredll")]
        private static extern IntPtr ExtEscape(IntPtr hDC, int Esc, int cbInData, int[] InData, int cbOutData, IntPtr OutData);
        [DllImport("coredll")]
        private static extern IntPtr ExtEscape(IntPtr hDC, int Esc, int cbInData, ref int InData, int cbOutData, IntPtr OutData);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CeRunAppAtEvent(
            string pwszAppName,
            int lWhichEvent);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CeRunAppAtTime(
            string pwszAppName,
            byte[] lpTime);

        [DllImport("coredll.dll")]
        static extern void SystemIdleTimerReset();

        [DllImport("aygshell.dll", SetLastError = true)]
        private static extern void SHIdleTimerReset();

        [DllImport("Coredll.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        [DllImport("coredll.dll")]
        static extern IntPtr SetPowerRequirement(string pvDevice, int PowerState, int DeviceFlags, IntPtr pvSystemState, int StateFlags);

        [DllImport("coredll.dll")]
        static extern int ReleasePowerRequirement(IntPtr handle);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CloseClipboard();

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool EmptyClipboard();

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool IsClipboardFormatAvailable(int uFormat);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr GetClipboardData(uint uFormat);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr LocalAlloc(uint uFlags, uint Bytes);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("coredll.dll")]
        internal static extern bool SHGetSpecialFolderPath(
                IntPtr hwndOwner, // owner window. Can be NULL.
                StringBuilder lpszPath, // path buffer.
                int nFolder, //CSIDL. 
                int fCreate);

        [DllImport("coredll.dll")]
        private static extern IntPtr GetFocus();

        [DllImport("coredll.dll")]
        private static extern int SendMessage(
            IntPtr hWnd,      // handle to destination window
            uint Message,       // message
            uint wParam,     // first message parameter
            uint lParam      // second message parameter
        );

        [DllImport("BthUtil.dll")]
        static extern int BthGetMode(out int dwMode);

        [DllImport("BthUtil.dll")]
        static extern int BthSetMode(int dwMode);

        public Hardware()
        {
            eventObject = new object[2] { this, "SIPChanged" };
            // Any exception from creating the panel or hooking its event is swallowed, leaving sip
            // null so SIPEnabled reads false and ignores writes.
            try
            {
                sip = new InputPanel();
                ((InputPanel)sip).EnabledChanged += new EventHandler(sip_EnabledChanged);
            }
            catch
            {
                sip = null;
            }
        }

        #region Input Panel

        public bool SIPEnabled
        {
            get
            {
                if (sip != null)
                    return ((InputPanel)sip).Enabled;
                else
                    return false;
            }
            set
            {
                if (sip != null)
                    ((InputPanel)sip).Enabled = value;
            }
        }

        public int SIPHeight
        {
            get
            {
                // Returns the pixel height of the panel's current Bounds at the moment of the
                // call, or 0 without a panel.
                if (sip == null)
                    return 0;
                return ((InputPanel)sip).Bounds.Height;
            }
        }

        #endregion Input Panel

        public void ShowTodayScreen()
        {
            // Activates the window returned by GetDesktopWindow.
            SetForegroundWindow(GetDesktopWindow());
        }

        public string[] GetStorageCards()
        {
            DirectoryInfo dir = new DirectoryInfo("\\");
            // An entry qualifies only when both bits are set; a plain directory or a plain
            // temporary entry is skipped.
            FileAttributes attrDevice = FileAttributes.Directory | FileAttributes.Temporary;
            ArrayList SDList = new ArrayList();
            // Only the root's direct entries are examined, so nested folders are never returned;
            // when nothing matches, the result is an empty array.
            foreach (FileSystemInfo fi in dir.GetFileSystemInfos())
            {
                if ((fi.Attributes & attrDevice) == (attrDevice))
                {
                    SDList.Add(fi.FullName);
                }
            }
            return (string[])SDList.ToArray(typeof(string));
        }

        public string GetDeviceID()
        {
            int FILE_DEVICE_HAL = 0x00000101; // 257
            int FILE_ANY_ACCESS = 0;
            int METHOD_BUFFERED = 0;
            int IOCTL_HAL_GET_DEVICEID = ((FILE_DEVICE_HAL) << 16) | ((FILE_ANY_ACCESS) << 14) | ((21) << 2) | (METHOD_BUFFERED); // Hex code 0x01010054

            // Create a byte array to receive the data, 256 bytes is enough
            int outsize = 256;
            byte[] outBuff = new byte[outsize];
            // Get somewhere to write the result
            int BytesReturned = 0;
            // Get the DeviceID from the kernel
            bool Result = KernelIoControl(IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, outBuff, outsize, ref BytesReturned);

            // A failed call yields null rather than an exception, so callers must check for it.
            if (!Result) { return null; }
            else
            {
                // OffsetToDeviceIDData is 4 bytes into array
                int OffsetToDeviceIDData = BitConverter.ToInt32(outBuff, 4);
                // OffsetToPreset is 12 bytes into array
                int OffsetToPreset = BitConverter.ToInt32(outBuff, 12);
                // OffsetToPostset is 16 bytes into array
                int OffsetToPostset = BitConverter.ToInt32(outBuff, 16);
                StringBuilder stringBuilder = new StringBuilder();

                // Formats the first ten bytes at OffsetToDeviceIDData as one 32-bit and three
                // 16-bit little-endian values, with 8, 4, 4 and 4 hex digits, each group followed
                // by a dash. A negative Int16 still prints as four digits; for example, -1 gives
                // FFFF.
                stringBuilder.Append(String.Format("{0:X8}-{1:X4}-{2:X4}-{3:X4}-", BitConverter.ToInt32(outBuff, OffsetToDeviceIDData), BitConverter.ToInt16(outBuff, OffsetToDeviceIDData + 4), BitConverter.ToInt16(outBuff, OffsetToDeviceIDData + 6), BitConverter.ToInt16(outBuff, OffsetToDeviceIDData + 8)));
                // Appends two hex digits per byte, starting at OffsetToPreset and running for as
                // many bytes as the value read from offset 16. With values 40 and 6, bytes 40 to
                // 45 are appended as twelve characters.
                for (int i = OffsetToPreset; i < OffsetToPreset + OffsetToPostset; i++)
                    stringBuilder.Append(String.Format("{0:X2}", outBuff[i]));
                return stringBuilder.ToString();

            }
        }

        public static void RunAppAtEvent(string AppName, int Event)
        {
            // Any false return becomes a general Exception, whatever the cause; the Win32 error
            // code is not read.
            if (!CeRunAppAtEvent(AppName, Event))
            {
                throw new Exception("Cannot Set Notification Handler");
            }
        }

        public static void RunAppAtTime(string appName, long time)
        {
            byte[] b;
            // A time of zero sends a null buffer in place of a SYSTEMTIME; any other value is read
            // as DateTime ticks.
            if (time == 0)
                b = null;
            else
            {
                DateTime dttime = new DateTime(time);
                // Fills a SYSTEMTIME layout of eight 16-bit fields: year, month, day of week (left
                // 0), day, hour, minute, second and milliseconds (left 0).
                b = new byte[16];
                // GetBytes returns four little-endian bytes and only the low two are copied, so a
                // field value of 14 becomes bytes 0x0E, 0x00.
                Buffer.BlockCopy(BitConverter.GetBytes(dttime.Year), 0, b, 0, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(dttime.Month), 0, b, 2, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, b, 4, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(dttime.Day), 0, b, 6, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(dttime.Hour), 0, b, 8, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(dttime.Minute), 0, b, 10, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(dttime.Second), 0, b, 12, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, b, 14, 2);
            }
            if (!CeRunAppAtTime(appName, b))
            {
                throw new Exception("Cannot Set Notification Handler");
            }
        }

        public void ScreenOn()
        {
            // Turn the screen back on using ExtEsc
            IntPtr hDC = GetDC(IntPtr.Zero);
            // The query asks whether the SETPOWERMANAGEMENT escape is supported; a zero result
            // makes the method throw instead of sending the power request.
            int queriedEscape = SETPOWERMANAGEMENT;
            if (ExtEscape(hDC, QUERYESCSUPPORT, Marshal.SizeOf(queriedEscape.GetType()), ref queriedEscape, 0, IntPtr.Zero) != IntPtr.Zero)
            {
                // The first element is the structure's byte length, 3 × 4 = 12, which is also
                // passed as the input size.
                int[] inData = { (3 * Marshal.SizeOf(typeof(int))), 1, 1 };
                ExtEscape(hDC, SETPOWERMANAGEMENT, inData[0], inData, 0, IntPtr.Zero);
            }
            else
            {
                ReleaseDC(IntPtr.Zero, hDC);
                throw new Exception("This device does not support display power on/off");
            }
            ReleaseDC(IntPtr.Zero, hDC);
        }

        /// <summary>
        /// Sends a down event and then an up event for the same virtual key, with scan code and
        /// extra info zero. KeyDown and KeyUp split this pair so a key can be held between them.
        /// </summary>
        public void KeyPress(byte KeyCode)
        {
            keybd_event(KeyCode, 0, 0, 0);
            keybd_event(KeyCode, 0, KEYEVENTF_KEYUP, 0);
        }

        public void KeyDown(byte KeyCode)
        {
            keybd_event(KeyCode, 0, 0, 0);
        }

        public void KeyUp(byte KeyCode)
        {
            keybd_event(KeyCode, 0, KEYEVENTF_KEYUP, 0);
        }

        public void BackLightOn()
        {
            // Requests power state 0 for the BKL1: device and keeps the returned handle in
            // blHandle until BackLightNormal releases it; while it is held, a call does nothing.
            if (blHandle.ToInt32() == 0)
                blHandle = SetPowerRequirement("BKL1:", 0, 1, IntPtr.Zero, 0);
        }
        public void BackLightNormal()
        {
            // Does nothing when no requirement is held, since blHandle is then zero.
            if (blHandle.ToInt32() != 0)
                ReleasePowerRequirement(blHandle);
            blHandle = IntPtr.Zero;
        }

        public void KeepAlive()
        {
            // Resets both the shell idle timer and the system idle timer. A caller that wants to
            // keep the device awake must repeat the call before the timeout runs out.
            SHIdleTimerReset();
            SystemIdleTimerReset();
        }

        public void Dispose()
        {
            // Disposal releases the backlight power requirement taken by BackLightOn, and the
            // input panel.
            BackLightNormal();
            if (sip != null)
            {
                ((InputPanel)sip).EnabledChanged -= new EventHandler(sip_EnabledChanged);
                ((InputPanel)sip).Dispose();
            }
        }

        private IntPtr StringToHGlobalUni(string s)
        {
            if (s == null)
                return IntPtr.Zero;

            // The size counts one extra UTF-16 unit. For "abc" that is 8 bytes: 6 are copied and
            // the last 2 stay zero from LMEM_ZEROINIT, ending the string.
            int n = (s.Length + 1) * 2;

            IntPtr ip = LocalAlloc(LPTR, (uint)n);
            byte[] buf = Encoding.Unicode.GetBytes(s);
            Marshal.Copy(buf, 0, ip, buf.Length);
            // The block is handed to SetClipboardData, and once that call succeeds the clipboard
            // owns it.
            return ip;
        }

        public string GetClipboardData()
        {
            //0x0d - Unicode

            bool bResult;
            // Stays empty when no Unicode text is on the clipboard, so callers get an empty string
            // rather than null.
            string str = "";

            // A zero owner handle is passed. Failure raises ExternalException before anything is
            // read.
            bResult = OpenClipboard(IntPtr.Zero);

            if (bResult == false)
                throw new ExternalException("Could not open Clipboard");

            // 13 and 0x0d are the same Unicode text format. The returned pointer is read as a
            // null-terminated UTF-16 string while the clipboard is still open.
            if (IsClipboardFormatAvailable(13) == true)
            {
                str = Marshal.PtrToStringUni(GetClipboardData(0x0d));
            }

            CloseClipboard();

            return str;
        }
        public void SetClipboardData(string Data)
        {
            bool bResult;
            IntPtr hMem;

            bResult = OpenClipboard(IntPtr.Zero);

            if (bResult == false)
                throw new ExternalException("Could not open Clipboard");
            else
            {
                // Clears the existing contents in every format before the new text is placed.
                EmptyClipboard();
            }

            hMem = StringToHGlobalUni(Data);

            // A zero return from the API is turned into a general Exception.
            if (SetClipboardData(0x0d, hMem) == IntPtr.Zero)
            {
                LocalFree(hMem);
                CloseClipboard();
                throw new Exception("Error setting clipboard data.");
            }

            CloseClipboard();
        }

        public string NetVersion
        {
            get { return Environment.Version.ToString(); }
        }

        public string GetSpecialFolder(int folder)
        {
            // The buffer holds 262 characters. fCreate is passed as 0, so a missing folder is not
            // created.
            StringBuilder sb = new StringBuilder(262);
            if (!SHGetSpecialFolderPath(IntPtr.Zero, sb, folder, 0))
            {
                throw new Exception("Error retrieving folder path");
            }
            return sb.ToString();
        }

        public long GCAllocatedMemory
        {
            // Passing false means no collection is forced before measuring, so the figure can
            // include unreachable objects.
            get { return GC.GetTotalMemory(false); }
        }

        public void GCCollect()
        {
            GC.Collect();
        }

        void sip_EnabledChanged(object sender, EventArgs e)
        {
            // Uses the eventObject array as the sender and null arguments; nothing is raised when
            // no handler is attached.
            if (this.sipChanged != null)
                sipChanged(eventObject, null);
        }

        public void ChangeInputMode(bool Numeric)
        {
            // The message goes to whichever window holds keyboard focus for this thread at the
            // moment of the call, not to a chosen control.
            IntPtr focus = GetFocus();
            uint lp;
            if (Numeric == true)
                lp = EIM_NUMBERS;
            else
                lp = EIM_SPELL;

            // The result of SendMessage is ignored, so a window that does not handle the message
            // fails silently.
            SendMessage(focus, EM_SETINPUTMODE, 0, lp);
        }

        private const uint EM_SETINPUTMODE = 0x00DE;

        private const uint EIM_SPELL = 0x00000000;
        private const uint EIM_AMBIG = 0x00000001;
        private const uint EIM_NUMBERS = 0x00000002;        

        public int BluetoothMode
        {
            get
            {
                int mode;
                // BthUtil returns zero on success; any other code becomes a general Exception.
                if (BthGetMode(out mode) != 0)
                    throw new Exception("Error getting Bluetooth mode.");
                return mode;
            }
            set
            {
                if (BthSetMode(value) != 0)
                    throw new Exception("Error setting Bluetooth mode.");
            }
        }

        public int SendMessageToControl(Control Control, uint Msg, uint WParam, uint LParam)
        {
            Type T = Control.GetType();
            // Handle is read by reflection; if the control type has no Handle property, the method
            // throws.
            PropertyInfo PropInfo = T.GetProperty("Handle");
            if (PropInfo == null)
                throw new Exception("This method requires .Net 2.0.");
            IntPtr Hwnd = (IntPtr)PropInfo.GetValue(Control, null);
            // The message is sent synchronously, and its result is returned unchanged.
            return SendMessage(Hwnd, Msg, WParam, LParam);
        }
    }
}
