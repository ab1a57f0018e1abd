using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Ellerel.Designer.App.ViewModels;
using Ellerel.Designer.App.Views;

namespace Ellerel.Designer.App;

public sealed partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // Only the classic desktop lifetime gets a main window here. Any other lifetime starts
        // without a view being created.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new DesignerWindow { DataContext = new DesignerViewModel() };
        }

        base.OnFrameworkInitializationCompleted();
    }
}
