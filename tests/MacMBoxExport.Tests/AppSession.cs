using System;
using System.IO;
using System.Reflection;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MacMBoxExport.Tests
{
    // Starts the program from main.cs in this process, as `dotnet run --project 003_TALSATIX` does, and plays the
    // user through the macOS stand-in's input: one action a line. Returns everything the program printed.
    public static class AppSession
    {
        /// <summary>
        /// Home is the HOME of the last Run, so Desktop() means that run's Desktop. The statics the
        /// program keeps carry from run to run, which is why the assembly turns off parallel tests.
        /// </summary>
        public static string Home { get; private set; }

        public static string Run(params string[] actions)
        {
            return Run((Action)null, actions);
        }

        // The same, with what the user already has laid in the fresh HOME (Home, Desktop()) before the program starts.
        public static string Run(Action prepareHome, params string[] actions)
        {
            // Each run gets a new directory, so no run sees another's files. The directory is not
            // deleted afterwards.
            Home = Path.Combine(Path.GetTempPath(), "talsatix-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Home, "Desktop"));
            // prepareHome runs before HOME is switched, so it must build its paths from Home and
            // not from the HOME variable.
            prepareHome?.Invoke();
            string oldHome = Environment.GetEnvironmentVariable("HOME");
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Environment.SetEnvironmentVariable("HOME", Home);
                // The status is static, so a previous run's exit status would otherwise show
                // through.
                ConstantsDll.EXIT_STATUS = 0;
                // The trailing newline lets the last action be read as a full line.
                Console.SetIn(new StringReader(string.Join("\n", actions) + "\n"));
                Console.SetOut(output);
                MethodInfo main = typeof(AppDelegate).Assembly.EntryPoint;
                // Main is called through reflection, so an exception it throws comes out wrapped
                // in TargetInvocationException.
                main.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                // Restored even when Main throws, so later tests keep the real console and HOME.
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
                Environment.SetEnvironmentVariable("HOME", oldHome);
            }
            return output.ToString();
        }

        public static string Desktop(params string[] parts)
        {
            return Path.Combine(Home, "Desktop", Path.Combine(parts));
        }
    }
}
