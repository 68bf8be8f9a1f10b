// Stand-in for Xamarin.Mac (AppKit NSApplication): a headless host that plays macOS and the user; not Xamarin's or Apple's code.
//
// NSApplication.Main(args) reads Info.plist and the storyboard it names (NSMainStoryboardFile) beside the
// app's assembly, creates the [Register("AppDelegate")] delegate and the initial controller, gives each
// [Outlet] a control (set up from the storyboard where it connects one), runs AwakeFromNib, ViewDidLoad,
// ViewWillAppear and DidFinishLaunching, then reads the user's actions from standard input, one a line:
//   type <outlet> <text>        put text in a field (raises Changed); no text clears it; #n for an outlet
//                               types into the n-th (0-based) shown editable text view (one made in code too)
//   check <outlet> on|off       set a check box; a change fires it like a click (see press)
//   press <outlet|title>        click a button, an outlet or any shown button by its title (one made in
//                               code too): a check box toggles, a radio button turns on; then Activated,
//                               its storyboard action and its storyboard segue fire
//   pick <outlet> <title|#n>    choose a popup or combo box item (title or 0-based index); it fires
//   row <outlet> <text|#n>      select a table or outline row (a cell's text or 0-based index); it fires
//   cell <outlet> <text|#n>     click the check box the table's or outline's delegate puts in that row
//                               (an outline lists all its items, depth first)
//   click <selector> [<outlet>] call the current controller's [Action]; the sender is the outlet, or the
//                               outlet named like the selector without "Click:"
//   segue <identifier>          PrepareForSegue, then present the dialog; it is current until closed
//   close                       close the current dialog
//   menu <title>                choose a main-menu item (About..., Quit..., Tools > License Details...)
//   answer <button title|#n>    queue the answer to the next alert (none queued: its first button)
//   choose [<path>]             queue what the next open panel returns (no path: Cancel; none: Cancel)
//   wait [<seconds>]            run posted work until the main queue and the thread pool (BackgroundWorker,
//                               Task.Run) are idle, or the seconds (600) pass; new Thread()s are not seen
//   show [<outlet>]             print a control's state (hidden also inside a hidden box), a table's rows
//                               (no outlet: the current window)
//   quit                        ask ApplicationShouldTerminate; Main returns once the app agrees
// Lines starting with # are ignored; at the end of input the app ends without asking. Output: "> " echoes a
// command, "[alert ...]", "[sheet ...]", "[closed ...]", "[open panel ...]" show what the user sees,
// "? " is a command the host cannot carry out, "! " an exception the app let through.
// BeginInvokeOnMainThread, await and BackgroundWorker completions run on this loop, between commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSApplication : NSResponder
    {
        public static NSApplication SharedApplication { get; internal set; } = new NSApplication();

        internal NSApplicationDelegate Delegate;
        public NSMenu MainMenu { get; set; }
        public NSWindow MainWindow => MacHost.MainWindow;

        /// <summary>
        /// Does nothing in this stub. In Xamarin.Mac, Init sets up the native runtime and has to
        /// run before other AppKit calls.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// The args are ignored here, and the caller's assembly is used to find the storyboard and
        /// registered types. In AppKit, Main starts the Cocoa run loop and does not return
        /// normally. This version returns once the host stops, after a quit that the delegate
        /// agrees to or at the end of input.
        /// </summary>
        public static void Main(string[] args)
        {
            MacHost.Run(Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Asks the delegate through ApplicationShouldTerminate, as AppKit does. On Now, this stub
        /// runs WillTerminate and makes Main return, where AppKit would exit the process. A Later
        /// reply only prints and leaves the app running, since the stub has no way to reply to that
        /// request afterwards.
        /// </summary>
        public void Terminate(NSObject sender)
        {
            MacHost.Terminate();
        }

        /// <summary>
        /// The body is empty. In AppKit this call ends a modal session started with RunModal and
        /// hands that session the code. Here no modal session exists, so nothing ends.
        /// </summary>
        public void StopModalWithCode(nint returnCode)
        {
        }

        /// <summary>
        /// The body is empty. In AppKit this call brings the application to the front.
        /// </summary>
        public void ActivateIgnoringOtherApps(bool flag)
        {
        }
    }

    internal static class MacHost
    {
        static readonly object gate = new object();
        static Queue<Action> posted = new Queue<Action>();
        static Queue<string> commands = new Queue<string>();
        static readonly List<NSTimer> timers = new List<NSTimer>();
        static readonly Queue<string> answers = new Queue<string>();
        static readonly Queue<string> paths = new Queue<string>();
        static readonly List<NSViewController> stack = new List<NSViewController>();
        static Thread mainThread;
        static volatile bool running;
        static bool inputEnded;
        static int busyAtStart;         // pool threads busy before the app started (the caller's own, a test runner's)
        static XDocument storyboard;
        static List<Assembly> assemblies;

        internal static bool IsMainThread => mainThread == null || Thread.CurrentThread == mainThread;
        internal static NSWindow MainWindow => running && stack.Count > 0 ? stack[0].View.Window : null;
        static NSViewController Current => stack[stack.Count - 1];

        internal static void Run(Assembly caller)
        {
            // A Mac user always has a Desktop folder; .NET reports none for a folder that doesn't exist.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Desktop"));
            Queue<string> input;
            lock (gate)
            {
                posted = new Queue<Action>();
                commands = input = new Queue<string>();
                timers.Clear();
                answers.Clear();
                paths.Clear();
                inputEnded = false;
            }
            stack.Clear();
            mainThread = Thread.CurrentThread;
            busyAtStart = 0;
            busyAtStart = BusyWorkers();
            operations = 0;
            running = true;
            NSBundle.Reset();
            NSApplication app = NSApplication.SharedApplication = new NSApplication();
            SynchronizationContext oldContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            try
            {
                assemblies = new List<Assembly> { caller };
                assemblies.AddRange(caller.GetReferencedAssemblies().Select(Assembly.Load));
                assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
                // A missing NSMainStoryboardFile entry falls back to Main.storyboard here. AppKit
                // loads no storyboard when that key is absent.
                string name = NSBundle.MainBundle.ObjectForInfoDictionary("NSMainStoryboardFile")?.ToString() ?? "Main";
                storyboard = XDocument.Load(Path.Combine(AppContext.BaseDirectory, name + ".storyboard"));
                app.MainMenu = MakeMenu(storyboard.Descendants("menu").FirstOrDefault(m => (string)m.Attribute("key") == "mainMenu"));
                app.Delegate = (NSApplicationDelegate)Create(FindType("AppDelegate"));
                NSViewController main = Instantiate(ById((string)storyboard.Root.Attribute("initialViewController")));
                Present(main, null, "window");
                Guard(() => app.Delegate?.DidFinishLaunching(new NSNotification()));
                var reader = Console.In;
                new Thread(() => ReadInput(reader, input)) { IsBackground = true, Name = "stdin" }.Start();
                Loop();
            }
            finally
            {
                running = false;
                mainThread = null;
                SynchronizationContext.SetSynchronizationContext(oldContext);
            }
        }

        static void ReadInput(TextReader reader, Queue<string> input)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                lock (gate)
                {
                    input.Enqueue(line);
                    Monitor.PulseAll(gate);
                }
            }
            lock (gate)
            {
                if (input == commands)
                {
                    inputEnded = true;
                    Monitor.PulseAll(gate);
                }
            }
        }

        // The main loop: posted work and timers first, then the next command.
        static void Loop()
        {
            while (running)
            {
                RunOne();
                if (!running)
                {
                    break;
                }
                string command = null;
                bool end = false;
                lock (gate)
                {
                    if (posted.Count > 0)
                    {
                        continue;
                    }
                    if (commands.Count > 0)
                    {
                        command = commands.Dequeue();
                    }
                    else if (inputEnded)
                    {
                        end = true;
                    }
                    else
                    {
                        Monitor.Wait(gate, 50);
                        continue;
                    }
                }
                if (end)
                {
                    Console.WriteLine("(end of input)");
                    Stop();
                }
                else
                {
                    Guard(() => Execute(command));
                }
            }
        }

        // Runs one posted action (true) or one due timer (false, as when nothing ran).
        static bool RunOne()
        {
            Action action = null;
            bool isPosted = false;
            lock (gate)
            {
                if (posted.Count > 0)
                {
                    action = posted.Dequeue();
                    isPosted = true;
                }
                else
                {
                    timers.RemoveAll(t => !t.Valid);
                    NSTimer timer = timers.FirstOrDefault(t => t.Due <= DateTime.UtcNow);
                    if (timer != null)
                    {
                        timer.Due = DateTime.UtcNow.AddSeconds(timer.Interval);
                        action = () => timer.Block(timer);
                    }
                }
            }
            if (action != null)
            {
                Guard(action);
            }
            return isPosted;
        }

        internal static void Post(Action action)
        {
            if (!running)
            {
                action();
                return;
            }
            lock (gate)
            {
                posted.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        internal static void Invoke(Action action)
        {
            if (!running || IsMainThread)
            {
                action();
                return;
            }
            var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                done.Set();
            });
            while (!done.Wait(100) && running)
            {
            }
            if (error != null)
            {
                throw error;
            }
        }

        internal static void AddTimer(NSTimer timer)
        {
            lock (gate)
            {
                timers.Add(timer);
            }
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (UserError ex)
            {
                Console.WriteLine("? " + ex.Message);
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                string where = ex.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
                Console.WriteLine("! " + ex.GetType().Name + ": " + ex.Message + (where == null ? "" : " (" + where + ")"));
            }
        }

        internal static void Terminate()
        {
            if (!running)
            {
                return;
            }
            NSApplication app = NSApplication.SharedApplication;
            NSApplicationTerminateReply reply = app.Delegate == null ? NSApplicationTerminateReply.Now : app.Delegate.ApplicationShouldTerminate(app);
            Console.WriteLine("[terminate] " + reply);
            if (reply == NSApplicationTerminateReply.Now)
            {
                Stop();
            }
        }

        static void Stop()
        {
            if (running)
            {
                Guard(() => NSApplication.SharedApplication.Delegate?.WillTerminate(new NSNotification()));
                running = false;
                Console.WriteLine("[terminated]");
            }
        }

        // ---- storyboard ----

        static XElement ById(string id)
        {
            return storyboard.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == id) ?? throw new InvalidOperationException("storyboard has no object " + id);
        }

        static Type FindType(string name)
        {
            foreach (Assembly assembly in assemblies.Distinct())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                Type type = types.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == name && typeof(NSObject).IsAssignableFrom(t));
                if (type != null)
                {
                    return type;
                }
            }
            throw new InvalidOperationException("no class is registered as " + name);
        }

        static object Create(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            ConstructorInfo handle = type.GetConstructor(flags, null, new[] { typeof(IntPtr) }, null);
            if (handle != null)
            {
                return handle.Invoke(new object[] { IntPtr.Zero });
            }
            return Activator.CreateInstance(type, true);
        }

        static IEnumerable<PropertyInfo> Outlets(Type type)
        {
            for (; type != null && type != typeof(NSViewController); type = type.BaseType)
            {
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (property.GetCustomAttribute<OutletAttribute>() != null)
                    {
                        yield return property;
                    }
                }
            }
        }

        // Storyboard element names of the controls a scene may hold besides its outlets.
        static readonly Dictionary<string, Type> kinds = new Dictionary<string, Type>
        {
            ["button"] = typeof(NSButton), ["textField"] = typeof(NSTextField), ["secureTextField"] = typeof(NSSecureTextField),
            ["popUpButton"] = typeof(NSPopUpButton), ["comboBox"] = typeof(NSComboBox), ["box"] = typeof(NSBox),
            ["tableView"] = typeof(NSTableView), ["outlineView"] = typeof(NSOutlineView), ["tabView"] = typeof(NSTabView),
            ["progressIndicator"] = typeof(NSProgressIndicator)
        };

        // Creates a scene's controller, its view with the scene's controls, its outlets, then AwakeFromNib.
        static NSViewController Instantiate(XElement scene)
        {
            var controller = (NSViewController)Create(FindType((string)scene.Attribute("customClass")));
            var made = new Dictionary<XElement, object>();
            // Every controller's view gets a fixed 600 by 400 frame in this stub, where AppKit
            // takes the frame from the view in the storyboard.
            controller.ViewField = new NSView(new CGRect(0, 0, 600, 400));
            foreach (PropertyInfo property in Outlets(controller.GetType()))
            {
                XElement connection = scene.Elements("connections").Elements("outlet").FirstOrDefault(o => (string)o.Attribute("property") == property.Name);
                object value = null;
                try
                {
                    // An outlet the storyboard does not connect still gets a newly created object
                    // of the property's type. In AppKit an unconnected outlet stays null.
                    value = connection != null ? Make(ById((string)connection.Attribute("destination")), property.PropertyType, made) : Create(property.PropertyType);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("! outlet " + property.Name + ": " + ex.Message);
                }
                property.SetValue(controller, value);
                if (value is NSView view && view.Superview == null)
                {
                    // in the box that holds it in the storyboard, else in the controller's view
                    XElement box = connection == null ? null : ById((string)connection.Attribute("destination")).Ancestors().FirstOrDefault(a => kinds.ContainsKey(a.Name.LocalName));
                    (box == null ? controller.ViewField : (NSView)Make(box, kinds[box.Name.LocalName], made)).AddSubview(view);
                }
            }
            // Storyboard controls reached by no outlet are made only for the element kinds listed
            // in kinds, and they all land in the view they end up under. AppKit builds every view
            // in the scene with its own frame and place.
            foreach (XElement element in scene.Elements("view").Descendants().Where(e => kinds.ContainsKey(e.Name.LocalName)))
            {
                if (!made.ContainsKey(element))
                {
                    controller.ViewField.AddSubview((NSView)Make(element, kinds[element.Name.LocalName], made));
                }
            }
            Guard(controller.AwakeFromNib);
            return controller;
        }

        static string Attr(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? (string)element.Elements().FirstOrDefault(e => (string)e.Attribute("key") == "cell" || (string)e.Attribute("key") == "headerCell")?.Attribute(name);
        }

        // A storyboard object: its title, state, items, columns, tabs and action.
        static object Make(XElement element, Type type, Dictionary<XElement, object> made)
        {
            if (made.TryGetValue(element, out object done))
            {
                return done;
            }
            if (kinds.TryGetValue(element.Name.LocalName, out Type kind) && type.IsAssignableFrom(kind))
            {
                type = kind;
            }
            object value = made[element] = Create(type);
            string title = Attr(element, "title");
            switch (value)
            {
                case NSPopUpButton popup:
                    XElement[] items = element.Descendants("menuItem").ToArray();
                    popup.Menu.ItemList.AddRange(items.Select(i => new NSMenuItem((string)i.Attribute("title"))));
                    popup.Selected = Array.FindIndex(items, i => (string)i.Attribute("state") == "on");
                    break;
                case NSButton button:
                    button.Title = title ?? "";
                    button.State = Attr(element, "state") == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
                    button.ButtonType = Attr(element, "type") == "check" ? NSButtonType.Switch : Attr(element, "type") == "radio" ? NSButtonType.Radio : button.ButtonType;
                    break;
                case NSComboBox combo:
                    combo.Values.AddRange(element.Descendants("string").Select(s => new NSString(s.Value)));
                    break;
                case NSTextField field:
                    field.StringValue = title ?? "";
                    break;
                case NSBox box:
                    box.Title = title ?? "";
                    break;
                case NSTableColumn column:
                    column.Title = title ?? "";
                    break;
                case NSTabViewItem tab:
                    tab.Label = (string)element.Attribute("label") ?? "";
                    break;
                case NSTableView table:
                    table.Columns.AddRange(element.Descendants("tableColumn").Select(c => (NSTableColumn)Make(c, typeof(NSTableColumn), made)));
                    break;
                case NSTabView tabView:
                    tabView.ItemList.AddRange(element.Descendants("tabViewItem").Select(t => (NSTabViewItem)Make(t, typeof(NSTabViewItem), made)));
                    tabView.Select(tabView.Item(0));
                    break;
            }
            if (value is NSView view)
            {
                view.Hidden = (string)element.Attribute("hidden") == "YES";
            }
            if (value is NSControl control)
            {
                control.Enabled = (string)element.Attribute("enabled") != "NO";
                control.Tag = (int?)element.Attribute("tag") ?? 0;
                control.ActionSelector = (string)element.Elements("connections").Elements("action").FirstOrDefault()?.Attribute("selector");
                control.Segue = element.Elements("connections").Elements("segue").FirstOrDefault();
            }
            return value;
        }

        static NSMenu MakeMenu(XElement element)
        {
            if (element == null)
            {
                return null;
            }
            var menu = new NSMenu((string)element.Attribute("title") ?? "");
            foreach (XElement itemElement in element.Elements("items").Elements("menuItem"))
            {
                var item = new NSMenuItem((string)itemElement.Attribute("title") ?? "");
                item.ActionSelector = (string)itemElement.Elements("connections").Elements("action").FirstOrDefault()?.Attribute("selector");
                item.Segue = itemElement.Elements("connections").Elements("segue").FirstOrDefault();
                item.Submenu = MakeMenu(itemElement.Elements("menu").FirstOrDefault());
                menu.AddItem(item);
            }
            return menu;
        }

        static void PerformSegue(XElement segue, NSObject sender)
        {
            NSViewController source = Current;
            NSViewController destination = Instantiate(ById((string)segue.Attribute("destination")));
            var storyboardSegue = new NSStoryboardSegue((string)segue.Attribute("identifier"), destination);
            Guard(() => source.PrepareForSegue(storyboardSegue, sender ?? source));
            Present(destination, source, (string)segue.Attribute("kind") ?? "sheet");
        }

        internal static void Present(NSViewController controller, NSViewController presenter, string kind)
        {
            controller.PresentingViewController = presenter;
            // The new window's title is the bundle name for the first window and empty for
            // dialogs. AppKit takes a window's title from its storyboard window controller.
            var window = new NSWindow { ContentViewController = controller };
            if (presenter == null)
            {
                window.Title = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleName")?.ToString() ?? "";
            }
            NSView view = null;
            Guard(() => view = controller.View);
            (view ?? (controller.ViewField ??= new NSView())).window = window;
            stack.Add(controller);
            Guard(controller.ViewWillAppear);
            Console.WriteLine("[" + kind + " " + Name(controller) + "]");
            if (presenter != null)
            {
                PrintTexts(controller, controller.ViewField);
            }
        }

        internal static void Dismiss(NSViewController controller)
        {
            int index = stack.IndexOf(controller);
            while (index > 0 && stack.Count > index)
            {
                NSViewController top = Current;
                stack.RemoveAt(stack.Count - 1);
                Guard(top.ViewWillDisappear);
                Console.WriteLine("[closed " + Name(top) + "]");
            }
        }

        static string Name(NSObject controller)
        {
            return controller.GetType().GetCustomAttribute<RegisterAttribute>()?.Name ?? controller.GetType().Name;
        }

        static void PrintTexts(NSViewController controller, NSView view)
        {
            foreach (NSView sub in view.Subviews)
            {
                if (sub.Hidden)
                {
                    continue;
                }
                string text = sub is NSPopUpButton ? null : sub is NSButton button ? button.Title : sub is NSTextField field ? field.StringValue : null;
                if (!string.IsNullOrEmpty(text))
                {
                    string outlet = Outlets(controller.GetType()).FirstOrDefault(p => p.GetValue(controller) == sub)?.Name;
                    Console.WriteLine("  " + (outlet == null ? "" : outlet + ": ") + text);
                }
                PrintTexts(controller, sub);
            }
        }

        // ---- alerts and panels ----

        internal static nint ShowAlert(NSAlertStyle style, string message, string information, string[] buttons)
        {
            if (buttons.Length == 0)
            {
                buttons = new[] { "OK" };
            }
            string answer;
            lock (gate)
            {
                answer = answers.Count > 0 ? answers.Dequeue() : null;
            }
            int index = answer == null ? 0 : Index(buttons, answer);
            Console.WriteLine("[alert " + style + "] " + message);
            if (!string.IsNullOrEmpty(information))
            {
                Console.WriteLine("  " + information);
            }
            Console.WriteLine("  buttons: " + string.Join(" | ", buttons) + " -> " + buttons[Math.Max(index, 0)] + (index < 0 ? " (no button " + answer + ")" : ""));
            return 1000 + Math.Max(index, 0);
        }

        internal static string ChoosePath(string kind)
        {
            string path;
            lock (gate)
            {
                path = paths.Count > 0 ? paths.Dequeue() : null;
            }
            Console.WriteLine("[open panel: " + kind + "] -> " + (path ?? "Cancel"));
            return path;
        }

        // "#n" is an index; otherwise the first title equal to the text (ignoring case).
        static int Index(IList<string> titles, string text)
        {
            if (text.StartsWith("#") && int.TryParse(text.Substring(1), out int n))
            {
                return n >= 0 && n < titles.Count ? n : -1;
            }
            for (int i = 0; i < titles.Count; i++)
            {
                if (string.Equals(titles[i]?.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        // ---- waiting for the app's work ----

        static int BusyWorkers()
        {
            ThreadPool.GetAvailableThreads(out int available, out int io);
            ThreadPool.GetMaxThreads(out int max, out int maxIo);
            return max - available - busyAtStart;
        }

        static void WaitIdle(double seconds)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
            int quiet = 0;
            while (running && DateTime.UtcNow < deadline)
            {
                if (RunOne())
                {
                    quiet = 0;
                    continue;
                }
                lock (gate)
                {
                    quiet = posted.Count == 0 && Volatile.Read(ref operations) <= 0 && BusyWorkers() <= 0 && ThreadPool.PendingWorkItemCount == 0 ? quiet + 1 : 0;
                }
                if (quiet >= 5)
                {
                    Console.WriteLine("wait: done");
                    return;
                }
                lock (gate)
                {
                    if (posted.Count == 0)
                    {
                        Monitor.Wait(gate, 20);
                    }
                }
            }
            Console.WriteLine(running ? "wait: timed out" : "wait: app terminated");
        }

        // ---- the user's commands ----

        static void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return;
            }
            Console.WriteLine("> " + line);
            string[] parts = line.Split(new[] { ' ' }, 2);
            string verb = parts[0].ToLowerInvariant();
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            string[] args = rest.Split(new[] { ' ' }, 2);
            string target = args[0];
            string value = args.Length > 1 ? args[1].Trim() : "";
            switch (verb)
            {
                case "type":
                    Type(target.StartsWith("#") ? EditableText(target) : Find(target), value);
                    break;
                case "check":
                    var box = Find(target) as NSButton ?? throw new UserError(target + " is not a button");
                    NSCellStateValue state = value.ToLowerInvariant() == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
                    if (box.State == state)
                    {
                        Console.WriteLine(target + ": already " + state);
                    }
                    else if (Usable(box))
                    {
                        box.State = state;
                        Console.WriteLine(target + ": " + box.State);
                        Fire(box);
                    }
                    break;
                case "press":
                    Click(FindButton(rest));
                    break;
                case "pick":
                    Pick(Find(target), target, value);
                    break;
                case "row":
                case "cell":
                    Row(Find(target) as NSTableView ?? throw new UserError(target + " is not a table"), target, value, verb == "cell");
                    break;
                case "click":
                    CallAction(Current, target.EndsWith(":") ? target : target + ":", value.Length > 0 ? Find(value) : null);
                    break;
                case "segue":
                    PerformSegue(storyboard.Descendants("segue").FirstOrDefault(s => (string)s.Attribute("identifier") == rest) ?? throw new UserError("no segue " + rest), null);
                    break;
                case "close":
                    if (stack.Count > 1)
                    {
                        Dismiss(Current);
                    }
                    break;
                case "menu":
                    Menu(rest);
                    break;
                case "answer":
                    lock (gate)
                    {
                        answers.Enqueue(rest);
                    }
                    break;
                case "choose":
                    lock (gate)
                    {
                        paths.Enqueue(rest.Length > 0 ? rest : null);
                    }
                    break;
                case "wait":
                    WaitIdle(rest.Length > 0 ? double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture) : 600);
                    break;
                case "show":
                    Console.WriteLine(rest.Length == 0 ? "window: " + Current.View.Window?.Title + " (" + Name(Current) + ")" : target + ": " + Describe(Find(target)));
                    break;
                case "quit":
                    Terminate();
                    break;
                default:
                    Console.WriteLine("? unknown command: " + verb);
                    break;
            }
        }

        // An outlet of the current controller, else of a window below it.
        static object Find(string name)
        {
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                PropertyInfo property = Outlets(stack[i].GetType()).FirstOrDefault(p => p.Name == name)
                    ?? Outlets(stack[i].GetType()).FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (property != null)
                {
                    return property.GetValue(stack[i]) ?? throw new UserError("outlet " + name + " is empty");
                }
            }
            throw new UserError("no outlet " + name + " in " + Name(Current));
        }

        static NSButton FindButton(string name)
        {
            try
            {
                if (Find(name) is NSButton outlet)
                {
                    return outlet;
                }
            }
            catch (UserError)
            {
            }
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                NSButton button = Views(stack[i].ViewField).OfType<NSButton>().LastOrDefault(b => !b.Hidden && string.Equals(b.Title, name, StringComparison.OrdinalIgnoreCase));
                if (button != null)
                {
                    return button;
                }
            }
            throw new UserError("no button " + name);
        }

        static IEnumerable<NSView> Views(NSView view)
        {
            if (view == null)
            {
                yield break;
            }
            yield return view;
            foreach (NSView sub in view.Subviews.Concat(view is NSScrollView scroll && scroll.DocumentView != null ? new[] { scroll.DocumentView } : new NSView[0]).SelectMany(Views))
            {
                yield return sub;
            }
        }

        // "#n": the n-th shown editable text view of the current window (none of its enclosing views hidden).
        static NSText EditableText(string target)
        {
            int index = int.Parse(target.Substring(1));
            return Views(Current.ViewField).OfType<NSTextView>().Where(t => t.Editable && !Hides(t)).ElementAtOrDefault(index)
                ?? throw new UserError("no editable text view " + target);
        }

        static bool Hides(NSView view)
        {
            return Views(Current.ViewField).Any(v => v.Hidden && Views(v).Contains(view));
        }

        static void Type(object control, string text)
        {
            switch (control)
            {
                case NSTextField field:
                    field.StringValue = text;
                    field.RaiseChanged();
                    break;
                case NSText textView:
                    textView.Value = text;
                    break;
                default:
                    throw new UserError("cannot type into " + control.GetType().Name);
            }
            Console.WriteLine("typed " + text.Length + " characters");
        }

        static bool Usable(NSControl control)
        {
            if (control.Enabled && !control.Hidden)
            {
                return true;
            }
            Console.WriteLine("(" + (control.Hidden ? "hidden" : "disabled") + ": nothing happens)");
            return false;
        }

        // A user's click: a check box toggles, a radio button turns on (its siblings off); then it fires.
        static void Click(NSControl control)
        {
            if (!Usable(control))
            {
                return;
            }
            if (control is NSButton button && !(control is NSPopUpButton))
            {
                if (button.ButtonType == NSButtonType.Switch)
                {
                    button.State = button.State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
                }
                else if (button.ButtonType == NSButtonType.Radio)
                {
                    foreach (NSButton other in button.Superview?.Subviews.OfType<NSButton>() ?? new NSButton[0])
                    {
                        if (other.ButtonType == NSButtonType.Radio)
                        {
                            other.State = NSCellStateValue.Off;
                        }
                    }
                    button.State = NSCellStateValue.On;
                }
                Console.WriteLine("pressed " + (button.Title.Length > 0 ? button.Title : "button") + (button.ButtonType == NSButtonType.Switch || button.ButtonType == NSButtonType.Radio ? ": " + button.State : ""));
            }
            Fire(control);
        }

        // What a control does when the user works it: Activated, its storyboard action, its segue.
        static void Fire(NSControl control)
        {
            control.RaiseActivated();
            if (control.ActionSelector != null)
            {
                CallAction(Owner(control), control.ActionSelector, control);
            }
            if (control.Segue != null)
            {
                PerformSegue(control.Segue, control);
            }
        }

        static NSViewController Owner(NSView view)
        {
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                if (Views(stack[i].ViewField).Contains(view))
                {
                    return stack[i];
                }
            }
            return Current;
        }

        static void CallAction(NSObject target, string selector, object sender)
        {
            MethodInfo method = null;
            for (Type type = target.GetType(); type != null && method == null; type = type.BaseType)
            {
                method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.GetCustomAttribute<ActionAttribute>()?.Selector == selector);
            }
            if (method == null)
            {
                throw new UserError("no action " + selector + " in " + Name(target));
            }
            if (sender == null && target is NSViewController controller)
            {
                string outlet = selector.EndsWith("Click:") ? selector.Substring(0, selector.Length - 6) : selector.TrimEnd(':');
                sender = Outlets(controller.GetType()).FirstOrDefault(p => p.Name == outlet)?.GetValue(controller) ?? controller;
            }
            Console.WriteLine("action " + selector);
            method.Invoke(target, new[] { sender });
        }

        static void Pick(object control, string name, string item)
        {
            if (control is NSControl usable && !Usable(usable))
            {
                return;
            }
            switch (control)
            {
                case NSPopUpButton popup:
                    int index = Index(popup.Menu.ItemList.Select(i => i.Text).ToList(), item);
                    if (index < 0 || !popup.Menu.ItemList[index].Enabled || popup.Menu.ItemList[index].IsSeparatorItem)
                    {
                        throw new UserError(name + " has no item " + item + " to pick");
                    }
                    popup.Selected = index;
                    break;
                case NSComboBox combo:
                    int value = Index(combo.Values.Select(v => v.ToString()).ToList(), item);
                    if (value < 0)
                    {
                        throw new UserError(name + " has no item " + item + " to pick");
                    }
                    combo.SelectItem(value);
                    break;
                default:
                    throw new UserError(name + " is not a popup or combo box");
            }
            Console.WriteLine(name + ": " + Describe(control));
            Fire((NSControl)control);
        }

        static string RowText(NSTableView table, int row)
        {
            return string.Join(" | ", table.RowViews(row).Select(v => v is NSTableCellView cell ? cell.TextField?.StringValue : (v as NSTextField)?.StringValue));
        }

        static void Row(NSTableView table, string name, string which, bool checkBox)
        {
            int count = table.RowCount;
            List<string> rows = Enumerable.Range(0, count).Select(r => RowText(table, r)).ToList();
            int row = which.StartsWith("#") ? Index(rows, which) : rows.FindIndex(r => r.Split(" | ").Any(c => string.Equals(c.Trim(), which, StringComparison.OrdinalIgnoreCase)));
            if (row < 0)
            {
                throw new UserError(name + " has no row " + which);
            }
            if (checkBox)
            {
                NSButton button = table.RowViews(row).SelectMany(Views).OfType<NSButton>().FirstOrDefault() ?? throw new UserError("row " + row + " has no check box");
                Click(button);
                return;
            }
            if (!table.Enabled || !table.SelectRow(row))
            {
                Console.WriteLine(name + ": row " + row + " cannot be selected");
                return;
            }
            table.SelectedRow = table.ClickedRow = row;
            Console.WriteLine(name + ": row " + row + " selected: " + rows[row]);
            Fire(table);
        }

        static void Menu(string title)
        {
            NSMenuItem item = MenuItems(NSApplication.SharedApplication.MainMenu).FirstOrDefault(i => string.Equals(i.Text, title, StringComparison.OrdinalIgnoreCase))
                ?? throw new UserError("no menu item " + title);
            if (!item.Enabled)
            {
                Console.WriteLine("(disabled: nothing happens)");
                return;
            }
            item.RaiseActivated();
            if (item.Segue != null)
            {
                PerformSegue(item.Segue, item);
            }
            else if (item.ActionSelector == "terminate:")
            {
                Terminate();
            }
            else if (item.ActionSelector != null)
            {
                CallAction(Current, item.ActionSelector, item);
            }
        }

        static IEnumerable<NSMenuItem> MenuItems(NSMenu menu)
        {
            foreach (NSMenuItem item in menu?.ItemList ?? new List<NSMenuItem>())
            {
                yield return item;
                foreach (NSMenuItem sub in MenuItems(item.Submenu))
                {
                    yield return sub;
                }
            }
        }

        static string Describe(object control)
        {
            string flags = (control is NSView view && (view.Hidden || Hides(view)) ? " [hidden]" : "") + (control is NSControl c && !c.Enabled ? " [disabled]" : "");
            switch (control)
            {
                case NSPopUpButton popup:
                    return "\"" + popup.SelectedItem?.Text + "\" of [" + string.Join(", ", popup.Menu.ItemList.Select(i => i.Text)) + "]" + flags;
                case NSButton button:
                    return "\"" + button.Title + "\" " + button.State + flags;
                case NSComboBox combo:
                    return "\"" + combo.StringValue + "\" of [" + string.Join(", ", combo.Values) + "]" + flags;
                case NSTextField field:
                    return "\"" + field.StringValue + "\"" + flags;
                case NSText text:
                    return "\"" + text.Value + "\"" + flags;
                case NSTableView table:
                    int count = table.RowCount;
                    return count + " rows" + flags + string.Concat(Enumerable.Range(0, count).Select(r => "\n  " + r + ": " + RowText(table, r)));
                case NSTabView tabs:
                    return "tab \"" + tabs.Selected?.Label + "\"" + flags;
                case NSProgressIndicator progress:
                    return progress.DoubleValue + (progress.Animating ? " (animating)" : "") + flags;
                case NSTableColumn column:
                    return "\"" + column.Title + "\"";
                default:
                    return control.GetType().Name + flags;
            }
        }

        // A command the host cannot carry out (no such outlet, item, row...): printed with "? ".
        sealed class UserError : Exception
        {
            public UserError(string message) : base(message)
            {
            }
        }

        // BackgroundWorkers started from the main thread report their work to this context until it completes.
        static int operations;

        sealed class MainContext : SynchronizationContext
        {
            public override void OperationStarted()
            {
                Interlocked.Increment(ref operations);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref operations);
            }

            /// <summary>
            /// Posting queues the callback for the host loop. While the host is not running,
            /// MacHost.Post runs the callback at once on the calling thread, which AppKit's
            /// main-thread context never does.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                MacHost.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Invoke(() => d(state));
            }

            /// <summary>
            /// Returns this same context instead of a copy, so all copies share the one queue and
            /// the operation count.
            /// </summary>
            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
