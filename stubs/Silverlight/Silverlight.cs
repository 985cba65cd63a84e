// Stand-in (compile only): declarations of the Silverlight 5 surface for the client's compile here
// (003_IxvaBex/slcheck/run); no behaviour.
// Silverlight 5 / Silverlight Toolkit / Blend Interactivity / XNA API surface that 003_IxvaBex uses and
// WPF (net48) lacks or shapes differently. Declarations only, enough to compile: bodies do nothing
// or throw. Where WPF has a same-named type that differs (Application, Window, ...), the one here
// replaces it in this compilation (warning CS0436, suppressed in slcheck.csproj).
// Nothing of the project's own namespaces (IxvaBex*, FenvaVo*, InsiderServer*) belongs here:
// those gaps must stay visible.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

// Silverlight's Dispatcher.BeginInvoke(Action); WPF has only BeginInvoke(Delegate, ...).
// In the global namespace so that every file sees it, as every Silverlight file saw the method.
public static class SilverlightDispatcherExtensions
{
    public static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action a) { throw new NotImplementedException(); }
}

// Silverlight's ItemCollection is an IList<object>, so LINQ works on it; WPF's is only IEnumerable.
public static class SilverlightItemCollectionExtensions
{
    public static int Count(this System.Windows.Controls.ItemCollection items) { return items.Count; }
    public static object FirstOrDefault(this System.Windows.Controls.ItemCollection items, Func<object, bool> predicate) { throw new NotImplementedException(); }
}

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get { throw new NotImplementedException(); } }
        public UIElement RootVisual { get; set; }
        public ResourceDictionary Resources { get; set; }
        public bool IsRunningOutOfBrowser { get { return false; } }
        public bool HasElevatedPermissions { get { return false; } }
        public InstallState InstallState { get { return InstallState.NotInstalled; } }
        public Interop.SilverlightHost Host { get { throw new NotImplementedException(); } }
        public Window MainWindow { get { throw new NotImplementedException(); } }
        public bool Install() { throw new NotImplementedException(); }
        public static Resources.StreamResourceInfo GetResourceStream(Uri uriResource) { throw new NotImplementedException(); }
        public event StartupEventHandler Startup { add { } remove { } }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException { add { } remove { } }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public enum InstallState { NotInstalled, Installing, Installed, InstallFailed }

    public class Deployment : DependencyObject
    {
        public static Deployment Current { get { throw new NotImplementedException(); } }
    }

    // Silverlight's out-of-browser window: not a control, no Show()/Hide() (set Visibility), Closing
    // carries ClosingEventArgs. WindowStyle reuses WPF's enum (Silverlight's adds BorderlessRoundCornersWindow).
    public class Window : DependencyObject
    {
        public FrameworkElement Content { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string Title { get; set; }
        public bool IsVisible { get { return false; } }
        public Visibility Visibility { get; set; }
        public WindowState WindowState { get; set; }
        public WindowStyle WindowStyle { get; set; }
        public bool Activate() { return false; }
        public void Close() { }
        public void Show() { }
        public void Hide() { }
        public void DragMove() { }
        public void DragResize(WindowResizeEdge resizeEdge) { }
        public event EventHandler<ComponentModel.ClosingEventArgs> Closing { add { } remove { } }
    }

    public enum WindowResizeEdge { Left, Right, Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Content Content { get { throw new NotImplementedException(); } }
        public Settings Settings { get { throw new NotImplementedException(); } }
        public Uri Source { get { throw new NotImplementedException(); } }
    }

    public class Content
    {
        public double ActualWidth { get { return 0; } }
        public double ActualHeight { get { return 0; } }
        public bool IsFullScreen { get; set; }
    }

    public class Settings
    {
        public bool EnableAutoZoom { get; set; }
    }
}

namespace System.ComponentModel
{
    public class ClosingEventArgs : CancelEventArgs
    {
        public bool IsCancelable { get { return true; } }
    }
}

namespace System.Windows.Controls
{
    // Silverlight SDK (System.Windows.Controls.dll): modal window drawn inside the plug-in.
    public class ChildWindow : ContentControl
    {
        public bool? DialogResult { get; set; }
        public object Title { get; set; }
        public void Show() { }
        public void Close() { }
        public event EventHandler Closed { add { } remove { } }
        public event EventHandler<ComponentModel.CancelEventArgs> Closing { add { } remove { } }
        protected virtual void OnClosed(EventArgs e) { }
        protected virtual void OnClosing(ComponentModel.CancelEventArgs e) { }
    }

    // Silverlight's link button (WPF has only the Hyperlink text element); OnClick opens NavigateUri.
    public class HyperlinkButton : Primitives.ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
    }

    // Silverlight Toolkit drag and drop: a DragDropTarget puts an ItemDragEventArgs in the drag
    // data, its Data holding the dragged items as a SelectionCollection.
    public sealed class ItemDragEventArgs : EventArgs
    {
        public object Data { get { throw new NotImplementedException(); } }
    }

    public class SelectionCollection : System.Collections.ObjectModel.Collection<Selection> { }

    public class Selection
    {
        public object Item { get { throw new NotImplementedException(); } }
    }

    // Silverlight's file dialogs (WPF's live in Microsoft.Win32 and differ).
    public sealed class OpenFileDialog
    {
        public string Filter { get; set; }
        public bool Multiselect { get; set; }
        public FileInfo File { get { throw new NotImplementedException(); } }
        public IEnumerable<FileInfo> Files { get { throw new NotImplementedException(); } }
        public bool? ShowDialog() { throw new NotImplementedException(); }
    }
}

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        public static IsolatedStorageSettings ApplicationSettings { get { throw new NotImplementedException(); } }
        public object this[string key] { get { throw new NotImplementedException(); } set { } }
        public int Count { get { return 0; } }
        public System.Collections.ICollection Keys { get { throw new NotImplementedException(); } }
        public System.Collections.ICollection Values { get { throw new NotImplementedException(); } }
        public void Add(string key, object value) { }
        public bool Contains(string key) { return false; }
        public bool Remove(string key) { return false; }
        public void Clear() { }
        public void Save() { }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get { throw new NotImplementedException(); } }
    }

    public class HtmlWindow
    {
        public void Navigate(Uri navigateToUri) { }
        public void Navigate(Uri navigateToUri, string target) { }
    }

}

namespace System.Windows.Interactivity
{
    // Blend SDK (System.Windows.Interactivity.dll).
    public abstract class TriggerAction<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get { throw new NotImplementedException(); } }
        protected abstract void Invoke(object parameter);
        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
    }
}

namespace Microsoft.Windows
{
    // Silverlight Toolkit drag and drop (PanelDragDropTarget.Drop).
    public sealed class DragEventArgs : System.Windows.RoutedEventArgs
    {
        public IDataObject Data { get { throw new NotImplementedException(); } }
        public DragDropEffects Effects { get; set; }
        public bool Handled { get; set; }
        public Point GetPosition(UIElement relativeTo) { throw new NotImplementedException(); }
    }

    public interface IDataObject
    {
        object GetData(string format);
        object GetData(Type format);
        bool GetDataPresent(string format);
        bool GetDataPresent(Type format);
        string[] GetFormats();
    }

    [Flags]
    public enum DragDropEffects { None = 0, Copy = 1, Move = 2, Link = 4, Scroll = -2147483648, All = -2147483645 }
}

namespace Silverlight.Controls.ToolTips
{
    // "Advanced ToolTips" library for Silverlight: a tooltip opened from code.
    public class ToolTip : System.Windows.Controls.ContentControl
    {
        public bool IsOpen { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public System.Windows.Duration DisplayTime { get; set; }
        public TimeSpan InitialDelay { get; set; }
    }

    public static class ToolTipService
    {
        public static void SetToolTip(System.Windows.DependencyObject element, object value) { }
    }
}

namespace Silverlight.Controls.ToolTips.Animations
{
    // Knob.xaml.cs has "using Silverlight.Controls.ToolTips.Animations;" but uses nothing from it.
    internal static class NamespacePlaceholder { }
}

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        public static void Update() { }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect : IDisposable
    {
        public static SoundEffect FromStream(Stream stream) { throw new NotImplementedException(); }
        public SoundEffectInstance CreateInstance() { throw new NotImplementedException(); }
        public bool Play() { return false; }
        public bool Play(float volume, float pitch, float pan) { return false; }
        public TimeSpan Duration { get { return TimeSpan.Zero; } }
        public void Dispose() { }
    }

    public sealed class SoundEffectInstance : IDisposable
    {
        public float Volume { get; set; }
        public float Pitch { get; set; }
        public float Pan { get; set; }
        public SoundState State { get { return SoundState.Stopped; } }
        public void Play() { }
        public void Stop() { }
        public void Pause() { }
        public void Dispose() { }
    }

    public enum SoundState { Playing, Paused, Stopped }
}

namespace Microsoft.Xna.Framework.Media
{
    // AmpConnectionBase.cs has "using Microsoft.Xna.Framework.Media;" but uses nothing from it.
    internal static class NamespacePlaceholder { }
}
