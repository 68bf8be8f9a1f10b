// Stand-in for Xamarin.Mac (Foundation): own headless code that keeps state; not Xamarin's or Apple's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using AppKit;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutletAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : Attribute
    {
        public ActionAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class NSObject : IDisposable
    {
        List<KeyValuePair<string, Action<NSObservedChange>>> observers;

        public NSObject()
        {
        }

        public NSObject(IntPtr handle)
        {
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            MacHost.Post(action);
        }

        public void InvokeOnMainThread(Action action)
        {
            MacHost.Invoke(action);
        }

        // Key-value observing of the properties the stand-in reports ("hidden", "enabled").
        public IDisposable AddObserver(string key, NSKeyValueObservingOptions options, Action<NSObservedChange> observer)
        {
            var entry = new KeyValuePair<string, Action<NSObservedChange>>(key, observer);
            (observers ??= new List<KeyValuePair<string, Action<NSObservedChange>>>()).Add(entry);
            return new Observation(() => observers.Remove(entry));
        }

        internal void DidChangeValue(string key)
        {
            if (observers == null)
            {
                return;
            }
            foreach (var entry in observers.ToArray())
            {
                if (entry.Key == key)
                {
                    entry.Value(new NSObservedChange());
                }
            }
        }

        /// <summary>
        /// Does nothing here, while Xamarin's NSObject releases its native object on Dispose.
        /// </summary>
        public void Dispose()
        {
        }

        sealed class Observation : IDisposable
        {
            readonly Action remove;

            public Observation(Action remove)
            {
                this.remove = remove;
            }

            public void Dispose()
            {
                remove();
            }
        }
    }

    /// <summary>
    /// Carries no data here, unlike Xamarin's, which gives the change kind and the old and new
    /// values; the options passed to AddObserver are ignored too.
    /// </summary>
    public class NSObservedChange
    {
    }

    [Flags]
    public enum NSKeyValueObservingOptions : ulong
    {
        New = 1
    }

    public class NSString : NSObject
    {
        readonly string value;

        public NSString() : this("")
        {
        }

        public NSString(string str)
        {
            value = str ?? "";
        }

        public static explicit operator NSString(string str)
        {
            return str == null ? null : new NSString(str);
        }

        public static implicit operator string(NSString str)
        {
            return str?.value;
        }

        public override string ToString()
        {
            return value;
        }
    }

    public class NSNumber : NSObject
    {
        readonly int value;

        NSNumber(int value)
        {
            this.value = value;
        }

        public static NSNumber FromInt32(int value)
        {
            return new NSNumber(value);
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }

    public class NSUrl : NSObject
    {
        public NSUrl(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public override string ToString()
        {
            return Path;
        }
    }

    public struct NSRange
    {
        /// <summary>
        /// The start and length are dropped here, so every range is empty, unlike Foundation's,
        /// which keeps both as Location and Length.
        /// </summary>
        public NSRange(nint start, nint len)
        {
        }
    }

    public struct NSOperatingSystemVersion
    {
        internal nint Major;
        internal nint Minor;

        public NSOperatingSystemVersion(nint major, nint minor, nint patchVersion)
        {
            Major = major;
            Minor = minor;
        }
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        // The stand-in plays macOS 10.15.
        public bool IsOperatingSystemAtLeastVersion(NSOperatingSystemVersion version)
        {
            return version.Major < 10 || (version.Major == 10 && version.Minor <= 15);
        }
    }

    public enum NSUnderlineStyle : long
    {
        PatternDot = 0x100
    }

    public class NSAttributedString : NSObject
    {
        public NSAttributedString(string str)
        {
            Value = str ?? "";
        }

        /// <summary>
        /// The attributes are dropped and AddAttribute below does nothing, so only the plain text
        /// is kept, unlike Foundation, which stores attributes per range.
        /// </summary>
        public NSAttributedString(string str, NSStringAttributes attributes) : this(str)
        {
        }

        public string Value { get; }

        public override string ToString()
        {
            return Value;
        }
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString(string str) : base(str)
        {
        }

        public void AddAttribute(NSString attributeName, NSObject value, NSRange range)
        {
        }
    }

    public class NSNotification : NSObject
    {
    }

    public class NSThread : NSObject
    {
        public static bool IsMain => MacHost.IsMainThread;
    }

    // Timers fire on the host's main loop.
    public class NSTimer : NSObject
    {
        internal double Interval;
        internal DateTime Due;
        internal Action<NSTimer> Block;
        internal bool Valid = true;

        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> block)
        {
            var timer = new NSTimer { Interval = seconds, Due = DateTime.UtcNow.AddSeconds(seconds), Block = block };
            MacHost.AddTimer(timer);
            return timer;
        }

        public void Invalidate()
        {
            Valid = false;
        }
    }

    // The app bundle is the folder of the app's assembly: Info.plist and resources sit there.
    public class NSBundle : NSObject
    {
        static NSBundle mainBundle;
        readonly Dictionary<string, string> info = new Dictionary<string, string>();

        public static NSBundle MainBundle => mainBundle ??= new NSBundle();

        internal static void Reset()
        {
            mainBundle = null;
        }

        NSBundle()
        {
            string plist = System.IO.Path.Combine(AppContext.BaseDirectory, "Info.plist");
            if (!File.Exists(plist))
            {
                return;
            }
            XElement dict = XDocument.Load(plist).Root.Element("dict");
            string key = null;
            foreach (XElement element in dict.Elements())
            {
                if (element.Name == "key")
                {
                    key = element.Value;
                }
                else if (key != null)
                {
                    info[key] = element.Value;
                    key = null;
                }
            }
        }

        public NSObject ObjectForInfoDictionary(string key)
        {
            return info.TryGetValue(key, out string value) ? new NSString(value) : null;
        }

        public string PathForResource(string name, string ofType)
        {
            string file = string.IsNullOrEmpty(ofType) ? name : name + "." + ofType;
            foreach (string dir in new[] { "Resources", "" })
            {
                string path = System.IO.Path.Combine(AppContext.BaseDirectory, dir, file);
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }
    }
}
