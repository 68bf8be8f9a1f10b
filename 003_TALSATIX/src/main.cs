using System;
using AppKit;
using Foundation;

namespace MacMBoxExport
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            // Init NSApplication before NSBundle.MainBundle is accessed.
            NSApplication.Init();
            // Read version from Info.plist so there's a single source of truth.
            NSBundle bundle = NSBundle.MainBundle;
            // A missing key gives an empty string instead of null.
            ProductInfo.Version   = bundle.ObjectForInfoDictionary("CFBundleShortVersionString")?.ToString() ?? string.Empty;
            ProductInfo.Copyright = bundle.ObjectForInfoDictionary("NSHumanReadableCopyright")?.ToString() ?? string.Empty;
            // This call runs the event loop and does not return, so product info must be set
            // first.
            NSApplication.Main(args);
        }
    }
}
