/*
 * A WinForms dialog that shows one WPF UserControl in an ElementHost docked to fill the whole
 * client area. Callers set eHost.Child before showing the form. On the first Shown event the form
 * resizes its client area to the control's rendered size. The icon is read from an application
 * resource through a WPF pack URI, and KeyPreview lets the form see key events before the hosted
 * content does.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RENTERIX.PL.Views
{
    /// <summary>
    /// Form that hosts UserControls
    /// </summary>
    public class HostDialogForm : Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Public so callers can assign the WPF content through Child.
        /// </summary>
        public System.Windows.Forms.Integration.ElementHost eHost;
        public HostDialogForm()
        {
            InitializeComponent();
        }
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
            var resources =
              new System.ComponentModel.ComponentResourceManager(
                typeof(HostDialogForm));
          eHost = new System.Windows.Forms.Integration.ElementHost();
          this.SuspendLayout();
          // 
          // eHost
          // 
          eHost.Dock = System.Windows.Forms.DockStyle.Fill;
          eHost.Location = new System.Drawing.Point(0, 0);
          eHost.Margin = new System.Windows.Forms.Padding(2);
          eHost.Name = "eHost";
          eHost.Size = new System.Drawing.Size(786, 562);
          eHost.TabIndex = 0;
          eHost.Text = "eHost";
          eHost.Child = null;
          // 
          // HostDialogForm
          // 
          AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
          AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
          ClientSize = new System.Drawing.Size(786, 562);
          Controls.Add(eHost);
          Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new System.Uri("pack://application:,,,/ELLERIA.BIM.CATALOG.APP_001;component/favicon.ico")).Stream);
          this.KeyPreview = true;
          Margin = new System.Windows.Forms.Padding(2);
          MaximizeBox = false;
          MinimizeBox = false;
          Name = "HostDialogForm";
          ShowInTaskbar = false;
          StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
          Shown += HostDialogForm_Shown;
          this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs after the form first appears, when the hosted control has been laid out and its
        /// ActualWidth and ActualHeight are set. Child must be a WPF UserControl, and the cast
        /// relies on that. Fractional sizes are truncated, so 412.7 becomes 412.
        /// </summary>
        private void HostDialogForm_Shown(object? sender, EventArgs e)
        {
            var thisFrm = sender as HostDialogForm;
            if (thisFrm == null) return;
            var thisView = (System.Windows.Controls.UserControl)thisFrm.eHost.Child;
            // The client area is sized from the hosted view, so the title bar and borders come on
            // top.
            thisFrm.ClientSize = new System.Drawing.Size((int)thisView.ActualWidth, (int)thisView.ActualHeight);
        }

        #endregion
    }
}
