/*
 * Registry, System.Hardware and System.HardKeys on the device stand-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class DeviceTests
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test gets its own Registry
    /// object.
    /// </summary>
    readonly Registry.Registry registry = new Registry.Registry();

    /// <summary>
    /// Every key path in these tests is taken under the local machine root set here.
    /// </summary>
    public DeviceTests() { registry.RootKey(Registry.Registry.rtLocalMachine); }

    [Fact]
    public void RegistryKeysAreCreatedListedCountedAndDeletedWithWhatLiesUnderThem()
    {
        registry.CreateSubKey("", "Software\\Keys");
        registry.CreateSubKey("Software\\Keys", "b");
        // One call makes both A and Deep under it; the listing below shows only the keys directly
        // under Keys, so Deep is not in it.
        registry.CreateSubKey("Software\\Keys", "A\\Deep");
        Assert.Equal(new[] { "A", "b" }, registry.GetSubKeyNames("Software\\Keys"));
        // Paths are found whatever their case: SOFTWARE\\keys reaches Software\\Keys.
        Assert.Equal(2, registry.SubKeyCount("SOFTWARE\\keys"));
        // The name a matches A, and A goes together with Deep below it, which is why counting Deep
        // afterwards throws.
        registry.DeleteSubKeyTree("Software\\Keys", "a");
        Assert.Equal(new[] { "b" }, registry.GetSubKeyNames("Software\\Keys"));
        Assert.Throws<ExternalException>(() => registry.SubKeyCount("Software\\Keys\\A\\Deep"));
        // Keys still holds b here, and DeleteSubKey removes it along with b.
        registry.DeleteSubKey("Software", "Keys");
        Assert.Throws<ExternalException>(() => registry.SubKeyCount("Software\\Keys"));
    }

    [Fact]
    public void RegistryValuesOfEachKindAreWrittenReadListedAndDeleted()
    {
        const string key = "Software\\Values";
        registry.CreateSubKey("", key);
        registry.SetStringValue(key, "Name", "Uchuhiko");
        registry.SetDWordValue(key, "Count", -5);
        registry.SetBinaryValue(key, "Bytes", new byte[] { 1, 0, 255 });
        registry.SetMultiStringValue(key, "List", new[] { "a", "bc" });
        Assert.Equal("Uchuhiko", registry.GetString(key, "name"));
        Assert.Equal(-5, registry.GetInt(key, "Count"));
        Assert.Equal(new byte[] { 1, 0, 255 }, registry.GetBytesArray(key, "Bytes"));
        Assert.Equal(new[] { "a", "bc" }, registry.GetStringsArray(key, "List"));
        // GetValueKind names each kind by its registry type constant.
        Assert.Equal(new[] { "REG_SZ", "REG_DWORD", "REG_BINARY", "REG_MULTI_SZ" },
            new[] { "Name", "Count", "Bytes", "List" }.Select(name => registry.GetValueKind(key, name)));
        // Names come back in alphabetical order, not in the order they were written.
        Assert.Equal(new[] { "Bytes", "Count", "List", "Name" }, registry.GetValueNames(key));
        Assert.Equal(4, registry.ValueCount(key));
        registry.DeleteValue(key, "Name");
        // A missing value reads as an empty string, while deleting it a second time throws.
        Assert.Equal("", registry.GetString(key, "Name"));
        Assert.Throws<ArgumentException>(() => registry.DeleteValue(key, "Name"));
        Assert.Equal(3, registry.ValueCount(key));
        registry.SetMultiStringValue(key, "None", new string[0]);
        Assert.Empty(registry.GetStringsArray(key, "None"));
        // The value is written straight through coredll as type 1, REG_SZ, with the eight bytes of
        // Moon in UTF-16 and no terminating null, so GetString has to end the string at the data's
        // length.
        uint handle = 0;
        RegOpenKeyEx(Registry.Registry.rtLocalMachine, key, 0, 0, ref handle);
        byte[] unended = Encoding.Unicode.GetBytes("Moon");
        RegSetValueExW(handle, "Unended", 0, 1, unended, unended.Length);
        RegCloseKey(handle);
        Assert.Equal("Moon", registry.GetString(key, "Unended"));
    }

    [DllImport("coredll.dll")] static extern int RegOpenKeyEx(uint hKey, string subKey, int options, int sam, ref uint result);
    [DllImport("coredll.dll")] static extern int RegSetValueExW(uint hKey, string name, int reserved, int type, byte[] data, int size);
    [DllImport("coredll.dll")] static extern int RegCloseKey(uint hKey);

    [Fact]
    public void HardwareInputPanelClipboardDeviceIdFolderBluetoothAndBacklight()
    {
        System.Hardware hardware = new System.Hardware();
        List<object> changes = new List<object>();
        // The library raises its events with an object array as sender, whose second item is the
        // event name.
        hardware.SIPChanged += (sender, e) => changes.Add(((object[])sender)[1]);
        hardware.SIPEnabled = true;
        // Setting the same value again raises nothing, so changes holds a single entry.
        hardware.SIPEnabled = true;
        Assert.True(hardware.SIPEnabled);
        Assert.Equal(new object[] { "SIPChanged" }, changes);
        hardware.SetClipboardData("Ganymede ガニメデ");
        Assert.Equal("Ganymede ガニメデ", hardware.GetClipboardData());
        Assert.Matches("^[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}$", hardware.GetDeviceID());
        // A second Hardware object reports the same id, so the id does not change between
        // instances.
        Assert.Equal(hardware.GetDeviceID(), new System.Hardware().GetDeviceID());
        Assert.Equal("My Documents", Path.GetFileName(hardware.GetSpecialFolder(hardware.sfPersonal)));
        // An id that GetSpecialFolder does not know throws a plain Exception.
        Assert.Throws<Exception>(() => hardware.GetSpecialFolder(0x99));
        hardware.BluetoothMode = 1;
        Assert.Equal(1, hardware.BluetoothMode);
        // Two BackLightOn calls give one hold, BackLightNormal releases the requirement that this
        // hold took, as the backreference checks, and Dispose afterwards writes nothing more.
        Assert.Matches(@"^device: BKL1: held at power state D0 \(requirement (\d+)\)\ndevice: power requirement \1 released\n$",
            Running.Device(() => { hardware.BackLightOn(); hardware.BackLightOn(); hardware.BackLightNormal(); hardware.Dispose(); }));
        // As the constructor leaves it on a device without an input panel.
        typeof(System.Hardware).GetField("sip", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hardware, null);
        Assert.Equal(0, hardware.SIPHeight);
    }

    [Fact]
    public void HardKeysRaiseARegisteredKeyOnlyWhileTheFormIsActive()
    {
        Form form = null;
        // The form gets its own message loop on an STA thread, because message filters see only
        // messages that Application.Run pumps; the thread is a background one so it cannot keep
        // the test run alive.
        Thread thread = new Thread(() => { form = new Form(); Application.Run(form); });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        Assert.True(Running.WaitFor(() => form != null && form.IsHandleCreated && Form.ActiveForm == form));
        List<int> pressed = new List<int>();
        bool active = true;
        // SendKeys runs on the form's thread, so the keys reach the active form and pass through
        // that thread's message filter.
        Action<string> press = keys => form.Invoke((Action)(() => SendKeys.SendWait(keys)));
        form.Invoke((Action)(() =>
        {
            System.HardKeys hardKeys = new System.HardKeys(form, true, new[] { (int)Keys.A }, false);
            hardKeys.HardKeyPressed += (sender, e) => pressed.Add(hardKeys.KeyPressed);
            form.Activated += (sender, e) => active = true;
            form.Deactivate += (sender, e) => active = false;
        }));
        // Only A is registered, so b goes by and pressed gets one entry.
        press("ba");
        Assert.True(Running.WaitFor(() => pressed.Count == 1));
        Assert.Equal((int)Keys.A, pressed[0]);
        Form other = null;
        form.Invoke((Action)(() => { other = new Form(); other.Show(); }));
        Assert.True(Running.WaitFor(() => !active));
        // The absence of a press cannot be waited for, so the test sleeps and then checks that
        // nothing was added.
        press("a");
        Thread.Sleep(500);
        Assert.Single(pressed);
        form.Invoke((Action)(() => other.Close()));
        Assert.True(Running.WaitFor(() => active));
        press("a");
        Assert.True(Running.WaitFor(() => pressed.Count == 2));
        // Closing the form ends Application.Run and, with it, the thread.
        form.Invoke((Action)(() => form.Close()));
    }
}
