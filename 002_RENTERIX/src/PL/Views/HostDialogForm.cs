/*
 * Windows Forms dialog that hosts WPF content in a docked ElementHost. Callers assign a WPF
 * UserControl to eHost.Child. When the form is first shown, its client area is resized to that
 * control's measured size.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Drawing;

using RENTERIX.PL.ViewModels;

using Forms = System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace RENTERIX.PL.Views
{

    public class HostDialogForm : Forms.Form
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Public so callers can place the WPF content in eHost.Child before showing the form.
        /// </summary>
        public ElementHost eHost;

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

        /// <summary>
        /// The 786x562 size set here is only a starting value, because FormShow resizes the form to
        /// its content. The dialog scales by DPI, opens centered on its parent, stays out of the
        /// taskbar and has no minimize or maximize box.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HostDialogForm));
            this.eHost = new ElementHost();

            this.SuspendLayout();
            //
            // eHost
            //
            this.eHost.Dock = Forms.DockStyle.Fill;
            this.eHost.Location = new System.Drawing.Point(0, 0);
            this.eHost.Margin = new Forms.Padding(2, 2, 2, 2);
            this.eHost.Name = "eHost";
            this.eHost.Size = new System.Drawing.Size(786, 562);
            this.eHost.TabIndex = 0;
            this.eHost.Text = "eHost";
            this.eHost.Child = null;
            //
            // HostDialogForm
            //
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(786, 562);
            this.Controls.Add(this.eHost);
            this.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/RENTERIX;component/Images/tcad_d.ico")).Stream);
            this.KeyPreview = true;
            this.Margin = new Forms.Padding(2, 2, 2, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HostDialogForm";
            this.ShowInTaskbar = false;
            this.StartPosition = Forms.FormStartPosition.CenterParent;
            this.Shown += new System.EventHandler(this.FormShow);
            this.ResumeLayout(false);
        }

        private void FormShow
            (Object sender
            , EventArgs e)
        {
            var thisForm = sender as HostDialogForm;

            if (thisForm == null)
                return;

            // The hosted child must be a WPF UserControl for this cast to succeed.
            System.Windows.Controls.UserControl userControl = (System.Windows.Controls.UserControl)thisForm.eHost.Child;

            // Runs on Shown, after WPF layout, so ActualWidth and ActualHeight are measured. The
            // client area is sized, so the title bar and borders come on top.
            thisForm.ClientSize = new System.Drawing.Size((int)userControl.ActualWidth, (int)userControl.ActualHeight);
        }
    }
}
