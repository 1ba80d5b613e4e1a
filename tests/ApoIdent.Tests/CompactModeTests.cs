/*
 * Renders the main menu in a headless window with real Skia drawing and switches compact mode on,
 * off and on again. After each switch it checks that every visible main button still lays out a
 * label with height. It also checks that the compact menu ends up lower than the normal one.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Obrinex.ApoIdent;
using Obrinex.ApoIdent.Controls;
using Obrinex.ApoIdent.Views;

[assembly: AvaloniaTestApplication(typeof(ApoIdent.Tests.CompactModeTests))]

namespace ApoIdent.Tests
{
  /// <summary>
  /// ApoIdent's App (003) in Avalonia's headless platform, drawing with Skia.
  /// </summary>
  public class CompactModeTests
  {
    /// <summary>
    /// The assembly attribute points the headless runner at this class, which builds the real App
    /// here; turning headless drawing off keeps Skia, so the SVG and text are actually measured.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
      AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    [AvaloniaFact]
    public void CompactModeGoesOnOffAndOnAgainWithTheMainMenuShown()
    {
      // A dialog's logo that is closed before the switch, as in the preferences dialog.
      var logo = new Avalonia.Svg.Skia.Svg(new Uri("avares://ApoIdent/")) { Classes = { "overlay" } };
      var menu = new MainMenuView();
      var panel = new StackPanel { Children = { logo, menu } };
      var window = new Window { Width = 1260, Height = 400, Content = panel };
      window.Show();
      window.CaptureRenderedFrame();
      // Removing the logo after one rendered frame mimics a dialog that is closed before the mode
      // switch.
      panel.Children.Remove(logo);

      var heights = new System.Collections.Generic.Dictionary<bool, double>();
      foreach (bool compact in new[] { true, false, true })
      {
        App.SetCompactMode(compact);
        window.CaptureRenderedFrame();
        // The second compact pass overwrites the first, so the final comparison uses the height
        // after switching back on.
        heights[compact] = menu.Bounds.Height;

        var labels = menu.GetVisualDescendants().OfType<FlatButton>().Where(b => b.Classes.Contains("main") && b.IsVisible)
          .Select(b => b.GetVisualDescendants().OfType<ContentPresenter>().Single(p => p.Name == "PART_ContentPresenter"));
        Assert.All(labels, label => Assert.True(label.Bounds.Height > 0, compact ? "compact" : "normal"));
      }
      Assert.True(heights[true] < heights[false]);
    }
  }
}
