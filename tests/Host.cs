using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BriteLio.Extensions;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.ClosingLast", "Tests")]

namespace Tests
{
    /// <summary>
    /// The host as its start runs it, once for the whole test run: a host folder of its own with
    /// the built add-ons in its plugin folder, the stand-ins in place, --debug, and the window on
    /// its own thread. The tests act through the window's events and the add-on event hub.
    /// </summary>
    public static class Host
    {
        public const string Pad = "6f1d2b61-d5a0-11cf-bfc7-444553540000";
        public const string WheelGuid = "6f1d2b62-d5a0-11cf-bfc7-444553540000";
        public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "britelio-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly List<string> Titles = new List<string>();
        public static Form Form;
        public static bool SettingsAtInit;
        private static readonly StringWriter log = new StringWriter();

        static Host()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "plugins", "Backgrounds"));
            Directory.CreateDirectory(Path.Combine(Folder, "audio"));
            foreach (string dll in Directory.GetFiles(Path.Combine(Repo, "out", "plugins"), "*.dll"))
                File.Copy(dll, Path.Combine(Folder, "plugins", Path.GetFileName(dll)));
            File.Copy(Path.Combine(Repo, "out", "audio", "test.wav"), Path.Combine(Folder, "audio", "test.wav"));
            using (var blue = new Bitmap(20, 20))
            {
                using (Graphics g = Graphics.FromImage(blue))
                    g.Clear(Color.Blue);
                blue.Save(Path.Combine(Folder, "plugins", "Backgrounds", "blue.png"));
            }
            Devices(32767, 32767, 32767, "0000000000");
            // Absolute, so that pins written after the run has left the host's folder stay there.
            Environment.SetEnvironmentVariable("WIRINGPI_PINS", Path.Combine(Folder, "gpio"));
            Environment.SetEnvironmentVariable("DIRECTINPUT_DEVICES", Path.Combine(Folder, "devices.txt"));
            Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", "/usr/share/alsa/alsa.conf:" + Path.Combine(Repo, "stubs", "asound.conf"));
            Directory.SetCurrentDirectory(Folder);
            Console.SetOut(TextWriter.Synchronized(log));
            ExtensionCore.MainDirectory = Folder + Path.DirectorySeparatorChar;

            // The window's thread touches only locals: Host's statics wait for this constructor.
            var created = new ManualResetEvent(false);
            var titles = Titles;
            Form form = null;
            var ui = new Thread(() =>
            {
                form = BriteLio.Program.Start(new[] { "--debug" });
                form.TextChanged += (sender, e) => titles.Add(form.Text);
                created.Set();
                Application.Run(form);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            created.WaitOne();
            Form = form;

            // CrawlerClient's default control type is the keyboard, so its Init shows the dialog.
            Form settings = null;
            SettingsAtInit = WaitFor(() => (settings = Dialog()) != null, 15000);
            if (settings != null)
                Ui(() => ((Button)settings.AcceptButton).PerformClick());
            WaitFor(() => Log.Contains("Window shown"), 15000);
            InitConfig = File.ReadAllText(Path.Combine("config", "CrawlerClient.cfg"));
        }

        /// <summary>
        /// CrawlerClient's settings as its Init left them.
        /// </summary>
        public static string InitConfig { get; private set; }

        public static string Log
        {
            get { lock (log) return log.ToString(); }
        }

        /// <summary>
        /// Writes the DirectInput stand-in's file: the pad with the state given, and a wheel at rest.
        /// </summary>
        public static void Devices(int x, int y, int rz, string buttons)
        {
            // Written aside, then put in the file's place in one step: a controller read while the
            // file was half written would read as unplugged, its axes at 0.
            string file = Path.Combine(Folder, "devices.txt");
            File.WriteAllText(file + ".new", Pad + ";Test Pad;" + x + ";" + y + ";" + rz + ";" + buttons + "\n" + WheelGuid + ";Test Wheel;" + x + ";" + y + ";" + rz + ";" + buttons + "\n");
            if (File.Exists(file))
                File.Replace(file + ".new", file, null);
            else
                File.Move(file + ".new", file);
        }

        public static void Ui(Action action)
        {
            if (!WaitFor(() => Form.IsHandleCreated, 15000))
                throw new TimeoutException("The window has no handle.");
            Form.Invoke(action);
        }

        public static T Ui<T>(Func<T> f)
        {
            T result = default(T);
            Ui(() => { result = f(); });
            return result;
        }

        /// <summary>
        /// Raises one of the window's events (KeyDown, MouseClick, Paint, ...) as the system does.
        /// </summary>
        public static void Raise(string name, EventArgs e)
        {
            Ui(() => typeof(Control).GetMethod("On" + name, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(Form, new object[] { e }));
        }

        /// <summary>
        /// Hands an event of the add-on hub (Keyboard, Mouse, Plugin) to one add-on's handlers only,
        /// on the window's thread; with wait false it returns at once (for a handler that opens a dialog).
        /// </summary>
        public static void Fire(Type hub, string name, string addOn, object args, bool wait = true)
        {
            var handlers = ((Delegate)hub.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                .GetInvocationList().Where(d => d.Method.DeclaringType.Namespace == addOn).ToList();
            Assert.NotEmpty(handlers);
            Action call = () => handlers.ForEach(d => d.DynamicInvoke(args));
            if (wait)
                Ui(call);
            else
                Form.BeginInvoke(call);
        }

        public static Form Dialog()
        {
            return Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "Settings" && f.Visible));
        }

        public static Bitmap Paint()
        {
            Size size = Ui(() => Form.ClientSize);
            var bitmap = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
                Raise("Paint", new PaintEventArgs(g, new Rectangle(Point.Empty, size)));
            return bitmap;
        }

        /// <summary>
        /// A pin's level as the GPIO stand-in holds it.
        /// </summary>
        public static int Pin(int pin)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return int.Parse(File.ReadAllText(Path.Combine(Folder, "gpio", pin.ToString())).Trim());
                }
                catch (Exception) when (i < 20)
                {
                    Thread.Sleep(10);
                }
            }
        }

        public static void SetPin(int pin, int value)
        {
            File.WriteAllText(Path.Combine(Folder, "gpio", pin.ToString()), value + "\n");
        }

        /// <summary>
        /// Starts a program of the build under Mono, its standard output gathered in the builder.
        /// </summary>
        public static Process Run(string folder, string program, string args, StringBuilder output)
        {
            var info = new ProcessStartInfo("mono", program + " " + args) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };
            // A host of its own keeps its pins in its own folder.
            info.EnvironmentVariables.Remove("WIRINGPI_PINS");
            var process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            return process;
        }

        /// <summary>
        /// A host folder of its own: BriteLio.exe and the GPIO stand-in, and the add-ons named.
        /// </summary>
        public static string HostFolder(params string[] addOns)
        {
            string folder = Path.Combine(Path.GetTempPath(), "britelio-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "plugins"));
            foreach (string file in new[] { "BriteLio.exe", "libwiringPi.so" })
                File.Copy(Path.Combine(Repo, "out", file), Path.Combine(folder, file));
            foreach (string file in addOns)
                File.Copy(Path.Combine(Repo, "out", "plugins", file), Path.Combine(folder, "plugins", file));
            return folder;
        }

        /// <summary>
        /// Closes the top-level windows of that title as a window manager's close button does: X's
        /// WM_DELETE_WINDOW message sent to each. Returns whether there was one.
        /// </summary>
        public static bool CloseWindow(string title)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero), root, parent, children;
            int count;
            bool found = false;
            XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
            for (int i = 0; i < count; i++)
            {
                IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size), name;
                if (XFetchName(display, window, out name) != 0 && Marshal.PtrToStringAnsi(name) == title)
                {
                    var close = new XClientMessageEvent { type = 33, display = display, window = window, format = 32,
                        messageType = XInternAtom(display, "WM_PROTOCOLS", false), data0 = XInternAtom(display, "WM_DELETE_WINDOW", false) };
                    found = XSendEvent(display, window, false, IntPtr.Zero, ref close) != 0;
                }
            }
            XCloseDisplay(display);
            return found;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public bool sendEvent;
            public IntPtr display, window, messageType;
            public int format;
            public IntPtr data0, data1, data2, data3, data4;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11.so.6")]
        private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
        [DllImport("libX11.so.6")]
        private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")]
        private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent e);
        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        public static bool WaitFor(Func<bool> condition, int ms = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > ms)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>
    /// Runs the Closing collection last: closing the window ends the host that the others share.
    /// </summary>
    public class ClosingLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName == "Closing").ToList();
        }
    }
}
