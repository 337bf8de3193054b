/*
 * Builds two device settings panels in code, TemperSetting and IllSetting, each a bordered Panel
 * holding a name box, an ID box, an interface choice and, on the third row, either a serial port
 * list or an IP box. Init creates every control, keeps it in a public field so the owner can read
 * what was entered, and wires three handlers. Choosing an interface in CombBox1 decides which
 * third-row control is shown, opening the port list rescans the serial ports, and the X button
 * disposes the panel, clears IsShow and reports a code through the ChangMachineCount delegate.
 * Init sets no position or size on panel1, so those are left to the owner.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.IO.Ports ;

namespace SolarUI
{
    /// <summary>
    /// Builds one temperature device settings panel in code. Call Init before reading any of the
    /// controls.
    /// </summary>
    class TemperSetting
    {
        /// <summary>
        /// Root container for every control built in Init. Disposing it in Button1_Click also
        /// disposes all of them. It is null until Init runs.
        /// </summary>
        public Panel panel1;
        public Label Label1;
        public TextBox TextBox1;
        public Label Label2;
        /// <summary>
        /// Interface choice, with index 0 for serial and 1 for RJ45. Its change handler decides
        /// whether Label3, CombBox2 and TextBox2 are visible.
        /// </summary>
        public ComboBox CombBox1;
        public Label Label3;
        /// <summary>
        /// Serial port list. It is empty until the user opens it and is refilled every time it
        /// opens.
        /// </summary>
        public ComboBox CombBox2;
        public Label Label4;
        /// <summary>
        /// Holds the device ID as free text and starts empty. Nothing in this class parses or
        /// checks it.
        /// </summary>
        public TextBox TextBox3;
        /// <summary>
        /// Gets no Text in Init, so it shows only its border until the owner assigns text.
        /// </summary>
        public Label Label6;
        /// <summary>
        /// Starts true. Button1_Click is the only place that sets it to false.
        /// </summary>
        public bool IsShow = true;
        /// <summary>
        /// IP entry used when CombBox1 is on RJ45. It starts empty and is not validated here.
        /// </summary>
        public TextBox TextBox2;
        public Button Button1;
        /// <summary>
        /// Called when the panel is closed, with the value 2.
        /// </summary>
        public ChangMachineCount ChangMachineCount;


        /// <summary>
        /// Each call builds a new set of controls and overwrites every field, so references taken
        /// from an earlier call still point at the old controls.
        /// </summary>
        public void Init()
        {
            panel1 = new Panel();
            panel1.BorderStyle = BorderStyle.Fixed3D;
            panel1.Name = "panel1";
            panel1.TabIndex = 1;
            panel1.BackColor = Color.PaleTurquoise ;

            Label1 = new Label();
            Label1.Location = new System.Drawing.Point(35, 10);
            Label1.Name = "label1";
            Label1.Size = new System.Drawing.Size(120, 23);
            // Every label uses the same 10 pt font by name. Windows falls back to another font if
            // it is not installed.
            Label1.Font = new System.Drawing.Font("新細明體", 10F);
            Label1.TabIndex = 2;
            Label1.Text = "Device Name::";
            Label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            panel1.Controls.Add(Label1);

            TextBox1 = new TextBox();
            TextBox1.Location = new System.Drawing.Point(155, 12);
            TextBox1.Name = "textBox1";
            TextBox1.Size = new System.Drawing.Size(110, 22);
            TextBox1.TabIndex = 3;
            // Default device name. The user may edit it, so the owner reads the current value from
            // TextBox1.Text.
            TextBox1.Text = "Temper";
            TextBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            panel1.Controls.Add(TextBox1);

            Label2 = new Label();
            Label2.Location = new System.Drawing.Point(35, 40);
            Label2.Name = "label2";
            Label2.Size = new System.Drawing.Size(120, 23);
            Label2.Font = new System.Drawing.Font("新細明體", 10F);
            Label2.TabIndex = 2;
            Label2.Text = "Connect Interface:";
            Label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            panel1.Controls.Add(Label2);

            CombBox1 = new ComboBox();
            // DropDownList blocks typing, so SelectedIndex can only be -1, 0 or 1 here.
            CombBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            CombBox1.FormattingEnabled = true;
            CombBox1.Location = new System.Drawing.Point(155, 40);
            CombBox1.Name = "combBox1";
            CombBox1.Size = new System.Drawing.Size(90, 20);
            CombBox1.TabIndex = 3;
            // Attached before the items are added. Adding items leaves SelectedIndex at -1 and
            // does not fire the handler, so the first call comes from the selection made at the
            // end of Init.
            CombBox1.SelectedIndexChanged += new EventHandler(CombBox1_SelectedIndexChanged);
            // Item order matters. The handler treats index 0 as serial and index 1 as RJ45, so
            // inserting or reordering items changes which controls appear.
            CombBox1.Items.Add("RS-232/485");
            CombBox1.Items.Add("RJ45");
            panel1.Controls.Add(CombBox1);

            Label3 = new Label();
            Label3.Location = new System.Drawing.Point(35, 70);
            Label3.Name = "label3";
            Label3.Size = new System.Drawing.Size(120, 23);
            Label3.Font = new System.Drawing.Font("新細明體", 10F);
            Label3.TabIndex = 4;
            // The handler replaces this text with "Com Port:" as soon as Init selects index 0.
            Label3.Text = "Computer port::";
            Label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            panel1.Controls.Add(Label3);

            // Also a DropDownList, so only names from the port scan can be chosen. SelectedItem
            // stays null until the user picks one.
            CombBox2 = new ComboBox();
            CombBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            CombBox2.FormattingEnabled = true;
            CombBox2.Location = new System.Drawing.Point(155, 70);
            CombBox2.Name = "combBox2";
            CombBox2.Size = new System.Drawing.Size(77, 20);
            CombBox2.TabIndex = 5;
            CombBox2.DropDown += new EventHandler(CombBox2_DropDown);
            panel1.Controls.Add(CombBox2);

            // The ID field sits in a second column, to the right of the name field.
            Label4 = new Label();
            Label4.Location = new System.Drawing.Point(280, 10);
            Label4.Name = "label4";
            Label4.Size = new System.Drawing.Size(120, 23);
            Label4.Font = new System.Drawing.Font("新細明體", 10F);
            Label4.TabIndex = 7;
            Label4.Text = "ID:";
            Label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            panel1.Controls.Add(Label4);

            TextBox3 = new TextBox();
            TextBox3.Location = new System.Drawing.Point(400, 10);
            TextBox3.Name = "textBox3";
            TextBox3.Size = new System.Drawing.Size(50, 22);
            TextBox3.TabIndex = 8;
            TextBox3.Text = "";
            TextBox3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            panel1.Controls.Add(TextBox3);

            Label6 = new Label();
            Label6.Location = new System.Drawing.Point(0, 0);
            // Shares the name "label1" with Label1. Both are controls inside panel1.
            Label6.Name = "label1";            
            Label6.AutoSize = true;
            Label6.Font = new System.Drawing.Font("新細明體", 10F);
            Label6.TabIndex = 11;            
            Label6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // Placed at the panel's top-left corner and auto-sized, so it grows to fit whatever
            // text is later assigned.
            panel1.Controls.Add(Label6);


            TextBox2 = new TextBox();
            // Occupies the same spot as CombBox2. CombBox1_SelectedIndexChanged keeps exactly one
            // of the two visible.
            TextBox2.Location = new System.Drawing.Point(155, 70);
            TextBox2.Name = "textBox2";
            TextBox2.Size = new System.Drawing.Size(110, 22);
            TextBox2.TabIndex = 6;
            TextBox2.Text = ""; 
            TextBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            panel1.Controls.Add(TextBox2);



            // No Location is set, so the button stays at the panel's origin unless the owner moves
            // it.
            Button1 = new Button();
            Button1.Name = "Button1";
            Button1.Size = new Size(23, 23);
            Button1.TabIndex = 12;
            Button1.Text = "X";
            Button1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            Button1.UseVisualStyleBackColor = true;
            Button1.Click += new EventHandler(Button1_Click);
            panel1.Controls.Add(Button1);
            // Set last, after every control exists, because the change handler touches Label3,
            // CombBox2 and TextBox2. Choosing index 0 starts the panel in serial mode.
            CombBox1.SelectedIndex = 0;
        }
        /// <summary>
        /// Index 0 means serial and shows the port list. Index 1 means RJ45 and shows the IP box.
        /// Any other index hides both.
        /// </summary>
        private void CombBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Branches on SelectedIndex rather than item text, so the behaviour follows item
            // position and not the strings "RS-232/485" and "RJ45".
            if (CombBox1.SelectedIndex == 0)
            {
                Label3.Text = "Com Port:";
                Label3.Visible = true;
                CombBox2.Visible = true;
                TextBox2.Visible = false;
            }
            else if (CombBox1.SelectedIndex == 1)
            {
                // Reuses Label3 as the caption for TextBox2, because both input controls share one
                // row at y 70.
                Label3.Text = "IP:";
                Label3.Visible = true;
                CombBox2.Visible = false;
                TextBox2.Visible = true;
            }
            else
            {
                // Reached when SelectedIndex is -1, for example if the owner clears the selection.
                // The whole third row is hidden then.
                Label3.Visible = false;
                CombBox2.Visible = false;
                TextBox2.Visible = false;
            }
        }
        /// <summary>
        /// Port names are fetched again every time the list opens, so adapters plugged in after the
        /// panel was built still appear.
        /// </summary>
        private void CombBox2_DropDown(object sender, EventArgs e)
        {
            // Clearing first keeps repeated openings from duplicating names. It also resets the
            // selection to -1, so a port picked earlier must be chosen again after each opening.
            CombBox2.Items.Clear();
            // GetPortNames returns the serial port names known to the system, such as COM3.
            CombBox2.Items.AddRange(SerialPort.GetPortNames());
            if (CombBox2.Items.Count == 0)
            {
                // Tells the user there is nothing to pick. The list is left empty.
                System.Windows.Forms.MessageBox.Show("NO Com port");
            }
        }
        /// <summary>
        /// Disposes the panel, which also disposes its child controls, and then calls the callback.
        /// IsShow lets owners skip this panel afterwards.
        /// </summary>
        void Button1_Click(object sender, EventArgs e)
        {
            // Set before the callback runs, so an owner that scans its panels from inside
            // ChangMachineCount already sees this one as closed.
            IsShow = false;
            // The fields are not cleared and still reference the disposed controls. Checking
            // IsShow first avoids touching them.
            panel1.Dispose();
            // Throws if no callback has been assigned.
            this.ChangMachineCount(2);
        }

    }

    /// <summary>
    /// Same layout and behaviour as TemperSetting, except for the default name "Ill" and the value
    /// 3 passed on close.
    /// </summary>
    class IllSetting
    {
        /// <summary>
        /// Same role as in TemperSetting. It is null until Init and is disposed by the X button.
        /// </summary>
        public Panel panel1;
        public Label Label1;
        public TextBox TextBox1;
        public Label Label2;
        public ComboBox CombBox1;
        public Label Label3;
        public ComboBox CombBox2;
        public Label Label4;
        public TextBox TextBox3;
        public Label Label6;
        /// <summary>
        /// Starts true. Button1_Click is the only place that sets it to false.
        /// </summary>
        public bool IsShow = true;
        public TextBox TextBox2;
        public Button Button1;
        /// <summary>
        /// Invoked without a null check in Button1_Click, so it must be assigned before the user
        /// can click X.
        /// </summary>
        public ChangMachineCount ChangMachineCount;


        /// <summary>
        /// Builds the same positions, sizes and tab indexes as TemperSetting.Init, control for
        /// control.
        /// </summary>
        public void Init()
        {
            panel1 = new Panel();
            panel1.BorderStyle = BorderStyle.Fixed3D;
            panel1.Name = "panel1";
            panel1.TabIndex = 1;
            panel1.BackColor = Color.PaleTurquoise;

            Label1 = new Label();
            Label1.Location = new System.Drawing.Point(35, 10);
            Label1.Name = "label1";
            Label1.Size = new System.Drawing.Size(120, 23);
            Label1.Font = new System.Drawing.Font("新細明體", 10F);
            Label1.TabIndex = 2;
            Label1.Text = "Device Name::";
            Label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            panel1.Controls.Add(Label1);

            TextBox1 = new TextBox();
            TextBox1.Location = new System.Drawing.Point(155, 12);
            TextBox1.Name = "textBox1";
            TextBox1.Size = new System.Drawing.Size(110, 22);
            TextBox1.TabIndex = 3;
            // Differs from TemperSetting's default "Temper". The user can change it before the
            // owner reads it.
            TextBox1.Text = "Ill";
            TextBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            panel1.Controls.Add(TextBox1);

            Label2 = new Label();
            Label2.Location = new System.Drawing.Point(35, 40);
            Label2.Name = "label2";
            Label2.Size = new System.Drawing.Size(120, 23);
            Label2.Font = new System.Drawing.Font("新細明體", 10F);
            Label2.TabIndex = 2;
            Label2.Text = "Connect Interface:";
            Label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            panel1.Controls.Add(Label2);

            CombBox1 = new ComboBox();
            CombBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            CombBox1.FormattingEnabled = true;
            CombBox1.Location = new System.Drawing.Point(155, 40);
            CombBox1.Name = "combBox1";
            CombBox1.Size = new System.Drawing.Size(90, 20);
            CombBox1.TabIndex = 3;
            CombBox1.SelectedIndexChanged += new EventHandler(CombBox1_SelectedIndexChanged);
            CombBox1.Items.Add("RS-232/485");
            // Index 1. Together with "RS-232/485" at index 0, this order is what the handler's
            // branches expect.
            CombBox1.Items.Add("RJ45");
            panel1.Controls.Add(CombBox1);

            Label3 = new Label();
            Label3.Location = new System.Drawing.Point(35, 70);
            Label3.Name = "label3";
            Label3.Size = new System.Drawing.Size(120, 23);
            Label3.Font = new System.Drawing.Font("新細明體", 10F);
            Label3.TabIndex = 4;
            // Starts out as "Com Port:" to match index 0, which Init selects at the end.
            Label3.Text = "Com Port:";
            Label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            panel1.Controls.Add(Label3);

            CombBox2 = new ComboBox();
            CombBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            CombBox2.FormattingEnabled = true;
            // Shares the row at y 70 with TextBox2. After Init only one of the two is visible.
            CombBox2.Location = new System.Drawing.Point(155, 70);
            CombBox2.Name = "combBox2";
            CombBox2.Size = new System.Drawing.Size(77, 20);
            CombBox2.TabIndex = 5;
            CombBox2.DropDown += new EventHandler(CombBox2_DropDown);
            panel1.Controls.Add(CombBox2);

            Label4 = new Label();
            Label4.Location = new System.Drawing.Point(280, 10);
            Label4.Name = "label4";
            Label4.Size = new System.Drawing.Size(120, 23);
            Label4.Font = new System.Drawing.Font("新細明體", 10F);
            Label4.TabIndex = 7;
            Label4.Text = "ID:";
            Label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            panel1.Controls.Add(Label4);

            TextBox3 = new TextBox();
            TextBox3.Location = new System.Drawing.Point(400, 10);
            TextBox3.Name = "textBox3";
            TextBox3.Size = new System.Drawing.Size(50, 22);
            TextBox3.TabIndex = 8;
            TextBox3.Text = "";
            TextBox3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            panel1.Controls.Add(TextBox3);

            Label6 = new Label();
            Label6.Location = new System.Drawing.Point(0, 0);
            // Carries the same duplicate name as in TemperSetting, so a lookup by name cannot tell
            // Label6 from Label1.
            Label6.Name = "label1";
            Label6.AutoSize = true;
            Label6.Font = new System.Drawing.Font("新細明體", 10F);
            Label6.TabIndex = 11;
            Label6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            panel1.Controls.Add(Label6);


            TextBox2 = new TextBox();
            TextBox2.Location = new System.Drawing.Point(155, 70);
            TextBox2.Name = "textBox2";
            TextBox2.Size = new System.Drawing.Size(110, 22);
            TextBox2.TabIndex = 6;
            TextBox2.Text = "";   
            TextBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            panel1.Controls.Add(TextBox2);



            // Like TemperSetting's button, it has no Location and sits at the panel origin unless
            // the owner moves it.
            Button1 = new Button();
            Button1.Name = "Button1";
            Button1.Size = new Size(23, 23);
            Button1.TabIndex = 12;
            Button1.Text = "X";
            Button1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            Button1.UseVisualStyleBackColor = true;
            Button1.Click += new EventHandler(Button1_Click);
            panel1.Controls.Add(Button1);
            // Must run after TextBox2 and CombBox2 exist, because the handler changes their
            // visibility.
            CombBox1.SelectedIndex = 0;
        }

        /// <summary>
        /// Uses the same mapping as TemperSetting. Index 0 shows the port list, 1 shows the IP box,
        /// and -1 hides the third row.
        /// </summary>
        private void CombBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CombBox1.SelectedIndex == 0)
            {
                Label3.Text = "Com Port:";
                Label3.Visible = true;
                CombBox2.Visible = true;
                TextBox2.Visible = false;
            }
            else if (CombBox1.SelectedIndex == 1)
            {
                Label3.Text = "IP:";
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
        /// <summary>
        /// Rescans on every opening. Clearing first drops the previous selection and avoids
        /// duplicate entries.
        /// </summary>
        private void CombBox2_DropDown(object sender, EventArgs e)
        {
            CombBox2.Items.Clear();
            CombBox2.Items.AddRange(SerialPort.GetPortNames());
            if (CombBox2.Items.Count == 0)
            {
                // A modal box appears every time the list is opened while no ports are present.
                System.Windows.Forms.MessageBox.Show("NO Com port");
            }
        }
        void Button1_Click(object sender, EventArgs e)
        {
            // Cleared before Dispose and before the callback, the same order as in TemperSetting.
            IsShow = false;
            // Disposing the panel also removes it from whatever parent it was added to, together
            // with its children.
            panel1.Dispose();
            // The value 3 passed here tells the owner which kind of panel was closed.
            // TemperSetting passes 2.
            this.ChangMachineCount(3);
        }

    }

}
