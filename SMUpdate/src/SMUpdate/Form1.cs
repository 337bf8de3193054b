/*
 * A small borderless, half-transparent, always-on-top window placed in a screen corner beside the
 * taskbar, showing the text read from Version.imy. Loading hands the command-line arguments and
 * the label to MT and calls MT.Start; closing calls MT.Stop. A file named test in the startup
 * folder sets the static TestMode flag and turns the window red.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SMUpdate
{
    public class Form1 : Form
    {

        String[] arg;
        public static bool TestMode;

        private MainThread MT = new MainThread();

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(0, 1);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(105, 20);
            this.label1.TabIndex = 0;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor =Color.FromArgb(192,192,255);
            this.ClientSize = new System.Drawing.Size(100, 10);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimumSize = new System.Drawing.Size(10, 10);
            this.Name = "Form1";
            this.Opacity = 0.5;
            this.ShowInTaskbar = false;
            this.Text = "Form1";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);

        }


        private System.Windows.Forms.Label label1;
        #endregion

        public Form1(String[] Inarg)
        {
            InitializeComponent();

            if(CODE.FileTool.CheckFileExits(Application.StartupPath+"\\test")==true)
            {
                TestMode=true;
                this.BackColor=Color.Red;
            }

            //啟動啟始值
            CheckForIllegalCrossThreadCalls = false;

            // With cross-thread checks off, setting label1 from a thread other than the UI thread
            // does not throw InvalidOperationException.
            arg = Inarg;

            if (arg.Length > 0)
            {
                // The caption is the process id followed directly by the first argument, e.g. id
                // 4312 and argument "-r" give "4312-r".
                this.Text = System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + arg[0];
            }
            else
            {
                this.Text = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            }

        }

        private void Form1_Load(object sender, EventArgs e)
        {
            MT.Arg = arg;
            MT.Start();
            MT.LB = label1;

            Location = getCornerLocation();
            label1.Text = CODE.FileTool.ReadFile(Application.StartupPath+"\\Version.imy");
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            MT.Stop();
        }

        public Point getCornerLocation()
        {
            // Stays at (0, 0) when none of the four cases below matches.
            int x = 0;
            int y = 0;
            Rectangle ScreenBounds = Screen.PrimaryScreen.Bounds;
            // WorkingArea is the screen minus the taskbar, so the edge it lost shows where the
            // taskbar is: full width at Y 0 means bottom or none, full height at X 0 means right,
            // full width with Y above 0 means top, and full height with X above 0 means left.
            if ((ScreenBounds.Width == Screen.PrimaryScreen.WorkingArea.Width) &&
                (Screen.PrimaryScreen.WorkingArea.Y == 0))
            {
                // On a 1920x1080 screen with a 40-pixel bottom taskbar, the working area is
                // 1920x1040, so a 100x10 window lands at (1820, 1030).
                x = Screen.PrimaryScreen.WorkingArea.Width - this.Size.Width;
                y = Screen.PrimaryScreen.WorkingArea.Height - this.Size.Height;
            }
            else if ((ScreenBounds.Height == Screen.PrimaryScreen.WorkingArea.Height) &&
                (Screen.PrimaryScreen.WorkingArea.X == 0))
            {
                // Taskbar on the right: WorkingArea.Width already excludes it, so the window sits
                // just left of it at the bottom.
                x = Screen.PrimaryScreen.WorkingArea.Width - this.Size.Width;
                y = Screen.PrimaryScreen.WorkingArea.Height - this.Size.Height;
            }
            else if ((ScreenBounds.Width == Screen.PrimaryScreen.WorkingArea.Width) &&
                (Screen.PrimaryScreen.WorkingArea.Y > 0))
            {
                x = Screen.PrimaryScreen.WorkingArea.Width - this.Size.Width;
                // Taskbar on top: the window goes to the top-right, just under it.
                y = Screen.PrimaryScreen.WorkingArea.Y;
            }
            else if ((ScreenBounds.Height == Screen.PrimaryScreen.WorkingArea.Height) &&
                (Screen.PrimaryScreen.WorkingArea.X > 0))
            {
                // Taskbar on the left: the window goes to the bottom-left, against the taskbar.
                x = Screen.PrimaryScreen.WorkingArea.X;
                y = Screen.PrimaryScreen.WorkingArea.Height - this.Size.Height;
            }

            return new Point(x,y);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            MT.SetStep(30);
        }

     
        
    }
}
