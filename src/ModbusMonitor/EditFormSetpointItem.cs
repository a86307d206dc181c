namespace ModbusMonitor
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// One setpoint row of EditFormSetpoint: set value, hysteresis and action, each with a flag
    /// that is set when its text changes.
    /// </summary>
    public class EditFormSetpointItem : UserControl
    {
        public TextBox tbSet;
        public TextBox tbHyst;
        public TextBox tbAction;
        public bool tbSetChanged;
        public bool tbHystChanged;
        public bool tbActionChanged;

        public EditFormSetpointItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Setting a box's Text from code also raises TextChanged, so after loading values from the
        /// unit a caller must call ClearChanged, or every row counts as edited.
        /// </summary>
        public bool Changed
        {
            get { return this.tbSetChanged || this.tbHystChanged || this.tbActionChanged; }
        }

        /// <summary>
        /// All three flags are reset together; a row is Changed again only after a later text
        /// change.
        /// </summary>
        public void ClearChanged()
        {
            this.tbSetChanged = false;
            this.tbHystChanged = false;
            this.tbActionChanged = false;
        }

        private void tbSet_TextChanged(object sender, EventArgs e)
        {
            this.tbSetChanged = true;
        }

        private void tbHyst_TextChanged(object sender, EventArgs e)
        {
            this.tbHystChanged = true;
        }

        private void tbAction_TextChanged(object sender, EventArgs e)
        {
            this.tbActionChanged = true;
        }

        private void InitializeComponent()
        {
            this.tbSet = new TextBox();
            this.tbHyst = new TextBox();
            this.tbAction = new TextBox();
            base.SuspendLayout();
            this.tbSet.Location = new Point(0, 0);
            this.tbSet.Name = "tbSet";
            this.tbSet.Size = new Size(68, 20);
            this.tbSet.TabIndex = 0;
            this.tbSet.TextAlign = HorizontalAlignment.Right;
            this.tbSet.TextChanged += new EventHandler(this.tbSet_TextChanged);
            this.tbHyst.Location = new Point(74, 0);
            this.tbHyst.Name = "tbHyst";
            this.tbHyst.Size = new Size(68, 20);
            this.tbHyst.TabIndex = 1;
            this.tbHyst.TextAlign = HorizontalAlignment.Right;
            this.tbHyst.TextChanged += new EventHandler(this.tbHyst_TextChanged);
            this.tbAction.Location = new Point(148, 0);
            this.tbAction.Name = "tbAction";
            this.tbAction.Size = new Size(68, 20);
            this.tbAction.TabIndex = 2;
            this.tbAction.TextAlign = HorizontalAlignment.Right;
            this.tbAction.TextChanged += new EventHandler(this.tbAction_TextChanged);
            base.Controls.Add(this.tbAction);
            base.Controls.Add(this.tbHyst);
            base.Controls.Add(this.tbSet);
            base.Name = "EditFormSetpointItem";
            base.Size = new Size(216, 23);
            base.ResumeLayout(false);
        }
    }
}
