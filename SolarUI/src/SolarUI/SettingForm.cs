/*
 * Builds the settings window from the saved device list. LoadSettingHelper reads the settings from
 * the program's folder, and each inverter, temperature and sunlight entry gets its own panel from
 * Init, which Fill then fills and stacks downward through NextTop. Each panel's close goes to
 * MachineClosed, which lowers RealTimeInverterCount for each inverter panel closed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Privinix;

namespace SolarUI
{
    /// <summary>
    /// Holds one settings panel per device of Config.set, inverters first, then temperature and
    /// sunlight sensors.
    /// </summary>
    class SettingForm : Form
    {
        /// <summary>
        /// Static, so it keeps its value across forms; the constructor resets it to 0 and then sets
        /// it to the inverter panel count once those panels are built.
        /// </summary>
        public static int RealTimeInverterCount = 0;
        public List<InverterSetting> InverterPanels = new List<InverterSetting>();
        public List<TemperSetting> TemperPanels = new List<TemperSetting>();
        public List<IllSetting> IllPanels = new List<IllSetting>();
        /// <summary>
        /// Top of the next panel: each panel takes 100 pixels plus a 5-pixel gap, so the third
        /// panel lands at y = 2 × 105 + 5 = 215.
        /// </summary>
        private int NextTop = 0;

        public SettingForm()
        {
            this.Text = "SolarMon Setting";
            this.AutoScroll = true;
            this.ClientSize = new Size(520, 420);
            RealTimeInverterCount = 0;

            LoadSettingHelper Setting = new LoadSettingHelper(Application.StartupPath);
            // A nonzero result leaves the form without panels and the count at 0.
            if (Setting.LoadSetting() != 0)
                return;
            foreach (LoadSettingHelper.MachineSetting Machine in Setting.AllMachineSetting)
            {
                InverterSetting Inverter = new InverterSetting();
                Inverter.Init();
                Inverter.ChangMachineCount = new ChangMachineCount(MachineClosed);
                Fill(Inverter.panel1, Inverter.TextBox1, Inverter.CombBox1, Inverter.CombBox2, Inverter.TextBox2, Inverter.TextBox3, Inverter.Button1, Machine);
                // Saved Model and PhaseIndex are used as list positions only when the list is long
                // enough; otherwise the box keeps its current selection.
                if (Machine.Model < Inverter.CombBox4.Items.Count)
                    Inverter.CombBox4.SelectedIndex = Machine.Model;
                if (Machine.PhaseIndex < Inverter.CombBox5.Items.Count)
                    Inverter.CombBox5.SelectedIndex = Machine.PhaseIndex;
                InverterPanels.Add(Inverter);
            }
            RealTimeInverterCount = InverterPanels.Count;
            foreach (LoadSettingHelper.MachineSetting Machine in Setting.AllTemperatureSetting)
            {
                TemperSetting Temper = new TemperSetting();
                Temper.Init();
                Temper.ChangMachineCount = new ChangMachineCount(MachineClosed);
                Fill(Temper.panel1, Temper.TextBox1, Temper.CombBox1, Temper.CombBox2, Temper.TextBox2, Temper.TextBox3, Temper.Button1, Machine);
                TemperPanels.Add(Temper);
            }
            foreach (LoadSettingHelper.MachineSetting Machine in Setting.AllIlluminationSetting)
            {
                IllSetting Ill = new IllSetting();
                Ill.Init();
                Ill.ChangMachineCount = new ChangMachineCount(MachineClosed);
                Fill(Ill.panel1, Ill.TextBox1, Ill.CombBox1, Ill.CombBox2, Ill.TextBox2, Ill.TextBox3, Ill.Button1, Machine);
                IllPanels.Add(Ill);
            }
        }

        /// <summary>
        /// Shows one device's name, link, port or IP and ID in its panel and stacks the panel
        /// under the previous one.
        /// </summary>
        private void Fill(Panel panel, TextBox Name, ComboBox Link, ComboBox Port, TextBox IP, TextBox ID, Button Close, LoadSettingHelper.MachineSetting Machine)
        {
            panel.Location = new Point(5, NextTop + 5);
            panel.Size = new Size(495, 100);
            Close.Location = new Point(465, 2);
            NextTop += 105;
            Name.Text = Machine.Name;
            // The link kind is found by matching its text among the combo's items; an unknown kind
            // leaves the selection as it was.
            int LinkIndex = Link.Items.IndexOf(Machine.ConnectSetting.Type);
            if (LinkIndex >= 0)
                Link.SelectedIndex = LinkIndex;
            // For RJ45 links PortOrIP is an IP address for the IP box; for any other link it is a
            // port name put into the port list.
            if (Machine.ConnectSetting.Type == "RJ45")
            {
                IP.Text = Machine.ConnectSetting.PortOrIP;
            }
            else
            {
                Port.Items.Add(Machine.ConnectSetting.PortOrIP);
                Port.SelectedIndex = 0;
            }
            ID.Text = Machine.ID.ToString();
            this.Controls.Add(panel);
        }

        /// <summary>
        /// A closed panel tells its kind: 1 inverter, 2 temperature, 3 sunlight. Only the inverter
        /// count is kept, for the panels' "never the last inverter" rule.
        /// </summary>
        private void MachineClosed(int Device)
        {
            // Temperature and sunlight panels (2 and 3) change no count.
            if (Device == 1)
                RealTimeInverterCount--;
        }
    }
}
