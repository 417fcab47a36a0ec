/*
 * Drives the settings page through WinForms. Each test writes ServiceConfig.ini, reloads
 * AssistUtil, opens a ServiceControl and inspects or clicks its controls, answering modal message
 * boxes from a timer. Dispose restores the shipped settings file and kills any service the restart
 * program recorded in sign-service.pid. Parallel runs are off because every test shares these
 * files and AssistUtil's static settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TrustStampLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrayService.Tests
{
    public class ServiceControlTests : IDisposable
    {
        private static readonly string dir = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string configPath = Path.Combine(dir, "ServiceConfig.ini");
        private static readonly string pidPath = Path.Combine(dir, "sign-service.pid");
        private static readonly string logPath = Path.Combine(dir, "TrayService.log");
        /// <summary>
        /// Read for each test instance before the test changes the file, so Dispose can restore it.
        /// </summary>
        private readonly string shipped = File.ReadAllText(configPath);
        private Form form;

        public void Dispose()
        {
            form?.Dispose();
            // The failing-save test puts a directory where the file was, and it must be removed
            // before the text can be written back.
            if (Directory.Exists(configPath))
            {
                Directory.Delete(configPath);
            }
            File.WriteAllText(configPath, shipped);
            AssistUtil.ReLoadConfig();
            if (File.Exists(pidPath))
            {
                // The restart program leaves the pid of the service it started; killing it keeps
                // that service from outliving the test.
                Process.GetProcessById(int.Parse(File.ReadAllText(pidPath))).Kill();
                File.Delete(pidPath);
            }
        }

        // Appends the given lines to the shipped settings (a later key wins), reloads them, and
        // opens the page as Program.Main does.
        private ServiceControl Open(params string[] lines)
        {
            // Appended lines override shipped ones because LoadConfig keeps a repeated key's last
            // value. The first appended line joins the shipped text's last line unless that text
            // ends with a line break.
            File.WriteAllText(configPath, shipped + string.Join("\n", lines));
            AssistUtil.ReLoadConfig();
            ServiceControl control = new ServiceControl();
            control.Init();
            form = new Form();
            form.Controls.Add(control);
            form.Show();
            return control;
        }

        private static T Find<T>(Control control, string name) where T : Control
        {
            // Searches nested controls too; Single fails the test if the name is absent or
            // repeated.
            return (T)control.Controls.Find(name, true).Single();
        }

        // Clicks the control and answers each message box it shows with the next button text;
        // returns the messages shown.
        private static List<string> Click(Control target, params string[] answers)
        {
            List<string> shown = new List<string>();
            // A WinForms timer ticks on the UI thread inside the message box's modal loop, which
            // is what lets the blocked click be answered.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == "MessageBoxForm");
                if (box != null)
                {
                    shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    // The nth box shown gets the nth answer. The box type and its private text
                    // field are found by name through reflection.
                    box.Controls.OfType<Button>().Single(button => button.Text == answers[shown.Count - 1]).PerformClick();
                }
            };
            timer.Start();
            if (target is Button)
            {
                ((Button)target).PerformClick();
            }
            else
            {
                // Controls such as PictureBox have no PerformClick, so the protected OnClick is
                // invoked to raise Click.
                target.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { EventArgs.Empty });
            }
            // Stopped once the click returns, so it cannot answer boxes from later steps.
            timer.Stop();
            return shown;
        }

        [Fact]
        public void InitShowsTheSavedSettings()
        {
            // LocalStamp with ExterStamp=DigitalStamp must show as the combined option, the
            // reverse of the split that SaveConfigInfo does.
            ServiceControl control = Open("UseAlpha=True", "Alpha=0.8", "StampType=LocalStamp", "ExterStamp=DigitalStamp",
                "UserType=34|80", "FontConfig=楷体|16|加粗", "TsaUrl=http://localhost/tsa", "IsTsa=True");

            Assert.True(Find<CheckBox>(control, "cbUseAlpha").Checked);
            Assert.Equal("0.8", Find<ComboBox>(control, "cobAlphaVal").Text);
            Assert.Equal("单机印章+证书CN印章", Find<ComboBox>(control, "cobStampType").Text);
            Assert.True(Find<ComboBox>(control, "cobSealType").Visible);
            Assert.Equal("GDCA印章", Find<ComboBox>(control, "cobSealType").Text);
            Assert.Equal("楷体|16|加粗", string.Join("|", new[] { "cobFontType", "cobFontSize", "cobFontLine" }.Select(name => Find<ComboBox>(control, name).Text)));
            Assert.Equal("http://localhost/tsa", Find<TextBox>(control, "tbTsaUrl").Text);
            Assert.True(Find<CheckBox>(control, "cbIsTsa").Checked);
        }

        [Fact]
        public void EmptyTimeStampUrlKeepsTheFieldsAfterIt()
        {
            // GetTSAConfig returns '@@True' here, and the empty first field must not shift IsTsa.
            ServiceControl control = Open("TsaUrl=", "IsTsa=True");

            Assert.Equal("", Find<TextBox>(control, "tbTsaUrl").Text);
            Assert.True(Find<CheckBox>(control, "cbIsTsa").Checked);
        }

        [Fact]
        public void SaveWritesTheScreenAndARestartShowsIt()
        {
            // Starting from CloudStamp makes each screen value a change. The second control is
            // built after ReLoadConfig, so it reads the file rather than the dictionary
            // SaveConfigInfo already swapped in.
            ServiceControl control = Open("StampType=CloudStamp");
            Find<CheckBox>(control, "cbUseAlpha").Checked = true;
            Find<ComboBox>(control, "cobAlphaVal").Text = "0.5";
            Find<ComboBox>(control, "cobStampType").Text = "单机印章+证书CN印章";
            Find<ComboBox>(control, "cobSealType").Text = "金格印章";
            Find<ComboBox>(control, "cobFontSize").Text = "20";
            Find<TextBox>(control, "tbTsaUrl").Text = "http://localhost/other";
            Find<CheckBox>(control, "cbIsTsa").Checked = true;

            Assert.Equal(new[] { "保存成功" }, Click(Find<Button>(control, "btnOk"), "OK"));

            AssistUtil.ReLoadConfig();
            ServiceControl restarted = new ServiceControl();
            restarted.Init();
            Assert.True(Find<CheckBox>(restarted, "cbUseAlpha").Checked);
            Assert.Equal("0.5", Find<ComboBox>(restarted, "cobAlphaVal").Text);
            Assert.Equal("单机印章+证书CN印章", Find<ComboBox>(restarted, "cobStampType").Text);
            Assert.Equal("金格印章", Find<ComboBox>(restarted, "cobSealType").Text);
            Assert.Equal("20", Find<ComboBox>(restarted, "cobFontSize").Text);
            Assert.Equal("http://localhost/other", Find<TextBox>(restarted, "tbTsaUrl").Text);
            Assert.True(Find<CheckBox>(restarted, "cbIsTsa").Checked);
        }

        [Fact]
        public void SaveThatCannotWriteTheFileSaysSoAndLogs()
        {
            ServiceControl control = Open();
            // A directory at the settings path makes File.WriteAllLines throw, which sends
            // SaveConfigInfo down its log-and-false path.
            File.Delete(configPath);
            Directory.CreateDirectory(configPath);

            Assert.Equal(new[] { "保存失败" }, Click(Find<Button>(control, "btnOk"), "OK"));
            Assert.Contains("SaveConfigInfo", File.ReadAllLines(logPath).Last());
        }

        [Fact]
        public void ClickingThePictureShowsWhatTheFileNowHolds()
        {
            ServiceControl control = Open("StampType=LocalStamp", "TsaUrl=http://localhost/old");
            // The file is edited on disk without ReLoadConfig, so the new values can only come
            // from the picture click reloading it.
            File.WriteAllText(configPath, File.ReadAllText(configPath).Replace("StampType=LocalStamp", "StampType=CloudStamp").Replace("/old", "/new"));

            Click(Find<PictureBox>(control, "picRefresh"));

            Assert.Equal("云印章", Find<ComboBox>(control, "cobStampType").Text);
            Assert.False(Find<ComboBox>(control, "cobSealType").Visible);
            Assert.Equal("http://localhost/new", Find<TextBox>(control, "tbTsaUrl").Text);
        }

        [Fact]
        public void RestartAsksThenRestartsTheService()
        {
            Button restart = Find<Button>(Open(), "btnRestart");

            // Cancel must not run the restart program, so no pid file appears.
            Assert.Equal(new[] { "是否重启签章服务" }, Click(restart, "Cancel"));
            Assert.False(File.Exists(pidPath));

            Assert.Equal(new[] { "是否重启签章服务", "重启成功" }, Click(restart, "OK", "OK"));
            int first = int.Parse(File.ReadAllText(pidPath));
            Assert.Equal(new[] { "是否重启签章服务", "重启成功" }, Click(restart, "OK", "OK"));
            int second = int.Parse(File.ReadAllText(pidPath));

            // Different pids show that each confirmed restart started a new process.
            Assert.NotEqual(first, second);
        }

        [Fact]
        public void RestartProgramThatFailsSaysSo()
        {
            // /bin/false is rooted, so RestartService runs it as is; its exit code 1 takes the
            // non-zero path.
            Button restart = Find<Button>(Open("RestartCommand=/bin/false"), "btnRestart");

            Assert.Equal(new[] { "是否重启签章服务", "重启失败" }, Click(restart, "OK", "OK"));
            Assert.Contains("RestartService", File.ReadAllLines(logPath).Last());
        }

        [Fact]
        public void UnreadableValueIsLoggedAndEarlierControlsKeepTheirValues()
        {
            // 'maybe' is not a boolean, so a FormatException is logged from Init; the font and URL
            // controls filled before it keep their values.
            ServiceControl control = Open("FontConfig=宋体|14|正常", "TsaUrl=http://localhost/tsa", "IsTsa=maybe");

            Assert.Equal("14", Find<ComboBox>(control, "cobFontSize").Text);
            Assert.Equal("http://localhost/tsa", Find<TextBox>(control, "tbTsaUrl").Text);
            Assert.Contains("Init FormatException", File.ReadAllLines(logPath).Last());
        }
    }
}
