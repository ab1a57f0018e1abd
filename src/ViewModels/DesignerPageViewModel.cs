/*
 * Holds the bindable state of one rendered page: its bitmap, its display width and height, and the
 * highlight rectangles drawn over it, plus a page index fixed at construction.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Ellerel.Designer.App.ViewModels;

public sealed partial class DesignerPageViewModel : ObservableObject
{
    [ObservableProperty]
    private IReadOnlyList<Rect> highlights = Array.Empty<Rect>();

    [ObservableProperty]
    private Bitmap? image;

    [ObservableProperty]
    private double displayWidth;

    [ObservableProperty]
    private double displayHeight;

    public DesignerPageViewModel(int pageIndex)
    {
        PageIndex = pageIndex;
    }

    public int PageIndex { get; }
}
