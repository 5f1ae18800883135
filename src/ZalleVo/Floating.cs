/*
 * Restyles WPF windows as borderless transparent rounded panels with a soft drop shadow. SoftPanel
 * paints 24 stacked rounded rectangles behind its content, with opacities chosen so the total
 * darkness falls off like a Gaussian, shifted 5 units downward. Prepare moves the window's
 * existing content under an optional draggable title bar, inside a SoftPanel with an 18-unit
 * margin, and enlarges the window to leave room for the shadow. Login windows get no title bar and
 * are re-centered on the primary work area when loaded and whenever their size changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalleVo;

public class SoftPanel : Border
{
    /// <summary>
    /// Ring r covers the band from (r-1)*.5 to r*.5 outside the edge. Its opacity is .23 times the
    /// drop in exp(-d²/40.5) across that band, e.g. r=1 gives about .0014. Brushes are frozen so
    /// the static array can be shared.
    /// </summary>
    static readonly SolidColorBrush[] Shades = Enumerable.Range(1,24).Select(r=>{
        double at=r*.5,outside=(r-1)*.5;
        var brush=new SolidColorBrush(Colors.Black){Opacity=.23*(Math.Exp(-outside*outside/40.5)-Math.Exp(-at*at/40.5))};
        brush.Freeze();return brush;
    }).ToArray();
    protected override void OnRender(DrawingContext drawing)
    {
        // Outermost rings are drawn first so inner ones layer on top. Each grows by at on every
        // side, and its corner radius is TopLeft plus at.
        for(int r=24;r>=1;r--)
        { double at=r*.5;drawing.DrawRoundedRectangle(Shades[r-1],null,new Rect(-at,5-at,ActualWidth+2*at,ActualHeight+2*at),CornerRadius.TopLeft+at,CornerRadius.TopLeft+at); }
        base.OnRender(drawing);
    }
}

public static class Floating
{
/// Restyles a WPF window as a transparent floating soft panel with a custom title bar
    public static void Prepare(Window window, bool login = false)
    {
        // The Tag marker makes a second call a no-op, but it overwrites any Tag the window already
        // had.
        if (window.Tag as string == "floating") return; window.Tag = "floating";
        var original=window.Content as UIElement;
        window.WindowStyle=WindowStyle.None; window.ResizeMode=ResizeMode.NoResize;
        window.AllowsTransparency=true; window.Background=Brushes.Transparent;
        window.MaxWidth=SystemParameters.WorkArea.Width;window.MaxHeight=SystemParameters.WorkArea.Height;
        // Adds both 18-unit margins. Height is only grown when explicit, since NaN means
        // auto-sized.
        window.Width+=2*18;if(!double.IsNaN(window.Height))window.Height+=2*18;
        var root=new DockPanel();
 // Login welcome avoids the redundant title bar
        if(!login)
        {
            var bar=new DockPanel{Margin=new Thickness(14,10,8,4)};
            var close=new Button{Content="×",FontSize=22,Background=Brushes.Transparent,BorderThickness=new Thickness(0),Padding=new Thickness(8,0,8,0)};
            close.Click+=(_,_)=>window.Close();
            DockPanel.SetDock(close,Dock.Right); bar.Children.Add(close);
            bar.Children.Add(new TextBlock{Text=window.Title,FontWeight=FontWeights.SemiBold,Foreground=Theme.Ink,VerticalAlignment=VerticalAlignment.Center});
            // DragMove throws when the left button is no longer pressed, so the exception is
            // swallowed.
            bar.MouseLeftButtonDown+=(_,_)=>{ try{window.DragMove();}catch{} };
            DockPanel.SetDock(bar,Dock.Top);
            root.Children.Add(bar);
        }
        // The content is detached first because a WPF element can have only one logical parent.
        if(original is not null){window.Content=null;root.Children.Add(original);}
        window.Content=new SoftPanel{ Margin=new Thickness(18), Background=Brushes.White, CornerRadius=new CornerRadius(22), Child=root};
        if(login)
        {
            window.WindowStartupLocation=WindowStartupLocation.Manual;
            // Centering waits for Loaded because ActualWidth and ActualHeight are only valid after
            // layout.
            window.Loaded+=(_,_)=>CenterPrimary(window);
            window.SizeChanged+=(_,_)=>{if(window.IsLoaded)CenterPrimary(window);};
        }
        else window.WindowStartupLocation=window.Owner is null?WindowStartupLocation.CenterScreen:WindowStartupLocation.CenterOwner;
    }
    /// <summary>
    /// Uses the window's actual rendered size, so the result is only correct once layout has run.
    /// </summary>
    public static void CenterPrimary(Window window)
    {
        var area=SystemParameters.WorkArea; // design-pixel primary screen working area
        window.Left=area.Left+(area.Width-window.ActualWidth)/2;
        window.Top=area.Top+(area.Height-window.ActualHeight)/2;
    }
}
