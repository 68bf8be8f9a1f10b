// Stand-in for Xamarin.Mac (AppKit): headless controls that keep their state and draw nothing; not Xamarin's or Apple's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public enum NSAlertStyle : ulong { Warning = 0, Informational = 1, Critical = 2 }
    public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }
    public enum NSButtonType : ulong { Switch = 3, Radio = 4, MomentaryChange = 5, MomentaryPushIn = 7 }
    public enum NSBezelStyle : ulong { RegularSquare = 2, Circular = 7 }
    public enum NSTextFieldBezelStyle : ulong { }
    public enum NSLineBreakMode : ulong { Clipping = 2, TruncatingTail = 4 }
    public enum NSTextAlignment : ulong { Left = 0, Center = 2 }
    public enum NSCellImagePosition : ulong { NoImage = 0, ImageOnly = 1 }
    public enum NSBorderType : ulong { BezelBorder = 2 }
    public enum NSWindowButton : ulong { CloseButton = 0, ZoomButton = 2 }
    public enum NSWindowOrderingMode : long { Above = 1 }
    public enum NSApplicationTerminateReply : ulong { Cancel = 0, Now = 1 }
    public enum NSModalResponse : long { }
    public enum NSAlertButtonReturn : long { First = 1000 }
    public enum NSImageName { ApplicationIcon, Caution, Computer, Info, InfoTemplate, StatusAvailable, Stop }

    [Flags]
    public enum NSViewResizingMask : ulong { NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MinYMargin = 8, MaxYMargin = 32 }

    [Flags]
    public enum NSWindowStyle : ulong { Resizable = 8 }

    public class NSColor : NSObject
    {
        readonly string name;

        NSColor(string name)
        {
            this.name = name;
        }

        public static NSColor Clear => new NSColor("clear");
        public static NSColor Blue => new NSColor("blue");
        public static NSColor Label => new NSColor("label");
        public static NSColor White => new NSColor("white");
        public static NSColor Green => new NSColor("green");
        public static NSColor DarkGray => new NSColor("darkGray");
        public static NSColor Red => new NSColor("red");
        public static NSColor Black => new NSColor("black");
        public static NSColor DisabledControlText => new NSColor("disabledControlText");

        public static NSColor FromCalibratedRgb(NFloat red, NFloat green, NFloat blue)
        {
            return new NSColor("rgb(" + red + "," + green + "," + blue + ")");
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class NSFont : NSObject
    {
        public static NFloat SystemFontSize => 13;
        public static NFloat SmallSystemFontSize => 11;

        /// <summary>
        /// These three factories ignore fontSize and give a bare NSFont with no face or size,
        /// unlike AppKit, which returns the matching font at that point size.
        /// </summary>
        public static NSFont SystemFontOfSize(NFloat fontSize) => new NSFont();
        public static NSFont BoldSystemFontOfSize(NFloat fontSize) => new NSFont();
        public static NSFont UserFixedPitchFontOfSize(NFloat fontSize) => new NSFont();
    }

    public class NSImage : NSObject
    {
        /// <summary>
        /// The file is never read here, so Size stays empty until it is set, unlike AppKit, which
        /// loads the image and takes its size from it.
        /// </summary>
        public NSImage(string fileName)
        {
        }

        public CGSize Size { get; set; }

        /// <summary>
        /// Names are not looked up either: any name gives an empty image here, where AppKit returns
        /// null for a name it cannot find.
        /// </summary>
        public static NSImage ImageNamed(string name) => new NSImage(name);
        public static NSImage ImageNamed(NSImageName name) => new NSImage(name.ToString());
        public static NSImage GetSystemSymbol(string symbolName, string accessibilityDescription) => new NSImage(symbolName);
    }

    public static class NSStringAttributeKey
    {
        public static NSString ForegroundColor { get; } = new NSString("NSColor");
    }

    public class NSStringAttributes
    {
        public NSColor ForegroundColor { get; set; }
        public NSFont Font { get; set; }
        public int? UnderlineStyle { get; set; }
    }

    public class NSResponder : NSObject
    {
        public NSResponder()
        {
        }

        public NSResponder(IntPtr handle) : base(handle)
        {
        }

        public virtual bool BecomeFirstResponder()
        {
            return true;
        }
    }

    public class NSView : NSResponder
    {
        readonly List<NSView> subviews = new List<NSView>();
        bool hidden;
        internal NSWindow window;

        public NSView()
        {
        }

        public NSView(CGRect frameRect)
        {
            Frame = frameRect;
        }

        public virtual CGRect Frame { get; set; }
        public NSViewResizingMask AutoresizingMask { get; set; }
        public bool AutoresizesSubviews { get; set; }
        public string Identifier { get; set; }
        public string ToolTip { get; set; }
        public virtual bool IsFlipped => false;
        public NSView Superview { get; private set; }
        public NSView[] Subviews => subviews.ToArray();
        public NSWindow Window => window ?? Superview?.Window;

        public bool Hidden
        {
            get { return hidden; }
            set { hidden = value; DidChangeValue("hidden"); }
        }

        public void AddSubview(NSView aView)
        {
            aView.Superview?.subviews.Remove(aView);
            subviews.Add(aView);
            aView.Superview = this;
        }

        /// <summary>
        /// The place and otherView arguments are ignored and the view simply goes last, unlike
        /// AppKit, which puts it just above or below otherView.
        /// </summary>
        public void AddSubview(NSView aView, NSWindowOrderingMode place, NSView otherView)
        {
            AddSubview(aView);
        }

        public void SetFrameSize(CGSize newSize)
        {
            CGRect frame = Frame;
            frame.Size = newSize;
            Frame = frame;
        }

        /// <summary>
        /// This and SetNeedsDisplay do nothing here, while AppKit runs pending layout and schedules
        /// a redraw.
        /// </summary>
        public void LayoutSubtreeIfNeeded()
        {
        }

        public void SetNeedsDisplay()
        {
        }
    }

    public class NSCell : NSObject
    {
        internal NSControl Owner;

        public string Title => Owner is NSButton button ? button.Title : Owner?.StringValue;

        public NSLineBreakMode LineBreakMode { get; set; }
        public bool Scrollable { get; set; }
        public bool UsesSingleLineMode { get; set; }
    }

    public class NSButtonCell : NSCell
    {
        public NSAttributedString AttributedTitle { get; set; }
        public NSColor BackgroundColor { get; set; }
    }

    public class NSTextFieldCell : NSCell
    {
    }

    public class NSPopUpButtonCell : NSButtonCell
    {
    }

    public class NSControl : NSView
    {
        bool enabled = true;
        internal string ActionSelector;
        internal System.Xml.Linq.XElement Segue;

        public NSControl()
        {
        }

        public NSControl(CGRect frameRect) : base(frameRect)
        {
        }

        public virtual string StringValue { get; set; } = "";
        public double DoubleValue { get; set; }
        public NSFont Font { get; set; }
        public NSTextAlignment Alignment { get; set; }
        public nint Tag { get; set; }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; DidChangeValue("enabled"); }
        }

        public event EventHandler Activated;

        internal void RaiseActivated()
        {
            Activated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The frame is left as it is here, unlike AppKit, which resizes the control to fit its
        /// content.
        /// </summary>
        public void SizeToFit()
        {
        }
    }

    public class NSButton : NSControl
    {
        internal NSButtonType ButtonType = NSButtonType.MomentaryPushIn;
        NSButtonCell cell;

        public NSButton()
        {
        }

        public NSButton(CGRect frameRect) : base(frameRect)
        {
        }

        public string Title { get; set; } = "";
        public NSCellStateValue State { get; set; }
        public bool Bordered { get; set; } = true;
        public bool AllowsMixedState { get; set; }
        public NSBezelStyle BezelStyle { get; set; }
        public NSImage Image { get; set; }
        public NSCellImagePosition ImagePosition { get; set; }
        public string KeyEquivalent { get; set; } = "";
        public NSButtonCell Cell => cell ??= new NSButtonCell { Owner = this };
        public int IntValue => (int)State;

        public void SetButtonType(NSButtonType aType)
        {
            ButtonType = aType;
        }
    }

    public class NSText : NSView
    {
        public NSText(CGRect frameRect) : base(frameRect)
        {
        }

        public string Value { get; set; } = "";
        public NSRange SelectedRange { get; set; }
    }

    public class NSTextView : NSText
    {
        public NSTextView(CGRect frameRect) : base(frameRect)
        {
        }

        public bool Selectable { get; set; } = true;
        public bool Editable { get; set; } = true;
        public NSFont Font { get; set; }
        public bool HorizontallyResizable { get; set; }
        public NSColor TextColor { get; set; }
    }

    public class NSTextField : NSControl
    {
        NSTextFieldCell cell;

        public NSTextField()
        {
        }

        public NSTextField(CGRect frameRect) : base(frameRect)
        {
        }

        public string PlaceholderString { get; set; }
        public bool Selectable { get; set; } = true;
        public bool Editable { get; set; } = true;
        public bool Bordered { get; set; } = true;
        public bool Bezeled { get; set; } = true;
        public NSTextFieldBezelStyle BezelStyle { get; set; }
        public NSColor TextColor { get; set; }
        public NSColor BackgroundColor { get; set; }
        public bool DrawsBackground { get; set; }
        public NSTextFieldCell Cell => cell ??= new NSTextFieldCell { Owner = this };

        // No field is ever being edited: nothing is typed between two commands.
        public NSText CurrentEditor => null;

        public event EventHandler Changed;

        internal void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSSecureTextField : NSTextField
    {
    }

    public class NSComboBox : NSTextField
    {
        internal readonly List<NSObject> Values = new List<NSObject>();

        public nint Count => Values.Count;
        public nint SelectedIndex { get; private set; } = -1;

        public void Add(NSObject value)
        {
            Values.Add(value);
        }

        public NSObject GetItemObject(nint index)
        {
            return Values[(int)index];
        }

        public void SelectItem(nint index)
        {
            SelectedIndex = index;
            StringValue = index >= 0 && index < Values.Count ? Values[(int)index].ToString() : "";
        }

        public override string StringValue
        {
            get { return base.StringValue; }
            set { base.StringValue = value ?? ""; SelectedIndex = Values.FindIndex(v => v.ToString() == base.StringValue); }
        }
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem()
        {
        }

        public NSMenuItem(string title)
        {
            Title = title;
        }

        public NSMenuItem(string title, EventHandler handler) : this(title)
        {
            Activated += handler;
        }

        public string Title { get; set; } = "";
        public NSObject RepresentedObject { get; set; }
        public NSImage Image { get; set; }
        public NSAttributedString AttributedTitle { get; set; }
        public nint Tag { get; set; }
        public bool Enabled { get; set; } = true;
        public NSMenu Submenu { get; set; }
        internal bool IsSeparatorItem;
        internal string ActionSelector;
        internal System.Xml.Linq.XElement Segue;

        public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

        public event EventHandler Activated;

        internal void RaiseActivated()
        {
            Activated?.Invoke(this, EventArgs.Empty);
        }

        internal string Text => string.IsNullOrEmpty(Title) && AttributedTitle != null ? AttributedTitle.Value : Title;
    }

    public class NSMenu : NSObject
    {
        internal readonly List<NSMenuItem> ItemList = new List<NSMenuItem>();

        public NSMenu()
        {
        }

        public NSMenu(string title)
        {
        }

        public nint Count => ItemList.Count;

        public void AddItem(NSMenuItem newItem)
        {
            ItemList.Add(newItem);
        }

        public void InsertItem(NSMenuItem newItem, nint index)
        {
            ItemList.Insert((int)index, newItem);
        }

        public NSMenuItem ItemAt(nint index)
        {
            return index >= 0 && index < ItemList.Count ? ItemList[(int)index] : null;
        }
    }

    public class NSPopUpButton : NSButton
    {
        internal int Selected = -1;

        public NSMenu Menu { get; } = new NSMenu();

        // AppKit shows the first item when nothing else was chosen.
        public nint IndexOfSelectedItem => Selected >= 0 && Selected < Menu.ItemList.Count ? Selected : (Menu.ItemList.Count > 0 ? 0 : -1);
        public NSMenuItem SelectedItem => IndexOfSelectedItem < 0 ? null : Menu.ItemList[(int)IndexOfSelectedItem];

        public NSMenuItem[] Items()
        {
            return Menu.ItemList.ToArray();
        }

        public void AddItem(string title)
        {
            Menu.ItemList.RemoveAll(i => i.Title == title);
            Menu.AddItem(new NSMenuItem(title));
        }

        public void AddItems(string[] itemTitles)
        {
            foreach (string title in itemTitles)
            {
                AddItem(title);
            }
        }

        public void RemoveAllItems()
        {
            Menu.ItemList.Clear();
            Selected = -1;
        }

        public void SelectItem(nint index)
        {
            Selected = (int)index;
        }
    }

    public class NSBox : NSView
    {
        public string Title { get; set; } = "";
        public NSColor FillColor { get; set; }
    }

    public class NSProgressIndicator : NSView
    {
        public double DoubleValue { get; set; }
        internal bool Animating;

        public void StartAnimation(NSObject sender)
        {
            Animating = true;
        }

        public void StopAnimation(NSObject sender)
        {
            Animating = false;
        }
    }

    public class NSImageView : NSControl
    {
        public NSImageView(CGRect frameRect) : base(frameRect)
        {
        }

        public NSImage Image { get; set; }
    }

    public class NSScrollView : NSView
    {
        public NSScrollView()
        {
        }

        public NSScrollView(CGRect frameRect) : base(frameRect)
        {
        }

        public bool HasVerticalScroller { get; set; }
        public bool HasHorizontalScroller { get; set; }
        public NSBorderType BorderType { get; set; }
        public NSView DocumentView { get; set; }
    }

    public class NSSplitView : NSView
    {
    }

    public class NSDatePicker : NSControl
    {
    }

    public class NSTabViewItem : NSObject
    {
        internal string Label = "";
    }

    public class NSTabView : NSView
    {
        internal readonly List<NSTabViewItem> ItemList = new List<NSTabViewItem>();

        internal NSTabViewItem Selected;

        public NSTabViewItem Item(nint index)
        {
            return index >= 0 && index < ItemList.Count ? ItemList[(int)index] : null;
        }

        public void Select(NSTabViewItem tabViewItem)
        {
            if (tabViewItem != null)
            {
                Selected = tabViewItem;
            }
        }
    }

    public class NSTableColumn : NSObject
    {
        public string Title { get; set; } = "";
    }

    public class NSTableCellView : NSView
    {
        public NSTextField TextField { get; set; }
        public NSImageView ImageView { get; set; }
    }

    public class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView)
        {
            return 0;
        }
    }

    public class NSTableViewDelegate : NSObject
    {
        public virtual bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return true;
        }

        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            return null;
        }
    }

    public class NSOutlineViewDataSource : NSObject
    {
        public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            return 0;
        }

        public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            return false;
        }

        public virtual NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            return null;
        }

        public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
        {
            return null;
        }
    }

    public class NSOutlineViewDelegate : NSObject
    {
        public virtual NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            return null;
        }
    }

    // Rows are asked from the data source when the user looks at them (show, row, cell).
    public class NSTableView : NSControl
    {
        internal readonly List<NSTableColumn> Columns = new List<NSTableColumn>();

        public NSTableViewDataSource DataSource { get; set; }
        public NSTableViewDelegate Delegate { get; set; }
        public nint SelectedRow { get; internal set; } = -1;
        public nint ClickedRow { get; internal set; } = -1;

        public NSTableColumn[] TableColumns()
        {
            return Columns.ToArray();
        }

        /// <summary>
        /// Always null here, unlike AppKit, which returns a reused or nib-registered view for the
        /// identifier.
        /// </summary>
        public NSView MakeView(string identifier, NSObject owner)
        {
            return null;
        }

        /// <summary>
        /// Nothing is reloaded here because RowCount and RowViews ask the data source each time;
        /// AppKit refreshes the rows it shows.
        /// </summary>
        public void ReloadData()
        {
        }

        public void ScrollRowToVisible(nint row)
        {
        }

        // The views of one row, one a column, as the delegate makes them.
        internal virtual int RowCount => DataSource == null ? 0 : (int)DataSource.GetRowCount(this);

        internal virtual NSView[] RowViews(int row)
        {
            return Columns.Select(c => Delegate?.GetViewForItem(this, c, row)).ToArray();
        }

        internal virtual bool SelectRow(int row)
        {
            return Delegate == null || Delegate.ShouldSelectRow(this, row);
        }
    }

    // Every item counts as expanded: the rows are the whole tree, depth first.
    public class NSOutlineView : NSTableView
    {
        public new NSOutlineViewDataSource DataSource { get; set; }
        public new NSOutlineViewDelegate Delegate { get; set; }

        public void ExpandItem(NSObject item, bool expandChildren)
        {
        }

        List<NSObject> Items()
        {
            var items = new List<NSObject>();
            if (DataSource != null)
            {
                AddChildren(null, items);
            }
            return items;
        }

        void AddChildren(NSObject parent, List<NSObject> items)
        {
            nint count = DataSource.GetChildrenCount(this, parent);
            for (nint i = 0; i < count; i++)
            {
                NSObject child = DataSource.GetChild(this, i, parent);
                items.Add(child);
                if (DataSource.ItemExpandable(this, child) && items.Count < 100000)
                {
                    AddChildren(child, items);
                }
            }
        }

        internal override int RowCount => Items().Count;

        internal override NSView[] RowViews(int row)
        {
            NSObject item = Items()[row];
            return Columns.Select(c => Delegate?.GetView(this, c, item) ?? new NSTextField { StringValue = DataSource.GetObjectValue(this, c, item)?.ToString() ?? "" }).ToArray();
        }

        internal override bool SelectRow(int row)
        {
            return true;
        }
    }

    public class NSWindow : NSResponder
    {
        readonly Dictionary<NSWindowButton, NSButton> buttons = new Dictionary<NSWindowButton, NSButton>();

        public string Title { get; set; } = "";
        public NSWindowStyle StyleMask { get; set; } = NSWindowStyle.Resizable;
        public CGSize ContentMinSize { get; set; }
        public CGSize ContentMaxSize { get; set; }
        public CGRect Frame { get; set; }
        internal NSViewController ContentViewController;

        public NSButton StandardWindowButton(NSWindowButton b)
        {
            if (!buttons.TryGetValue(b, out NSButton button))
            {
                buttons[b] = button = new NSButton();
            }
            return button;
        }

        public void SetContentSize(CGSize size)
        {
            Frame = new CGRect(Frame.X, Frame.Y, size.Width, size.Height);
        }

        /// <summary>
        /// The frame comes back unchanged here, unlike AppKit, which takes off the title bar and
        /// borders to give the content area.
        /// </summary>
        public CGRect ContentRectFor(CGRect forFrameRect)
        {
            return forFrameRect;
        }

        public void MakeKeyAndOrderFront(NSObject sender)
        {
        }

        /// <summary>
        /// Answers true without asking aResponder or the current responder, unlike AppKit, which
        /// calls their resign and BecomeFirstResponder methods and may refuse.
        /// </summary>
        public bool MakeFirstResponder(NSResponder aResponder)
        {
            return true;
        }

        public void Close()
        {
            if (ContentViewController != null && ContentViewController.PresentingViewController != null)
            {
                MacHost.Dismiss(ContentViewController);
            }
        }
    }

    public class NSStoryboardSegue : NSObject
    {
        internal NSStoryboardSegue(string identifier, NSObject destinationController)
        {
            Identifier = identifier;
            DestinationController = destinationController;
        }

        public string Identifier { get; }
        public NSObject DestinationController { get; }
    }

    public class NSViewController : NSResponder
    {
        NSView view;
        bool viewLoaded;

        public NSViewController()
        {
        }

        public NSViewController(IntPtr handle) : base(handle)
        {
        }

        // Loads the view the first time it is asked for: LoadView, then ViewDidLoad.
        public virtual NSView View
        {
            get
            {
                if (!viewLoaded)
                {
                    viewLoaded = true;
                    if (view == null)
                    {
                        LoadView();
                    }
                    view ??= new NSView(new CGRect(0, 0, 600, 400));
                    ViewDidLoad();
                }
                return view;
            }
            set
            {
                view = value;
            }
        }

        internal NSView ViewField
        {
            get { return view; }
            set { view = value; }
        }

        public virtual NSObject RepresentedObject { get; set; }
        public CGSize PreferredContentSize { get; set; }
        public NSViewController PresentingViewController { get; internal set; }

        public virtual void LoadView()
        {
        }

        public virtual void ViewDidLoad()
        {
        }

        public virtual void ViewWillAppear()
        {
        }

        public virtual void ViewWillDisappear()
        {
        }

        public virtual void AwakeFromNib()
        {
        }

        public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
        }

        public void PresentViewControllerAsSheet(NSViewController viewController)
        {
            MacHost.Present(viewController, this, "sheet");
        }

        public void DismissViewController(NSViewController viewController)
        {
            MacHost.Dismiss(viewController);
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }

        public virtual void WillTerminate(NSNotification notification)
        {
        }

        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            return NSApplicationTerminateReply.Now;
        }
    }

    public class NSAlert : NSObject
    {
        readonly List<NSButton> buttons = new List<NSButton>();

        public NSAlertStyle AlertStyle { get; set; }
        public NSImage Icon { get; set; }
        public string MessageText { get; set; } = "";
        public string InformativeText { get; set; } = "";

        public NSButton AddButton(string title)
        {
            var button = new NSButton { Title = title };
            buttons.Add(button);
            return button;
        }

        public void Layout()
        {
        }

        // Prints the alert and returns the answer the user queued (answer ...): 1000 for the first button.
        public nint RunModal()
        {
            return MacHost.ShowAlert(AlertStyle, MessageText, InformativeText, buttons.Select(b => b.Title).ToArray());
        }

        /// <summary>
        /// The alert is answered at once, before this returns, and only onEnded waits for the main
        /// loop; AppKit returns at once and calls onEnded when the sheet is dismissed.
        /// </summary>
        public void BeginSheet(NSWindow window, Action<NSModalResponse> onEnded)
        {
            nint response = RunModal();
            MacHost.Post(() => onEnded?.Invoke((NSModalResponse)(long)response));
        }
    }

    public class NSOpenPanel : NSObject
    {
        public static NSOpenPanel OpenPanel => new NSOpenPanel();

        public bool CanChooseFiles { get; set; } = true;
        public bool CanChooseDirectories { get; set; }
        public bool AllowsMultipleSelection { get; set; }
        public string[] AllowedFileTypes { get; set; }
        public NSUrl Url => Urls.FirstOrDefault();
        public NSUrl[] Urls { get; private set; } = new NSUrl[0];

        // Returns 1 with the path the user queued (choose ...), or 0 (cancelled).
        public nint RunModal()
        {
            string path = MacHost.ChoosePath(CanChooseDirectories && !CanChooseFiles ? "folder" : "file");
            // At most one URL results, even with AllowsMultipleSelection, and AllowedFileTypes is
            // not passed on; AppKit filters by type and can return several URLs.
            Urls = path == null ? new NSUrl[0] : new[] { new NSUrl(path) };
            return path == null ? 0 : 1;
        }
    }

    public class NSPasteboard : NSObject
    {
        public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();

        /// <summary>
        /// Types are neither recorded nor cleared and 0 is returned, unlike AppKit, which empties
        /// the pasteboard and returns its new change count.
        /// </summary>
        public nint DeclareTypes(string[] newTypes, NSObject newOwner)
        {
            return 0;
        }

        /// <summary>
        /// The string is only printed to the console, not stored, so nothing can read it back,
        /// unlike AppKit, which puts it on the pasteboard.
        /// </summary>
        public bool SetStringForType(string str, string type)
        {
            Console.WriteLine("[pasteboard] " + str);
            return true;
        }
    }

    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        /// <summary>
        /// Nothing is opened here: the path is printed and the answer is whether it exists, unlike
        /// AppKit, which opens it in its default app.
        /// </summary>
        public bool OpenFile(string fullPath)
        {
            Console.WriteLine("[open file] " + fullPath);
            return System.IO.File.Exists(fullPath) || System.IO.Directory.Exists(fullPath);
        }
    }
}
