using Avalonia;
using Avalonia.Headless;

namespace Ellerel.Designer.Tests;

/// <summary>Runs tests on the UI thread of Avalonia's headless platform with Skia, as the window's view models run.</summary>
public static class Ui
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App.App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    /// <summary>
    /// One session, built by this type's BuildAvaloniaApp, serves every test.
    /// </summary>
    private static readonly HeadlessUnitTestSession Session = HeadlessUnitTestSession.StartNew(typeof(Ui));

    /// <summary>
    /// The dispatcher needs a result, so 0 is returned. WaitAsync ends a hung test after two
    /// minutes.
    /// </summary>
    public static Task Run(Func<Task> test) =>
        Session.Dispatch(async () => { await test(); return 0; }, CancellationToken.None).WaitAsync(TimeSpan.FromMinutes(2));

    public static Task Run(Action test) => Run(() => { test(); return Task.CompletedTask; });
}
