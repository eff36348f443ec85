/*
 * Shows a single window that walks the user through loading an unpacked browser extension from the
 * "extension" folder next to the executable, then opens the chosen browser's extensions page. The
 * constructor builds the layout and sets the first status message by checking for manifest.json.
 * The button handlers then report their outcome through the shared status label, each overwriting
 * the previous message.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

internal static class InstallGuide {
  /// <summary>
  /// Windows Forms and the Clipboard calls in Copy need a single-threaded apartment thread.
  /// </summary>
  [STAThread]
  private static void Main() {
    Application.EnableVisualStyles();
    Application.SetCompatibleTextRenderingDefault(false);
    Application.Run(new GuideWindow());
  }
}

internal sealed class GuideWindow : Form {
  /// <summary>
  /// Resolved against the executable's base directory rather than the working directory, so it
  /// holds however the program is launched; the same path is shown, copied and checked.
  /// </summary>
  private readonly string extensionPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "extension");
  /// <summary>
  /// Shared outcome line: the constructor and every handler write here, so only the latest message
  /// is visible.
  /// </summary>
  private readonly Label status = new Label();
  public GuideWindow() {
    Text = "学而优试卷导出云端版 · 浏览器安装助手";
    ClientSize = new Size(680, 560);
    MinimumSize = new Size(650, 560);
    StartPosition = FormStartPosition.CenterScreen;
    Font = new Font("Microsoft YaHei UI", 10);
    BackColor = Color.White;
    AutoScaleMode = AutoScaleMode.Dpi;

    var panel = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(28), ColumnCount = 1, RowCount = 8 };
    Controls.Add(panel);
    var title = new Label { Text = "文件已就位，接下来启用插件", AutoSize = true, Font = new Font(Font.FontFamily, 18, FontStyle.Bold), ForeColor = Color.FromArgb(20, 60, 50), Margin = new Padding(0,0,0,18) };
    panel.Controls.Add(title);
    var intro = new Label { Text = "继续使用你熟悉的 Edge 或 Chrome。首次完成以下步骤后，即可使用。", AutoSize = true };
    panel.Controls.Add(intro);
    // A maximum height of 0 with a width of 610 makes the label wrap at that width and grow
    // downward as needed.
    var steps = new Label { AutoSize = true, MaximumSize = new Size(610, 0), Margin = new Padding(0,18,0,18), Text =
      "1. 打开浏览器扩展管理页，开启「开发者模式」。\n\n2. 点击「加载解压缩的扩展」或「加载已解压的扩展程序」。\n\n3. 粘贴下方插件文件夹路径，确认选择。\n\n4. 在浏览器扩展菜单中固定「学而优试卷导出云端版」图标。"
    };
    panel.Controls.Add(steps);
    var folder = new TextBox { Text = extensionPath, ReadOnly = true, Dock = DockStyle.Top, AccessibleName = "插件文件夹路径" };
    panel.Controls.Add(folder);
    var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Top, Margin = new Padding(0,12,0,0) };
    buttons.Controls.Add(Button("复制插件路径", (_, __) => Copy(extensionPath, "已复制插件路径。在选择文件夹窗口中粘贴即可。")));
    buttons.Controls.Add(Button("打开 Edge", (_, __) => OpenBrowser("msedge.exe", "edge://extensions/")));
    buttons.Controls.Add(Button("打开 Chrome", (_, __) => OpenBrowser("chrome.exe", "chrome://extensions/")));
    panel.Controls.Add(buttons);
    status.AutoSize = true; status.MaximumSize = new Size(610, 0); status.Margin = new Padding(0,12,0,12); status.ForeColor = Color.FromArgb(20,100,80);
    // Only checks that manifest.json exists on disk; it cannot tell whether a browser has actually
    // loaded the extension.
    status.Text = File.Exists(Path.Combine(extensionPath, "manifest.json")) ? "插件文件已安装。浏览器是否加载成功，请以扩展管理页为准。" : "未找到插件文件，请重新运行安装包修复。";
    panel.Controls.Add(status);
    var tips = new Label { AutoSize = true, MaximumSize = new Size(610, 0), Text =
      "升级：运行新版安装包，再到扩展管理页点击插件的「重新加载」。\n云端版使用独立目录。浏览器加载后，请打开账户中心登录并兑换。\n卸载：先在浏览器移除扩展，再在 Windows 设置中卸载安装文件。",
      ForeColor = Color.DimGray
    };
    panel.Controls.Add(tips);
  }

  private Button Button(string label, EventHandler action) {
    var button = new Button { Text = label, AutoSize = true, Padding = new Padding(8), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(239,246,242), Margin = new Padding(0,0,10,8) };
    button.Click += action; return button;
  }
  private void Copy(string text, string message) {
    // SetText can throw, for example when another process holds the clipboard, so the catch points
    // the user to the read-only path box instead.
    try { Clipboard.SetText(text); status.Text = message; } catch (Exception) { status.Text = "剪贴板暂不可用，请直接选择并复制上方路径。"; }
  }
  private void OpenBrowser(string exe, string address) {
    string path = null;
    // Reads the App Paths default value, per-user hive first, then machine-wide; the value may be
    // quoted, so quotes are trimmed before the existence check.
    foreach (var root in new[] { Registry.CurrentUser, Registry.LocalMachine }) {
      using (var key = root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\" + exe)) {
        var value = key == null ? null : key.GetValue(null) as string;
        if (!string.IsNullOrEmpty(value) && File.Exists(value.Trim('"'))) { path = value.Trim('"'); break; }
      }
    }
    if (path == null) {
      // Fallback when the registry has no usable entry; any exe name other than msedge.exe maps to
      // the Chrome layout.
      var relativePath = exe == "msedge.exe" ? @"Microsoft\Edge\Application\msedge.exe" : @"Google\Chrome\Application\chrome.exe";
      // Probes the standard install roots in order and keeps the first that contains the
      // executable.
      foreach (var root in new[] { Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) }) {
        if (File.Exists(Path.Combine(root, relativePath))) { path = Path.Combine(root, relativePath); break; }
      }
    }
    if (path == null) { status.Text = "未找到该浏览器。请打开对应浏览器并在地址栏输入 " + address; return; }
    try {
      // The extensions page is passed as a command-line argument; a successful start does not
      // confirm navigation, hence the hedged message.
      Process.Start(new ProcessStartInfo(path, address) { UseShellExecute = true });
      status.Text = "已尝试打开管理页。若未跳转，请在浏览器地址栏输入 " + address;
    } catch (Exception) { status.Text = "浏览器未能打开。请手动打开并在地址栏输入 " + address; }
  }
}
