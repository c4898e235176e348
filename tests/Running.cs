/*
 * Starts the program as Main does, on its own STA thread, and works it as a person would: routines
 * and clicks run on the form's thread and message boxes are answered. Also reads what the device
 * stand-in prints, and runs the simulator service stand-in as the program's proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dbasic;

public sealed class Running : IDisposable
{
    public readonly b4p App = (b4p)FormatterServices.GetUninitializedObject(typeof(b4p));
    public readonly Thread Thread;

    public Running()
    {
        Thread = new Thread(() => typeof(b4p).GetConstructor(new[] { typeof(string[]) }).Invoke(App, new object[] { new string[0] }));
        Thread.SetApartmentState(ApartmentState.STA);
        Thread.IsBackground = true;
        Thread.Start();
        Xunit.Assert.True(WaitFor(() => App.mainForm != null && App.mainForm.activeState, 60), "The program did not start.");
    }

    public T Get<T>(string name) { return (T)App.htControls[name]; }

    /// <summary>
    /// Runs the function on the form's thread, failing when the program does not answer.
    /// </summary>
    public T On<T>(Func<T> function)
    {
        IAsyncResult done = App.mainForm.BeginInvoke(function);
        Xunit.Assert.True(done.AsyncWaitHandle.WaitOne(30000), "The program does not answer.");
        return (T)App.mainForm.EndInvoke(done);
    }

    public void On(Action action) { On(() => { action(); return 0; }); }

    public Action Sub(string name) { return () => ((b4p.del0)App.htSubs[name])(); }

    public void Run(string sub) { On(Sub(sub)); }

    public void Click(string menu) { On(() => Get<MenuItem>(menu).PerformClick()); }

    /// <summary>
    /// Starts the action on the form's thread, presses the button of the message box that it shows
    /// and gives the box's text, or null when no box came.
    /// </summary>
    public string Answer(Action action, string button)
    {
        IAsyncResult done = App.mainForm.BeginInvoke(action);
        string text = null;
        WaitFor(() => (text = On(() => Press(button))) != null || done.IsCompleted);
        done.AsyncWaitHandle.WaitOne(5000);
        return text;
    }

    static string Press(string button)
    {
        foreach (Form box in Application.OpenForms)
            if (box.GetType().Name == "MessageBoxForm")
                foreach (Control c in box.Controls)
                    if (c is Button && c.Text == button)
                    {
                        ((Button)c).PerformClick();
                        return (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                    }
        return null;
    }

    public static bool WaitFor(Func<bool> condition, int seconds = 5)
    {
        for (int i = 0; i < seconds * 20; i++, Thread.Sleep(50))
            if (condition())
                return true;
        return false;
    }

    public void Dispose()
    {
        if (Thread.IsAlive)
            Answer(() => App.mainForm.Close(), "Yes");
        Thread.Join(5000);
    }

    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int fd2);
    [DllImport("libc")] static extern int close(int fd);

    /// <summary>
    /// What the device stand-in prints on standard error while the action runs.
    /// </summary>
    public static string Device(Action action)
    {
        string path = Path.GetTempFileName();
        using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Write))
        {
            int saved = dup(2);
            dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
            try { action(); }
            finally { dup2(saved, 2); close(saved); }
        }
        return File.ReadAllText(path);
    }

    /// <summary>
    /// The simulator service stand-in, taken as the proxy of the program's web requests.
    /// </summary>
    public sealed class Simulator : IDisposable
    {
        readonly Process process;

        public Simulator()
        {
            process = Process.Start(new ProcessStartInfo("mono", Path.Combine(Path.GetDirectoryName(typeof(Running).Assembly.Location), "SimulatorService.exe") + " 0")
                { UseShellExecute = false, RedirectStandardOutput = true });
            string listening = process.StandardOutput.ReadLine();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", int.Parse(listening.Substring(listening.LastIndexOf(':') + 1)));
        }

        /// <summary>
        /// The next request that the stand-in answered, with its status, or null if none comes.
        /// </summary>
        public string Request()
        {
            Task<string> line = process.StandardOutput.ReadLineAsync();
            return line.Wait(3000) ? line.Result : null;
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = null;
            process.Kill();
        }

        /// <summary>
        /// Takes a port where nothing listens for the proxy, as when the service does not answer.
        /// </summary>
        public static void Down()
        {
            TcpListener port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)port.LocalEndpoint).Port);
            port.Stop();
        }
    }
}
