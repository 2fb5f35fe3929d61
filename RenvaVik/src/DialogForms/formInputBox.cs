/*
 * Modal input dialog: the caller sets label1 as the prompt, calls Pokaz and reads the typed text
 * from Odczyt. Pokaz returns true only when Ok is clicked or Enter is pressed; Anuluj or Escape
 * make it return false.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RenvaVik.Controls;

namespace RenvaVik.DialogForms
{
    /// <summary>
    /// Class InputBox
    /// </summary>
    internal class formInputBox : System.Windows.Forms.Form
    {
        private RenvaVik.Controls.XPButton BT_Ok;

        private RenvaVik.Controls.XPButton BT_Anuluj;

        public Label label1;

		/// <summary>
		/// Pole edytowalne uzytkownika na jego wejscia
		/// </summary>
        public TextBox Odczyt;

        private System.Windows.Forms.GroupBox groupBox1;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Set by the button handlers before Close, and read by Pokaz once ShowDialog returns; it
        /// starts out false.
        /// </summary>
        private bool Stan;

        public bool Pokaz()
        {
            this.ShowDialog();
            return Stan;
        }

        public formInputBox()
        {
            InitializeComponent();
            Stan = false;
        }

        /// Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Format fenetre

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.Odczyt = new System.Windows.Forms.TextBox();
            this.BT_Ok = new RenvaVik.Controls.XPButton();
            this.BT_Anuluj = new RenvaVik.Controls.XPButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Gainsboro;
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(336, 32);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Odczyt
            // 
            this.Odczyt.Location = new System.Drawing.Point(8, 54);
            this.Odczyt.Name = "Odczyt";
            this.Odczyt.Size = new System.Drawing.Size(336, 21);
            this.Odczyt.TabIndex = 0;
            this.Odczyt.Text = "";
            // 
            // BT_Ok
            // 
            this.BT_Ok.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.BT_Ok.Location = new System.Drawing.Point(104, 80);
            this.BT_Ok.Name = "BT_Ok";
            this.BT_Ok.Size = new System.Drawing.Size(104, 24);
            this.BT_Ok.TabIndex = 1;
            this.BT_Ok.Text = "Ok";
            this.BT_Ok.Click += new System.EventHandler(this.BT_Ok_Click);
            // 
            // BT_Anuluj
            // 
            this.BT_Anuluj.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.BT_Anuluj.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BT_Anuluj.Location = new System.Drawing.Point(240, 80);
            this.BT_Anuluj.Name = "BT_Anuluj";
            this.BT_Anuluj.Size = new System.Drawing.Size(104, 24);
            this.BT_Anuluj.TabIndex = 2;
            this.BT_Anuluj.Text = "Anuluj";
            this.BT_Anuluj.Click += new System.EventHandler(this.BT_Anuluj_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.Odczyt);
            this.groupBox1.Controls.Add(this.BT_Ok);
            this.groupBox1.Controls.Add(this.BT_Anuluj);
            this.groupBox1.Location = new System.Drawing.Point(0, -6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(352, 112);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            // 
            // formInputBox
            // 
            this.AcceptButton = this.BT_Ok;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.CancelButton = this.BT_Anuluj;
            this.ClientSize = new System.Drawing.Size(352, 106);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "formInputBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "InputBox";
            this.TopMost = true;
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private void BT_Ok_Click(object sender, System.EventArgs e)
        {
            Stan = true;
            // AcceptButton routes Enter here, and CancelButton routes Escape to BT_Anuluj_Click.
            Close();
        }

        private void BT_Anuluj_Click(object sender, System.EventArgs e)
        {
            Stan = false;
            Close();
        }
    }
}
