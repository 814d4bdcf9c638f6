/*
 * A wizard page that shows the project's algorithm description as rich text in a read-only box,
 * loaded once when the control first loads. The view model supplies the description as a stream,
 * and the page disposes it after loading. Load failures appear in a warning box instead of
 * propagating.
 */
namespace Windows.ReplicationUtility.InfrastructureLayer.Details
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;
    using System.IO;

    using Adapters;
    using Properties;

    [ExcludeFromCodeCoverage]
    public class HelloPage : UserControl, IPage
    {
        private readonly HelloViewModel _viewModel;

        private IContainer components;

        /// <summary>
        /// Used by the designer; without a view model no Load handler is attached and ViewModel
        /// returns null.
        /// </summary>
        public HelloPage()
        {
            InitializeComponent();
        }

        internal HelloPage(HelloViewModel viewModel)
            : this()
        {
            _viewModel = viewModel;
            this.Load += OnLoad;
        }

        private void OnLoad(object sender, EventArgs eventArgs)
        {
            Stream rtfStream = null;

            try
            {
                rtfStream = _viewModel.LoadAlgorithmDescription();
                
                // With no description in the project the box stays empty, and the finally block
                // then runs with nothing to dispose.
                if (rtfStream == null)
                {
                    return;
                }

                RichTextBoxFileLoader.Instance.Load(rtfStream, richTextBox1);
            }
            catch (Exception ex)
            {
                // The exception is reported and swallowed, so the page stays open with whatever
                // the box holds.
                MessageBox.Show(this, ex.Message, Resources.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                if (rtfStream != null)
                {
                    rtfStream.Dispose();
                }
            }
        }

        public BasePageViewModel ViewModel
        {
            get { return _viewModel; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
// 
// richTextBox1
// 
            this.richTextBox1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.richTextBox1.Location = new System.Drawing.Point(0, 3);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(372, 135);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = "";
// 
// HelloPage
// 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoSize = true;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.richTextBox1);
            this.Name = "HelloPage";
            this.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.Size = new System.Drawing.Size(372, 141);
            this.ResumeLayout(false);

        }

        private RichTextBox richTextBox1;

        #endregion
    }
}
