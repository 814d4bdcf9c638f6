namespace Windows.ReplicationUtility.InfrastructureLayer.Details
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;

    using Adapters;

    /// <summary>
    /// The last page: it holds no input; its caption comes from the view model and the main form's
    /// Finish button and progress bar do the work.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LoadProjectPage : UserControl, IPage
    {
        private readonly LoadProjectPageViewModel _viewModel;

        private IContainer components;

        /// <summary>
        /// Parameterless constructor for the designer. It leaves _viewModel null.
        /// </summary>
        public LoadProjectPage()
        {
            InitializeComponent();
        }

        internal LoadProjectPage(LoadProjectPageViewModel viewModel)
            : this()
        {
            _viewModel = viewModel;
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
            this.SuspendLayout();
// 
// LoadProjectPage
// 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Name = "LoadProjectPage";
            this.Size = new System.Drawing.Size(372, 141);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
