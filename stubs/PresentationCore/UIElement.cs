// Stand-in for WPF's UIElement, which does not run on Linux: the engine's SettingsPanel is typed with it,
// so .NET 10 needs the type to load the engine. No panel can be shown with it.
namespace System.Windows
{
    public class UIElement
    {
    }
}
