/*
 * Tests drive GuideWindow only through its controls: each opens and shows a window, reads the
 * status label or clicks a button found by its caption, then checks the status text, the clipboard
 * or a launched process. The extension folder under the test binaries and per-user App Paths
 * registry keys are shared state, so tests that change them restore them in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class GuideWindowTests {
  /// <summary>
  /// Per-user App Paths key prefix; the executable name is appended to form the full subkey.
  /// </summary>
  private const string AppPaths = @"Software\Microsoft\Windows\CurrentVersion\App Paths\";
  private static readonly string extensionPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "extension");

  // The status label is the sixth row of the window's layout panel.
  private static string Status(Form window) { return window.Controls[0].Controls[5].Text; }
  private static GuideWindow Open() { var window = new GuideWindow(); window.Show(); return window; }
  private static string Click(string label) {
    using (var window = Open()) {
      // Single throws unless exactly one button panel and exactly one button with this caption
      // exist.
      window.Controls[0].Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == label).PerformClick();
      return Status(window);
    }
  }

  [Fact]
  public void StartShowsWhetherTheManifestIsInstalled() {
    var manifest = Path.Combine(extensionPath, "manifest.json");
    using (var window = Open()) {
      Assert.Equal(extensionPath, window.Controls[0].Controls.OfType<TextBox>().Single().Text);
      Assert.StartsWith("插件文件已安装", Status(window));
    }
    // Hides the manifest so the window must report it missing; the finally block moves it back for
    // later tests.
    File.Move(manifest, manifest + ".away");
    try {
      using (var window = Open()) Assert.Equal("未找到插件文件，请重新运行安装包修复。", Status(window));
    } finally { File.Move(manifest + ".away", manifest); }
  }

  [Fact]
  public void CopyPutsTheExtensionPathOnTheClipboard() {
    Assert.StartsWith("已复制插件路径", Click("复制插件路径"));
    Assert.Equal(extensionPath, Clipboard.GetText());
  }

  [Fact]
  public void ChromeStartsFromAQuotedPerUserAppPathsEntry() {
    var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    Directory.CreateDirectory(folder);
    var script = Path.Combine(folder, "chrome.sh");
    var output = Path.Combine(folder, "arguments.txt");
    // The script records the arguments it receives, which shows what the window passed to the
    // registered path.
    File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > '" + output + "'\n");
    Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
    // The default value is quoted, so the window must strip the quotes to find the file.
    using (var key = Registry.CurrentUser.CreateSubKey(AppPaths + "chrome.exe")) key.SetValue(null, "\"" + script + "\"");
    try {
      Assert.StartsWith("已尝试打开管理页", Click("打开 Chrome"));
      // Polls for up to 5 s (50 × 100 ms); if the file never appears, ReadAllText throws and the
      // test fails.
      for (var i = 0; i < 50 && !File.Exists(output); i++) Thread.Sleep(100);
      Assert.Equal("chrome://extensions/", File.ReadAllText(output).Trim());
    } finally { Registry.CurrentUser.DeleteSubKeyTree(AppPaths + "chrome.exe"); Directory.Delete(folder, true); }
  }

  [Fact]
  public void EdgePassesOverAnAppPathsEntryForAMissingFile() {
    // The value points to a randomly named .exe that is never created.
    using (var key = Registry.CurrentUser.CreateSubKey(AppPaths + "msedge.exe")) key.SetValue(null, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exe"));
    try {
      var status = Click("打开 Edge");
      Assert.StartsWith("未找到该浏览器", status);
      Assert.EndsWith("edge://extensions/", status);
    } finally { Registry.CurrentUser.DeleteSubKeyTree(AppPaths + "msedge.exe"); }
  }
}
