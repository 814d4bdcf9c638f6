/*
 * Binds the wizard window to MainViewModel. It subscribes to the view model's events, forwards
 * button clicks to it, and redraws the page, buttons and progress bar whenever a property changes.
 * Most handlers queue their work on the UI thread with BeginInvoke so the raising thread does not
 * wait. Message boxes are the exception: there the caller waits for the answer. Setup runs on
 * Load, and Dispose unsubscribes and detaches the pages without disposing them.
 */
namespace Windows.ReplicationUtility.InfrastructureLayer.Details
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;

    using Adapters;
    using Properties;

    /// <summary>
    /// The wizard's window: caption box, the current page, progress bar and the Back, Next, Finish
    /// and Cancel buttons, all driven by the MainViewModel. Notifications may come from worker
    /// threads and are carried over to the UI thread.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MainForm : Form
    {
        /// <summary>
        /// It is null only for an instance built by the designer constructor, and every handler
        /// assumes it is set.
        /// </summary>
        private readonly MainViewModel _viewModel;

        private IContainer components;

        /// <summary>
        /// Parameterless constructor for the designer. It leaves _viewModel null and subscribes to
        /// nothing.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// this() runs first, so the buttons exist before their captions are assigned.
        /// </summary>
        internal MainForm(MainViewModel viewModel)
            : this()
        {
            _viewModel = viewModel;
            this.Text = Resources.FormTitle;
            this.backButton.Text = Resources.Back;
            this.nextButton.Text = Resources.Next;
            this.finishButton.Text = Resources.WriteToDevice;
            this.cancelButton.Text = Resources.Cancel;

            // Each subscription here is removed in Dispose, so the view model stops calling into a
            // disposed form.
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            _viewModel.CaptionTextAdded += OnCaptionTextAdded;
            _viewModel.CaptionTextCleared += OnCaptionTextCleared;
            _viewModel.MessageBoxShowing += OnMessageBoxShowing;
            _viewModel.FormClosing += OnViewModelFormClosing;

            this.backButton.Click += (sender, args) => _viewModel.OnBack();
            this.nextButton.Click += (sender, args) => _viewModel.OnNext();
            this.finishButton.Click += (sender, args) => _viewModel.OnFinish(this);
            this.cancelButton.Click += (sender, args) => _viewModel.OnCancel(this);
            this.Load += OnLoad;
        }

        private void OnLoad(object sender, EventArgs eventArgs)
        {
            // Initialize runs before the first page is shown, so CurrentPage and the button states
            // already reflect it.
            _viewModel.Initialize();
            ShowCurrentPage();
            UpdateState();
        }

        /// <summary>
        /// Runs the action on the UI thread: at once when already there, otherwise queued.
        /// </summary>
        private void RunOnUiThread(Action action)
        {
            // Once the form is disposed, late notifications are dropped rather than marshalled to
            // a dead handle.
            if (this.IsDisposed) return;
            // BeginInvoke does not wait, so the queued action reads the view model's values when
            // it runs, not when the event was raised.
            if (this.InvokeRequired)
                this.BeginInvoke(action);
            else
                action();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RunOnUiThread(() =>
                {
                    // Only a change of CurrentPage rebuilds the page panel, but every property
                    // change refreshes the buttons and the progress bar.
                    if (e.PropertyName == BaseViewModel.GetPropertyName(() => _viewModel.CurrentPage))
                        ShowCurrentPage();
                    UpdateState();
                });
        }

        private void OnCaptionTextAdded(object sender, string text)
        {
            // The style is taken when the text is added, as the view model may change it right after.
            var font = _viewModel.CurrentCaptionFont;
            var indent = _viewModel.CurrentCaptionIndent;
            var color = _viewModel.CurrentCaptionColor;
            RunOnUiThread(() =>
                {
                    // The new text is selected so it can be styled: with 10 characters present and
                    // 5 appended, the range 10 to 15 is selected.
                    var start = this.captionBox.TextLength;
                    this.captionBox.AppendText(text);
                    this.captionBox.Select(start, this.captionBox.TextLength - start);
                    // A null font or an empty color falls back to the box's own font and color.
                    this.captionBox.SelectionFont = font ?? this.captionBox.Font;
                    this.captionBox.SelectionIndent = indent;
                    this.captionBox.SelectionColor = color.IsEmpty ? this.captionBox.ForeColor : color;
                    // Collapsing the selection to the end means the next append does not inherit
                    // this selection.
                    this.captionBox.Select(this.captionBox.TextLength, 0);
                });
        }

        private void OnCaptionTextCleared(object sender, EventArgs e)
        {
            RunOnUiThread(() => this.captionBox.Clear());
        }

        private void OnMessageBoxShowing(object sender, MessageBoxEventArgs e)
        {
            // The answer is needed before the handler returns, so a worker thread waits for it.
            Func<DialogResult> show = () => MessageBox.Show(this, e.Content, Resources.AppTitle, e.MessageBoxButtons, e.Icon);
            // Invoke blocks the worker until the user answers, so e.Result is set before the
            // handler returns on either thread.
            e.Result = this.InvokeRequired ? (DialogResult)this.Invoke(show) : show();
        }

        private void OnViewModelFormClosing(object sender, EventArgs e)
        {
            RunOnUiThread(Close);
        }

        private void ShowCurrentPage()
        {
            var page = _viewModel.CurrentPage;
            this.pagePanel.SuspendLayout();
            // Clear removes the previous page but does not dispose it.
            this.pagePanel.Controls.Clear();
            if (page != null)
            {
                page.Dock = DockStyle.Fill;
                this.pagePanel.Controls.Add(page);
            }
            // Passing true performs the pending layout, so the docked page is sized at once.
            this.pagePanel.ResumeLayout(true);
        }

        private void UpdateState()
        {
            this.backButton.Enabled = _viewModel.BackButtonEnabled;
            this.nextButton.Enabled = _viewModel.NextButtonEnabled;
            // Next and Finish share one position, and exactly one of them is visible.
            this.nextButton.Visible = !_viewModel.FinishButtonVisibled;
            this.finishButton.Visible = _viewModel.FinishButtonVisibled;
            this.finishButton.Enabled = _viewModel.FinishButtonEnabled;
            this.progressBar.Visible = _viewModel.ProgressVisibled;
            // The maximum is at least 1, and the value is clamped into 0 to maximum: a maximum of
            // 0 with a current value of 5 gives Maximum 1 and Value 1.
            this.progressBar.Maximum = Math.Max(1, _viewModel.ProgressMaxValue);
            this.progressBar.Value = Math.Max(0, Math.Min(this.progressBar.Maximum, _viewModel.ProgressCurrentValue));
        }

        protected override void Dispose(bool disposing)
        {
            // An instance built by the designer has no view model and no subscriptions to remove.
            if (disposing && _viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.CaptionTextAdded -= OnCaptionTextAdded;
                _viewModel.CaptionTextCleared -= OnCaptionTextCleared;
                _viewModel.MessageBoxShowing -= OnMessageBoxShowing;
                _viewModel.FormClosing -= OnViewModelFormClosing;
                // The pages belong to the start-up code, which disposes them after the form.
                this.pagePanel.Controls.Clear();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.captionBox = new System.Windows.Forms.RichTextBox();
            this.pagePanel = new System.Windows.Forms.Panel();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.backButton = new System.Windows.Forms.Button();
            this.nextButton = new System.Windows.Forms.Button();
            this.finishButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();
// 
// captionBox
// 
            this.captionBox.BackColor = System.Drawing.SystemColors.Window;
            this.captionBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.captionBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.captionBox.Location = new System.Drawing.Point(0, 0);
            this.captionBox.Name = "captionBox";
            this.captionBox.ReadOnly = true;
            this.captionBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.captionBox.Size = new System.Drawing.Size(484, 72);
            this.captionBox.TabIndex = 0;
            this.captionBox.TabStop = false;
            this.captionBox.Text = "";
// 
// pagePanel
// 
            this.pagePanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pagePanel.Location = new System.Drawing.Point(0, 72);
            this.pagePanel.Name = "pagePanel";
            this.pagePanel.Size = new System.Drawing.Size(484, 317);
            this.pagePanel.TabIndex = 1;
// 
// bottomPanel
// 
            this.bottomPanel.Controls.Add(this.progressBar);
            this.bottomPanel.Controls.Add(this.backButton);
            this.bottomPanel.Controls.Add(this.nextButton);
            this.bottomPanel.Controls.Add(this.finishButton);
            this.bottomPanel.Controls.Add(this.cancelButton);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 389);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(484, 72);
            this.bottomPanel.TabIndex = 2;
// 
// progressBar
// 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(12, 8);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(460, 18);
            this.progressBar.TabIndex = 0;
            this.progressBar.Visible = false;
// 
// backButton
// 
            this.backButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.backButton.Location = new System.Drawing.Point(104, 37);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(100, 25);
            this.backButton.TabIndex = 1;
// 
// nextButton
// 
            this.nextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nextButton.Location = new System.Drawing.Point(210, 37);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(150, 25);
            this.nextButton.TabIndex = 2;
// 
// finishButton
// 
            this.finishButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.finishButton.Location = new System.Drawing.Point(210, 37);
            this.finishButton.Name = "finishButton";
            this.finishButton.Size = new System.Drawing.Size(150, 25);
            this.finishButton.TabIndex = 3;
            this.finishButton.Visible = false;
// 
// cancelButton
// 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Location = new System.Drawing.Point(372, 37);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(100, 25);
            this.cancelButton.TabIndex = 4;
// 
// MainForm
// 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 461);
            this.Controls.Add(this.pagePanel);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.captionBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.bottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private RichTextBox captionBox;
        private Panel pagePanel;
        private Panel bottomPanel;
        private ProgressBar progressBar;
        private Button backButton;
        private Button nextButton;
        private Button finishButton;
        private Button cancelButton;

        #endregion
    }
}
