/*
 * Tests SettingForm by writing a Config.set beside the running program, building the form from
 * that file, and checking the device panels, the visibility rules and the static inverter count.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SolarUI.Tests
{
    public class SettingFormTests
    {
        // The form reads Config.set beside the running program, as SolarUI.exe does.
        static SettingForm Open(string Config)
        {
            // The file only has to exist while the constructor runs. The finally block deletes it
            // even if construction throws, so one test's config never reaches another test.
            File.WriteAllText(Path.Combine(Application.StartupPath, "Config.set"), Config);
            try
            {
                SettingForm Form = new SettingForm();
                Form.Show();
                return Form;
            }
            finally
            {
                File.Delete(Path.Combine(Application.StartupPath, "Config.set"));
            }
        }

        [Fact]
        public void ShowsOnePanelPerDeviceAndKeepsTheLastInverter()
        {
            // A settings line followed by three device lines. The test expects two of these lines
            // to become inverter panels and one to become a temperature panel.
            SettingForm Form = Open("2,1,0,10 sec.,0.637,5,NT,False,30,0,0.0016,Plant,False,5\r\n" +
                "Inv A,5,RS-232/485,COM3,1,1\r\nInv B,3,RJ45,10.0.0.9,2,0\r\nTemp,0,RJ45,10.0.0.10,3,0\r\n");
            Assert.Equal(2, Form.InverterPanels.Count);
            Assert.Single(Form.TemperPanels);
            Assert.Equal(3, Form.Controls.Count);
            // RealTimeInverterCount is static, so every SettingForm in the process shares it.
            Assert.Equal(2, SettingForm.RealTimeInverterCount);

            InverterSetting Serial = Form.InverterPanels[0], Network = Form.InverterPanels[1];
            Assert.Equal("Inv A", Serial.TextBox1.Text);
            Assert.Equal("COM3", Serial.CombBox2.SelectedItem);
            // The serial inverter shows the port combo and hides the address box. The network
            // inverter does the reverse.
            Assert.True(Serial.CombBox2.Visible);
            Assert.False(Serial.TextBox2.Visible);
            Assert.Equal("10.0.0.9", Network.TextBox2.Text);
            Assert.True(Network.TextBox2.Visible);
            Assert.Equal("2", Network.TextBox3.Text);
            Assert.Equal(3, Network.CombBox4.SelectedIndex);

            // Setting the connection type to index 1 swaps which of the two fields is visible.
            Serial.CombBox1.SelectedIndex = 1;
            Assert.False(Serial.CombBox2.Visible);
            Assert.True(Serial.TextBox2.Visible);

            // Removing an inverter disposes its panel and lowers the static count from 2 to 1.
            Network.Button1.PerformClick();
            Assert.True(Network.panel1.IsDisposed);
            Assert.Equal(1, SettingForm.RealTimeInverterCount);
            Form.Close();
        }

        [Fact]
        public void PhaseFieldFollowsMixAndModel()
        {
            SettingForm Form = Open("1,0,0,10 sec.,0.637,5,NT,False,30,0,0.0016,Plant,True,5\r\nInv,5,RJ45,10.0.0.9,1,2\r\n");
            InverterSetting Inverter = Form.InverterPanels[0];
            // ReadMix reads the file again on each model change.
            File.WriteAllText(Path.Combine(Application.StartupPath, "Config.set"), "1,0,0,10 sec.,0.637,5,NT,False,30,0,0.0016,Plant,True,5\r\n");
            try
            {
                // With the rewritten config in place, model index 4 shows the phase combo and
                // index 8 hides it.
                Inverter.CombBox4.SelectedIndex = 4;
                Assert.True(Inverter.CombBox5.Visible);
                Inverter.CombBox4.SelectedIndex = 8;
                Assert.False(Inverter.CombBox5.Visible);
            }
            finally
            {
                File.Delete(Path.Combine(Application.StartupPath, "Config.set"));
            }
            Form.Close();
        }
    }
}
