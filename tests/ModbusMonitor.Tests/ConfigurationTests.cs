using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ModbusMonitor.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void CreatesItsFileAndSavesAMissingElement()
        {
            string file = Ui.UseSettings(null);
            Assert.Equal("ModbusMonitor", Configuration.RootNode.Name);
            Assert.True(File.Exists(file));

            // A missing element is added with the given default and written to the file at once;
            // the reload below proves it was saved.
            Assert.Equal("5", Configuration.CheckConf("Interval", "5").InnerText);
            XmlDocument saved = new XmlDocument();
            saved.Load(file);
            Assert.Equal("5", saved.DocumentElement["Interval"].InnerText);
            // An element that is there is returned as it is.
            Assert.Equal("5", Configuration.CheckConf("Interval", "7").InnerText);
        }

        [Fact]
        public void MainFormTakesItsPagesAndButtonsFromTheSettings()
        {
            Ui.UseSettings("ModbusMonitor.conf");
            MainForm form = Ui.Do(() => new MainForm());
            try
            {
                TabControl tabs = Ui.Find<TabControl>(form, "tabControl1");
                // The configured pages come first in file order; the constructor then appends LDM
                // Scan and Functions.
                Assert.Equal(new[] { "Scale", "Info", "LDM Scan", "Functions" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                ParameterPage scale = (ParameterPage)tabs.TabPages[0];
                Assert.Equal(new[] { "Capacity-", "Resolution-", "Filter-", "Cal. Factor-" }, scale.Select(i => i.ToString()));

                Button zero = Ui.Find<Button>(form, "FButton0");
                Assert.Equal("Zero", zero.Text);
                Assert.True(zero.Enabled);
                // A backslash in the configured tool tip becomes a line break.
                Assert.Equal("Zero the scale\non the present weight", ((ToolTip)Ui.Field(form, "toolTip1")).GetToolTip(zero));
                Assert.False(Ui.Find<Button>(form, "FButton3").Enabled);

                ComboBox adapters = Ui.Find<ComboBox>(form, "cbAdapters");
                // Adapters are listed as address/mask, and loopback must appear.
                Assert.Contains("127.0.0.1/255.0.0.0", adapters.Items.Cast<object>().Select(a => a.ToString()));
                Assert.NotNull(form.Icon);
            }
            finally
            {
                // The form is disposed even when an assertion fails.
                Ui.Do(form.Dispose);
            }
        }
    }
}
