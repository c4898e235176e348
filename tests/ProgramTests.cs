/*
 * The program's jobs, each through the program as Main starts it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dbasic;
using Xunit;

public sealed class ProgramTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts its own copy of the program
    /// and Dispose closes it again.
    /// </summary>
    readonly Running run = new Running();
    /// <summary>
    /// The fixed time that Choose puts in the picker; the URL, info text and UTC checks below all
    /// work from it.
    /// </summary>
    readonly DateTime local = new DateTime(2026, 3, 4, 10, 30, 0);

    public void Dispose() { run.Dispose(); }

    /// <summary>
    /// The picker's Value holds DateTime ticks, so the tests cast it to long and build a DateTime
    /// from it.
    /// </summary>
    ControlsExDevice.DateTimePicker Picker { get { return run.Get<ControlsExDevice.DateTimePicker>("_dtpick"); } }

    /// <summary>
    /// Sets the target and site by list index, the UTC box and the picker, all on the form's
    /// thread. The picker is set last so that it holds the fixed time whatever changing the box
    /// did. Setting Checked does not run the UTC routine; tests call it when they need the shift.
    /// </summary>
    void Choose(int target, int site, bool utc)
    {
        run.On(() =>
        {
            run.Get<ComboBox>("_cmbto").SelectedIndex = target;
            run.Get<ComboBox>("_cmbfrom").SelectedIndex = site;
            run.Get<CheckBox>("_chkutc").Checked = utc;
            Picker.Value = local.Ticks;
        });
    }

    [Fact]
    public void StartFillsTheListsAndTheSettings()
    {
        ComboBox targets = run.Get<ComboBox>("_cmbto"), sites = run.Get<ComboBox>("_cmbfrom");
        // Target and site lists hold 47 and 48 entries, and both start on their first entry.
        Assert.Equal(new[] { 47, 48, 0, 0 }, new[] { targets.Items.Count, sites.Items.Count, targets.SelectedIndex, sites.SelectedIndex });
        Assert.Equal("60", run.Get<ComboBox>("_cmbfov").SelectedItem);
        Assert.Equal("30", run.Get<ComboBox>("_cmbpercent").SelectedItem);
        // The default zone of +09.00 is what makes the UTC box take nine hours off below.
        Assert.Equal("+09.00", run.Get<TextBox>("_txtzt").Text);
    }

    [Fact]
    public void MenusOpenAndCloseTheSettingsAndTheAboutBox()
    {
        // The forms are fetched once so that the same objects are checked again after they are
        // closed and reopened.
        CEnhancedForm main = run.App.mainForm, settings = run.Get<CEnhancedForm>("_frmset"), about = run.Get<CEnhancedForm>("_frmabout");
        run.Click("_mnuset");
        Assert.True(Running.WaitFor(() => settings.activeState));
        run.Click("_mnuabout");
        Assert.True(Running.WaitFor(() => about.activeState));
        Assert.Contains(".NET Ver " + Environment.Version + "\r\n", run.Get<Label>("_lababout").Text);
        // Closing the about box gives activity back to the settings form, not to the main form.
        run.On(() => about.Close());
        Assert.True(Running.WaitFor(() => settings.activeState && !about.Visible));
        run.Click("_mnudone");
        Assert.True(Running.WaitFor(() => main.activeState && !settings.Visible));
        // A second round shows that both forms can be shown again after being closed.
        run.Click("_mnuset");
        Assert.True(Running.WaitFor(() => settings.activeState));
        run.Click("_mnuabout");
        Assert.True(Running.WaitFor(() => about.activeState));
    }

    [Fact]
    public void ImageClickSwitchesBetweenTheNormalAndTheStretchedView()
    {
        PictureBox image = run.Get<PictureBox>("_imgsim");
        Panel panel = run.Get<Panel>("_pansim");
        // The first click goes from the normal view to the stretched one, and the second click
        // goes back.
        run.Run("_imgsim_click");
        Assert.Equal(new object[] { 135, new Size(240, 135), PictureBoxSizeMode.StretchImage }, new object[] { panel.Height, image.Size, image.SizeMode });
        run.Run("_imgsim_click");
        Assert.Equal(new object[] { 250, new Size(800, 450), PictureBoxSizeMode.Normal }, new object[] { panel.Height, image.Size, image.SizeMode });
    }

    [Fact]
    public void UtcBoxShiftsThePickerByTheZoneAndNowFollowsIt()
    {
        Choose(0, 0, true);
        run.Run("_chkutc_click");
        // With zone +09.00, 10:30 local becomes 01:30.
        Assert.Equal(local.AddHours(-9), new DateTime((long)Picker.Value));
        run.Run("_buttnow_click");
        // With the UTC box on, Now gives the current UTC time; the five-second window allows for
        // how long the call takes.
        Assert.InRange(new DateTime((long)Picker.Value), DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow);
        run.On(() => run.Get<CheckBox>("_chkutc").Checked = false);
        // Turning UTC off again sets the picker to the current local time rather than adding nine
        // hours back to the old value.
        run.Run("_chkutc_click");
        Assert.InRange(new DateTime((long)Picker.Value), DateTime.Now.AddSeconds(-5), DateTime.Now);
        run.Run("_buttnow_click");
        Assert.InRange(new DateTime((long)Picker.Value), DateTime.Now.AddSeconds(-5), DateTime.Now);
    }

    [Fact]
    public void VgaDoublesThePlaceAndSizeOfEachControl()
    {
        Control[] controls = { run.Get<Control>("_buttnow"), run.Get<Control>("_label2"), run.Get<Control>("_chkutc"), run.Get<Control>("_imgset") };
        Rectangle[] before = controls.Select(c => c.Bounds).ToArray();
        Rectangle form = run.App.mainForm.Bounds;
        run.Run("_changetovga");
        // Each control's position and size double, while the main form's bounds stay the same.
        Assert.Equal(before.Select(b => new Rectangle(2 * b.X, 2 * b.Y, 2 * b.Width, 2 * b.Height)), controls.Select(c => c.Bounds));
        Assert.Equal(form, run.App.mainForm.Bounds);
    }

    [Fact]
    public void ImageMenuTellsWhatIsViewedAndOpensTheSettings()
    {
        ContextMenu menu = run.Get<PictureBox>("_imgsim").ContextMenu;
        Assert.Equal(new[] { "Image Info", "-", "Settings" }, menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
        Choose(9, 5, false);
        // Answer presses OK and returns the box text, which gives the view, the field of view, the
        // image size, the date and the kind of time.
        Assert.Equal("Viewing:\r\nJupiter from Earth\r\nField of view: 60°\r\nImage size: 800 x 450 px\r\n\r\n" +
            "Selected date & time:\r\nMar 04, 2026 10:30 (AM)\r\n(Local Time)\r\n", run.Answer(() => menu.MenuItems[0].PerformClick(), "OK"));
        // In percent mode the field-of-view line is replaced by the body size from the percent
        // list (30 by default). The UTC box changes the last line even though no click routine
        // runs.
        run.On(() =>
        {
            run.Get<RadioButton>("_radfov").Checked = false;
            run.Get<RadioButton>("_radpercent").Checked = true;
            run.Get<CheckBox>("_chkutc").Checked = true;
        });
        string info = run.Answer(() => menu.MenuItems[0].PerformClick(), "OK");
        Assert.Contains("\r\nBody size: 30% of image width\r\n", info);
        Assert.EndsWith("\r\n(Universal Time GMT)\r\n", info);
        run.On(() => menu.MenuItems[2].PerformClick());
        Assert.True(run.Get<Form>("_frmset").Visible);
    }

    [Fact]
    public void BacklightBoxHoldsTheBacklightAndReleasesIt()
    {
        run.On(() => run.Get<CheckBox>("_chkback").Checked = true);
        // The hold message carries a requirement number, and the later release message refers to
        // that number.
        Assert.Matches(@"BKL1: held at power state D0 \(requirement \d+\)", Running.Device(() => run.Run("_chkback_click")));
        run.On(() => run.Get<CheckBox>("_chkback").Checked = false);
        Assert.Matches(@"power requirement \d+ released", Running.Device(() => run.Run("_chkback_click")));
    }

    [Fact]
    public void ClosingAsksFirstThenReleasesTheBacklightAndWritesThePath()
    {
        Form main = run.App.mainForm;
        // Answering No cancels the close, so the form and its thread stay alive.
        Assert.Equal("Sure to close Uchuhiko?", run.Answer(() => main.Close(), "No"));
        Assert.True(main.Visible && run.Thread.IsAlive);
        run.On(() => run.Get<CheckBox>("_chkback").Checked = true);
        run.Run("_chkback_click");
        // Closing with the backlight held releases it before the program ends.
        Assert.Contains("released", Running.Device(() => run.Answer(() => main.Close(), "Yes")));
        // Once the thread has ended, the control table is empty and the program's path has been
        // written under the current user's registry key.
        Assert.True(run.Thread.Join(5000));
        Assert.Empty(run.App.htControls);
        Registry.Registry registry = new Registry.Registry();
        registry.RootKey(Registry.Registry.rtCurrentUser);
        Assert.Equal(run.App.b4pdir + "\\uchuhiko.exe", registry.GetString("Software\\ZalroVia\\Uchuhiko", "Path"));
    }

    [Fact]
    public void GoShowsTheSimulatorsPictureOfTheChosenView()
    {
        using (Running.Simulator simulator = new Running.Simulator())
        {
            Choose(9, 0, false);
            // The crafts box sets showsc=1 in the request.
            run.On(() => run.Get<CheckBox>("_chkcrafts").Checked = true);
            run.Run("_mnugo_click");
            // The hour is 10:30 minus the nine-hour zone, which gives hour=1 and minute=30.
            Assert.Equal("GET http://space.jpl.nasa.gov/cgi-bin/wspace?tbody=599&vbody=1001&month=3&day=4&year=2026&hour=1&minute=30" +
                "&rfov=60&bfov=30&fovmul=1&brite=1&showsc=1 200", simulator.Request());
            Assert.Equal(new Size(800, 450), run.Get<PictureBox>("_imgsim").Image.Size);
            // Zone +05.50 is read as five and a half hours and DST adds one more, so 10:30 minus
            // 6:30 gives hour=4 and minute=0.
            run.On(() => { run.Get<TextBox>("_txtzt").Text = "+05.50"; run.Get<NumericUpDown>("_numdst").Value = 1; });
            run.Run("_mnugo_click");
            Assert.StartsWith("GET http://space.jpl.nasa.gov/cgi-bin/wspace?tbody=599&vbody=1001&month=3&day=4&year=2026&hour=4&minute=0&", simulator.Request());
        }
    }

    [Fact]
    public void GoWithTheSameBodyAsTargetAndSiteSendsNothing()
    {
        using (Running.Simulator simulator = new Running.Simulator())
        {
            Choose(4, 5, false);
            // Sub is passed without being run so that Answer can start it and press OK on the
            // warning.
            Assert.Equal("Please select a different viewing site or target.", run.Answer(run.Sub("_mnugo_click"), "OK"));
            // No request reaches the service for this choice.
            Assert.Null(simulator.Request());
        }
    }

    [Fact]
    public void GoWithTheServiceDownSaysSoAndTheProgramGoesOn()
    {
        // Down points the proxy at a port that no longer listens, so every request fails.
        Running.Simulator.Down();
        try
        {
            const string offline = "Device is offline or service or desired image not currently available.";
            Assert.Equal(offline, run.Answer(run.Sub("_mnugo_click"), "OK"));
            // A second try gives the same message, which shows that a failed request leaves the
            // program working.
            Assert.Equal(offline, run.Answer(run.Sub("_mnugo_click"), "OK"));
            Assert.True(run.App.mainForm.Visible);
        }
        finally
        {
            // Clears the proxy so that later tests start without it.
            System.Net.WebRequest.DefaultWebProxy = null;
        }
    }

    [Fact]
    public void DoorReachesTheProgramsControlsAndRelaysTheirEvents()
    {
        Door.Object panel = new Door.Object(false);
        panel.FromControl(run.Get<Control>("_pansim"));
        Assert.Equal(true, panel.GetProperty("AutoScroll"));
        Door.Object picker = new Door.Object(false);
        // The picker is looked up by name in the program's control table.
        picker.FromLibrary("dtpick", "dtp", run.App.htControls);
        Assert.Equal("Custom", picker.GetProperty("Format"));
        Door.Event changed = new Door.Event(run.Get<ComboBox>("_cmbto"), "selectedindexchanged");
        object[] sender = null;
        changed.NewEvent += (s, e) => sender = (object[])s;
        run.On(() => run.Get<ComboBox>("_cmbto").SelectedIndex = 3);
        // The relayed event passes an array holding the Door.Event and the event name as its
        // sender.
        Assert.Equal(new object[] { changed, "NewEvent" }, sender);
        Assert.Same(EventArgs.Empty, changed.Data);
    }
}
