/*
 * Builds and runs one settings panel for a single inverter. Init creates the labels, text boxes,
 * combo boxes and close button, places them on panel1 and wires their events; every control field
 * is null until it runs. Choosing an interface in CombBox1 swaps the address row between the
 * com-port list and the IP text box, and opening CombBox2 refills it with the serial ports present
 * then. Port and model choices go to subscribers through ChangeComport and ChangeModelName, and
 * the model choice, together with a field read from Config.set, also decides whether the phase
 * selector is shown.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Drawing;
using System.Windows.Forms;

namespace SolarUI
{
	class InverterSetting
	{
		public Panel panel1;
		public Label Label1;
		public Label Label2;
		public Label Label3;
		public Label Label4;
		public Label Label5;
		public Label Label6;
		public TextBox TextBox1;
		public Label Label7;
		public ComboBox CombBox1;
		public ComboBox CombBox2;
		public TextBox TextBox3;
		public ComboBox CombBox4;
		public ComboBox CombBox5;
		public TextBox TextBox2;
		public Button Button1;
		/// <summary>
		/// The close button invokes this delegate with 1, so it must be assigned before the button
		/// is clicked or the call throws.
		/// </summary>
		public ChangMachineCount ChangMachineCount;
		public delegate void ChangeCom(string ComIndex);
		/// <summary>
		/// Backing delegates for the custom event accessors. The handlers invoke them directly, so
		/// with no subscriber the call throws and the surrounding empty catch absorbs it.
		/// </summary>
		private ChangeCom comportHandler;
		public event ChangeCom ChangeComport
		{
			add
			{
				comportHandler += value;
			}
			remove
			{
				comportHandler -= value;
			}
		}
		public delegate void ChangeModel(string ModelInd);
		private ChangeModel modelNameHandler;
		public event ChangeModel ChangeModelName
		{
			add
			{
				modelNameHandler += value;
			}
			remove
			{
				modelNameHandler -= value;
			}
		}
		/// <summary>
		/// Set to false once the close button has disposed the panel. Nothing in this class sets it
		/// back to true.
		/// </summary>
		public bool IsShow = true;

		public void Init()
		{

			//
			//panel1
			//
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Name = "panel1";
			this.panel1.TabIndex = 1;
			this.panel1.BackColor = Color.PaleTurquoise;
			//
			//label1
			//
			this.Label1 = new System.Windows.Forms.Label();
			this.Label1.Location = new System.Drawing.Point(35, 10);
			this.Label1.Name = "label1";
			this.Label1.Size = new System.Drawing.Size(120, 23);
			this.Label1.Font = new Font("新細明體", 10);
			this.Label1.TabIndex = 2;
			this.Label1.Text = "Machine Name:";
			this.Label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			//Label
			//	
			this.panel1.Controls.Add(this.Label1);
			//
			//textBox1
			//
			this.TextBox1 = new System.Windows.Forms.TextBox();
			this.TextBox1.Location = new System.Drawing.Point(155, 12);
			this.TextBox1.Name = "textBox1";
			this.TextBox1.Size = new System.Drawing.Size(110, 22);
			this.TextBox1.TabIndex = 3;
			this.TextBox1.Text = "Machine";
			this.TextBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			//
			//textBox1
			//
			this.panel1.Controls.Add(this.TextBox1);
			//
			//label2
			//
			this.Label2 = new System.Windows.Forms.Label();
			this.Label2.Location = new System.Drawing.Point(20, 40);
			this.Label2.Name = "label2";
			this.Label2.Size = new System.Drawing.Size(135, 23);
			this.Label2.Font = new Font("新細明體", 10);
			this.Label2.TabIndex = 2;
			this.Label2.Text = "Connect Interface:";
			this.Label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			//label
			//
			this.panel1.Controls.Add(this.Label2);
			//
			//combBox1
			//
			this.CombBox1 = new System.Windows.Forms.ComboBox();
			this.CombBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CombBox1.FormattingEnabled = true;
			this.CombBox1.Location = new System.Drawing.Point(155, 40);
			this.CombBox1.Name = "combBox1";
			this.CombBox1.Size = new System.Drawing.Size(90, 20);
			this.CombBox1.TabIndex = 3;
			this.CombBox1.SelectedIndexChanged += new System.EventHandler(this.CombBox1_SelectedIndexChanged);
			this.CombBox1.Items.Add("RS-232/485");
			this.CombBox1.Items.Add("RJ45");
			this.CombBox1.Items.Add("USB");			
			//
			//combBox1
			//
			this.panel1.Controls.Add(this.CombBox1);
			//
			//Label3
			//
			this.Label3 = new System.Windows.Forms.Label();
			this.Label3.Location = new System.Drawing.Point(35, 70);
			this.Label3.Name = "label3";
			this.Label3.Size = new System.Drawing.Size(120, 23);
			this.Label3.Font = new Font("新細明體", 10);
			this.Label3.TabIndex = 4;
			this.Label3.Text = "Com Port:";
			this.Label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			//label
			//
			this.panel1.Controls.Add(this.Label3);
			//
			//combBox2
			//
			this.CombBox2 = new System.Windows.Forms.ComboBox();
			this.CombBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CombBox2.FormattingEnabled = true;
			this.CombBox2.Location = new System.Drawing.Point(155, 70);
			this.CombBox2.Name = "combBox2";
			this.CombBox2.Size = new System.Drawing.Size(77, 20);
			this.CombBox2.TabIndex = 5;
            this.CombBox2.DropDown += new System.EventHandler(this.CombBox2_DropDown);
			this.CombBox2.SelectedIndexChanged += new System.EventHandler(this.CombBox2_SelectedIndexChanged);
			//
			//combBox2
			//
			this.panel1.Controls.Add(this.CombBox2);
			//
			//textBox2
			//
			this.TextBox2 = new System.Windows.Forms.TextBox();
			// TextBox2 shares CombBox2's position, and CombBox1_SelectedIndexChanged keeps at most
			// one of the two visible.
			this.TextBox2.Location = new System.Drawing.Point(155, 70);
			this.TextBox2.Name = "textBox2";
			this.TextBox2.Size = new System.Drawing.Size(110, 22);
			this.TextBox2.TabIndex = 6;
			this.TextBox2.Text = "";
			this.TextBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			//
			//textBox2
			//
			this.panel1.Controls.Add(this.TextBox2);
			//
			//Label4
			//
			this.Label4 = new System.Windows.Forms.Label();
			this.Label4.Location = new System.Drawing.Point(280, 10);
			this.Label4.Name = "label4";
			this.Label4.Size = new System.Drawing.Size(120, 23);
			this.Label4.Font = new Font("新細明體", 10);
			this.Label4.TabIndex = 7;
			this.Label4.Text = "ID:";
			this.Label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			//label
			//
			this.panel1.Controls.Add(this.Label4);
			//
			//textBox3
			//
			this.TextBox3 = new System.Windows.Forms.TextBox();
			this.TextBox3.Location = new System.Drawing.Point(400, 10);
			this.TextBox3.Name = "textBox3";
			this.TextBox3.Size = new System.Drawing.Size(50, 22);
			this.TextBox3.TabIndex = 8;
			this.TextBox3.Text = "";
			this.TextBox3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			//
			//textBox3
			//
			this.panel1.Controls.Add(this.TextBox3);
			//
			//Label5
			//
			this.Label5 = new System.Windows.Forms.Label();
			this.Label5.Location = new System.Drawing.Point(280, 40);
			this.Label5.Name = "label5";
			this.Label5.Size = new System.Drawing.Size(120, 23);
			this.Label5.Font = new Font("新細明體", 10);
			this.Label5.TabIndex = 9;
			this.Label5.Text = "Model Name:";
			this.Label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			//label
			//
			this.panel1.Controls.Add(this.Label5);
			//
			//combBox4
			//
			this.CombBox4 = new System.Windows.Forms.ComboBox();
			this.CombBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CombBox4.FormattingEnabled = true;
			this.CombBox4.Location = new System.Drawing.Point(400, 42);
			this.CombBox4.Name = "comboBox4";
			this.CombBox4.Size = new System.Drawing.Size(80, 20);
			this.CombBox4.TabIndex = 10;
			// The order of these entries matters, because the phase check in
			// CombBox4_SelectedIndexChanged works by index.
			this.CombBox4.Items.Add("ES 1800");
			this.CombBox4.Items.Add("ES 2000");
			this.CombBox4.Items.Add("ES 2200");
			this.CombBox4.Items.Add("ES 3300");
			this.CombBox4.Items.Add("ES 4200");
			this.CombBox4.Items.Add("ES 5000");
			this.CombBox4.Items.Add("ES 6000");
			this.CombBox4.Items.Add("ES 8000");
			this.CombBox4.Items.Add("ES 10000");
			this.CombBox4.Items.Add("ES 12000");
			this.CombBox4.SelectedIndexChanged += new System.EventHandler(this.CombBox4_SelectedIndexChanged);
			//
			//combBox4
			//
			this.panel1.Controls.Add(this.CombBox4);
			//
			//label6
			//
			this.Label6 = new System.Windows.Forms.Label();
			// AutoSize sizes this label to its text, which Init leaves empty.
			this.Label6.Location = new System.Drawing.Point(0, 0);
			this.Label6.Name = "label1";
			this.Label6.AutoSize = true;
			this.Label6.Font = new Font("新細明體", 10);
			this.Label6.TabIndex = 11;
			this.Label6.BorderStyle = BorderStyle.FixedSingle;
			this.Label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;            
			//
			//Label
			//	
			this.panel1.Controls.Add(this.Label6);
			//
			//Label7
			//
			this.Label7 = new System.Windows.Forms.Label();
			this.Label7.Location = new System.Drawing.Point(280, 70);
			this.Label7.Name = "label7";
			this.Label7.Size = new System.Drawing.Size(120, 23);
			this.Label7.Font = new Font("新細明體", 10);
			this.Label7.TabIndex = 2;
			this.Label7.Text = "Phase:";
			this.Label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			//Label
			//	
			this.panel1.Controls.Add(this.Label7);
			//
			//combBox5
			//
			this.CombBox5 = new System.Windows.Forms.ComboBox();
			this.CombBox5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CombBox5.FormattingEnabled = true;
			this.CombBox5.Location = new System.Drawing.Point(400, 70);
			this.CombBox5.Name = "comboBox5";
			this.CombBox5.Size = new System.Drawing.Size(80, 20);
			this.CombBox5.TabIndex = 10;
			// Init selects none of these phases, so SelectedIndex stays -1 until one is picked.
			this.CombBox5.Items.Add("R");
			this.CombBox5.Items.Add("S");
			this.CombBox5.Items.Add("T");
			//
			//combBox5
			//
			this.panel1.Controls.Add(this.CombBox5);
            //
            //Button1
            //
            this.Button1 = new System.Windows.Forms.Button();
            // No location is set, so the button sits at the panel's top-left corner, the same
            // point as Label6.
            this.Button1.Name = "Button1";
            this.Button1.Size = new System.Drawing.Size(23, 23);
            this.Button1.TabIndex = 12;
            this.Button1.Text = "X";
            this.Button1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.Button1.UseVisualStyleBackColor = true;
            this.Button1.Click +=new EventHandler(this.Button1_Click);
            panel1.Controls.Add(this.Button1);

			// The indexes are set only after all controls exist. The change from -1 to 0 fires
			// CombBox1's handler, which shows the com-port list and hides the IP box. It also
			// fires CombBox4's handler, which raises ChangeModelName with "ES 1800" to any
			// subscriber already attached and sets phase visibility from Config.set.
			this.CombBox1.SelectedIndex = 0;
			this.CombBox4.SelectedIndex = 0;
		}
		private void CombBox2_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				// A null SelectedItem or a missing subscriber makes this throw, and the empty
				// catch drops it, so nothing is forwarded.
				comportHandler(this.CombBox2.SelectedItem.ToString());
			}
			catch
			{
				
			}
		}

		private void CombBox4_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				// The same silent catch applies to the model event. Phase visibility below is
				// still updated afterwards.
				modelNameHandler(this.CombBox4.SelectedItem.ToString());
			}
			catch
			{
			}
			// Phase selection is shown only when the config flag is "True" and the model is among
			// the first six entries, ES 1800 through ES 5000; larger models, which the engine
			// takes as three-phase, and a missing config hide it.
			if (ReadMix() == "True")
			{
				if (CombBox4.SelectedIndex < 6)
				{
					Label7.Visible = true;
					CombBox5.Visible = true;
				}
				else
				{
					Label7.Visible = false;
					CombBox5.Visible = false;
				}
			}
			else
			{
				Label7.Visible = false;
				CombBox5.Visible = false;
			}
		}
		/// <summary>
		/// 讀取設備配置
		/// </summary>
		private string ReadMix()
		{
			// Config.set is read from the application's startup directory. Only the first line is
			// used: it is split on commas, and the thirteenth field (index 12) is returned
			// unchanged, so the caller's comparison with "True" is exact. Example: a first line
			// "a,b,c,d,e,f,g,h,i,j,k,l,True" yields "True", and a missing file yields an empty
			// string.
			string FileName = @"\Config.set";
			string[] lines;
			string str = "";
			if (File.Exists(Application.StartupPath + FileName))
			{
				//鎖定檔案
				StreamReader myfile = new StreamReader(Application.StartupPath + FileName, System.Text.Encoding.Default);
				//開始讀檔
				try
				{
					lines = File.ReadAllLines(Application.StartupPath + FileName);
					// An empty file, or a first line with fewer than thirteen fields, throws
					// IndexOutOfRangeException. Nothing here catches it, so it leaves the combo
					// handler outside that handler's try.
					string[] values = lines[0].Split(',');
					str = values[12];

				}
				finally
				{
					if (myfile != null)
						myfile.Dispose();
				}
			}
			return str;
		}
        private void CombBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 0 is RS-232/485, 1 is RJ45 and 2 is USB, matching the order the items were
			// added in Init. Serial shows the port list, RJ45 relabels Label3 as "IP" and shows
			// the text box, and USB hides the address row entirely.
			if (CombBox1.SelectedIndex == 0)
			{
				Label3.Text = "Com Port";
				Label3.Visible = true;
				CombBox2.Visible = true;
				TextBox2.Visible = false;
			}
			else if (CombBox1.SelectedIndex == 1)
			{
				Label3.Text = "IP";
				Label3.Visible = true;
				CombBox2.Visible = false;
				TextBox2.Visible = true;
			}
			else
			{
				Label3.Visible = false;
				CombBox2.Visible = false;
				TextBox2.Visible = false;
			}
		}

        private void CombBox2_DropDown(object sender, EventArgs e)
        {
            // The list is rebuilt from the serial ports present each time it opens, which also
            // clears any earlier selection. When no ports are found, the message is shown and the
            // list stays empty.
            CombBox2.Items.Clear();
            CombBox2.Items.AddRange(SerialPort.GetPortNames());
            if (CombBox2.Items.Count == 0)
            {
                MessageBox.Show("NO Com port");
            }
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            // Closing is refused while the count is 1 or less. Disposing panel1 also removes it
            // from whatever parent holds it, and after that the count delegate is called with 1.
            if (SettingForm.RealTimeInverterCount > 1)
            {
                IsShow = false;
                panel1.Dispose();
                this.ChangMachineCount(1);
            }
            else
            {
                MessageBox.Show("Can't be close,when machine count =1.");
            }
        }
	}
}
