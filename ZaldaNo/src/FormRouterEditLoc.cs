/*
 * Modal editor for one router location: the caller fills the four internal text boxes and reads
 * them back after it closes. Save and Delete each record their choice in iAction and then set
 * DialogResult to OK, which closes a form shown with ShowDialog.
 */
using System;
using System.Windows.Forms;

namespace ZaldaNo
{
    public class FormRouterEditLoc : Form
    {
        private System.Windows.Forms.Label label1;
        internal System.Windows.Forms.TextBox txtID;
        private System.Windows.Forms.Label label2;
        internal System.Windows.Forms.TextBox txtLoc;
        private System.Windows.Forms.Label label3;
        internal System.Windows.Forms.TextBox txtContainer;
        private System.Windows.Forms.Label label4;
        internal System.Windows.Forms.TextBox txtQty;
        private System.Windows.Forms.Button btSave;
        private System.Windows.Forms.Button btDelete;

        /// <summary>
        /// These are the values iAction can take; 0, its default, means neither button was pressed.
        /// </summary>
        public const int ACTION_SAVE   = 1;
        public const int ACTION_DELETE = 2;

        // What the user chose; read only when the form closes with DialogResult.OK.
        public int iAction;

        public FormRouterEditLoc()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtID = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtLoc = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtContainer = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtQty = new System.Windows.Forms.TextBox();
            this.btSave = new System.Windows.Forms.Button();
            this.btDelete = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 20);
            this.label1.Text = "ID";
            // 
            // txtID
            // 
            this.txtID.Location = new System.Drawing.Point(78, 4);
            this.txtID.Name = "txtID";
            this.txtID.Size = new System.Drawing.Size(156, 21);
            this.txtID.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(4, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 20);
            this.label2.Text = "Location";
            // 
            // txtLoc
            // 
            this.txtLoc.Location = new System.Drawing.Point(78, 32);
            this.txtLoc.Name = "txtLoc";
            this.txtLoc.Size = new System.Drawing.Size(156, 21);
            this.txtLoc.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(4, 60);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 20);
            this.label3.Text = "Container";
            // 
            // txtContainer
            // 
            this.txtContainer.Location = new System.Drawing.Point(78, 60);
            this.txtContainer.Name = "txtContainer";
            this.txtContainer.Size = new System.Drawing.Size(156, 21);
            this.txtContainer.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(4, 88);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 20);
            this.label4.Text = "Qty";
            // 
            // txtQty
            // 
            this.txtQty.Location = new System.Drawing.Point(78, 88);
            this.txtQty.Name = "txtQty";
            this.txtQty.Size = new System.Drawing.Size(156, 21);
            this.txtQty.TabIndex = 7;
            // 
            // btSave
            // 
            this.btSave.Location = new System.Drawing.Point(4, 120);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(72, 25);
            this.btSave.TabIndex = 8;
            this.btSave.Text = "Save";
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // btDelete
            // 
            this.btDelete.Location = new System.Drawing.Point(162, 120);
            this.btDelete.Name = "btDelete";
            this.btDelete.Size = new System.Drawing.Size(72, 25);
            this.btDelete.TabIndex = 9;
            this.btDelete.Text = "Delete";
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            // 
            // FormRouterEditLoc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 152);
            this.Controls.Add(this.btDelete);
            this.Controls.Add(this.btSave);
            this.Controls.Add(this.txtQty);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtContainer);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtLoc);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtID);
            this.Controls.Add(this.label1);
            this.Name = "FormRouterEditLoc";
            this.Text = "Location";
            this.ResumeLayout(false);
        }

        #endregion

        private void btSave_Click(object sender, EventArgs e)
        {
            iAction = ACTION_SAVE;
            this.DialogResult = DialogResult.OK;
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            iAction = ACTION_DELETE;
            this.DialogResult = DialogResult.OK;
        }
    }
}
