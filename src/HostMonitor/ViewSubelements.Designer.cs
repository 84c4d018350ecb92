namespace HostMonitor
{
    partial class ViewSubelements
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewSubelements));
            this.listsub = new System.Windows.Forms.ListView();
            this.columnHeader13 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader14 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader15 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader16 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader18 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader19 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader17 = new System.Windows.Forms.ColumnHeader();
            this.muted = new System.Windows.Forms.ColumnHeader();
            this.right_click2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.enableSub = new System.Windows.Forms.ToolStripMenuItem();
            this.disableSub = new System.Windows.Forms.ToolStripMenuItem();
            this.muteAlert = new System.Windows.Forms.ToolStripMenuItem();
            this.right_click2.SuspendLayout();
            this.SuspendLayout();
            // 
            // listsub
            // 
            this.listsub.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listsub.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader13,
            this.columnHeader14,
            this.columnHeader15,
            this.columnHeader16,
            this.columnHeader18,
            this.columnHeader19,
            this.columnHeader17,
            this.muted});
            this.listsub.FullRowSelect = true;
            this.listsub.Location = new System.Drawing.Point(0, 0);
            this.listsub.Name = "listsub";
            this.listsub.Size = new System.Drawing.Size(988, 440);
            this.listsub.TabIndex = 3;
            this.listsub.UseCompatibleStateImageBehavior = false;
            this.listsub.View = System.Windows.Forms.View.Details;
            this.listsub.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listsub_MouseClick);
            // 
            // columnHeader13
            // 
            this.columnHeader13.Text = "Name";
            this.columnHeader13.Width = 235;
            // 
            // columnHeader14
            // 
            this.columnHeader14.Text = "Type";
            this.columnHeader14.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader14.Width = 143;
            // 
            // columnHeader15
            // 
            this.columnHeader15.Text = "Nr";
            this.columnHeader15.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader15.Width = 58;
            // 
            // columnHeader16
            // 
            this.columnHeader16.Text = "CurrentValue";
            this.columnHeader16.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader16.Width = 89;
            // 
            // columnHeader18
            // 
            this.columnHeader18.Text = "Low Value";
            this.columnHeader18.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader18.Width = 69;
            // 
            // columnHeader19
            // 
            this.columnHeader19.Text = "High Value";
            this.columnHeader19.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader19.Width = 66;
            // 
            // columnHeader17
            // 
            this.columnHeader17.Text = "Status";
            this.columnHeader17.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader17.Width = 92;
            // 
            // muted
            // 
            this.muted.Text = "Muted";
            this.muted.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // right_click2
            // 
            this.right_click2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.enableSub,
            this.disableSub,
            this.muteAlert});
            this.right_click2.Name = "right_click";
            this.right_click2.Size = new System.Drawing.Size(129, 70);
            // 
            // enableSub
            // 
            this.enableSub.Name = "enableSub";
            this.enableSub.Size = new System.Drawing.Size(128, 22);
            this.enableSub.Text = "Enable";
            this.enableSub.Click += new System.EventHandler(this.enableSub_Click);
            // 
            // disableSub
            // 
            this.disableSub.Name = "disableSub";
            this.disableSub.Size = new System.Drawing.Size(128, 22);
            this.disableSub.Text = "Disable";
            this.disableSub.Click += new System.EventHandler(this.disableSub_Click);
            // 
            // muteAlert
            // 
            this.muteAlert.Name = "muteAlert";
            this.muteAlert.Size = new System.Drawing.Size(128, 22);
            this.muteAlert.Text = "Mute alert";
            this.muteAlert.Click += new System.EventHandler(this.muteAlert_Click);
            // 
            // ViewSubelements
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(990, 440);
            this.Controls.Add(this.listsub);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "ViewSubelements";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "View Subelements";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ViewSubelements_FormClosing);
            this.right_click2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView listsub;
        private System.Windows.Forms.ColumnHeader columnHeader13;
        private System.Windows.Forms.ColumnHeader columnHeader14;
        private System.Windows.Forms.ColumnHeader columnHeader15;
        private System.Windows.Forms.ColumnHeader columnHeader16;
        private System.Windows.Forms.ColumnHeader columnHeader18;
        private System.Windows.Forms.ColumnHeader columnHeader19;
        private System.Windows.Forms.ColumnHeader columnHeader17;
        private System.Windows.Forms.ColumnHeader muted;
        private System.Windows.Forms.ContextMenuStrip right_click2;
        private System.Windows.Forms.ToolStripMenuItem enableSub;
        private System.Windows.Forms.ToolStripMenuItem disableSub;
        private System.Windows.Forms.ToolStripMenuItem muteAlert;
    }
}
