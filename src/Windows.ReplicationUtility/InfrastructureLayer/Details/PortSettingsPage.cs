/*
 * Binds the connection controls to PortSettingsViewModel in both directions. On Load the controls
 * are filled with change events silenced. Any value the controls had to change is then written
 * back, and only after that are the handlers attached, so the initial fill writes nothing back.
 * Control edits go into the view model. View model notifications, which may come from the polling
 * thread, redraw the whole page through UpdateAll. A changed, valid IP address raises
 * TcpConnectionSettingsChangedEvent.
 */
namespace Windows.ReplicationUtility.InfrastructureLayer.Details
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Forms;

    using Adapters;
    using Properties;

    using ReplicationUtilite.DomainLayer;
    using ReplicationUtilite.DomainLayer.Jalmenex.General;

    /// <summary>
    /// The connection page: connection type, port or IP address, device address, password, and the
    /// state the polling reports. Notifications may come from worker threads and are carried over
    /// to the UI thread.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PortSettingsPage : UserControl, IPage
    {
        private readonly PortSettingsViewModel _viewModel;
        // Set while the page writes the view model's values into its controls, so that the
        // controls' change events do not write them back.
        private bool _updatingControls;
        /// <summary>
        /// Holds the address last announced by the event, seeded with the loaded one, so retyping
        /// the starting address raises nothing.
        /// </summary>
        private string _lastRaisedIpAddress;

        private IContainer components;

        public PortSettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Load is hooked only here, so an instance built by the designer stays inert.
        /// </summary>
        internal PortSettingsPage(PortSettingsViewModel viewModel)
            : this()
        {
            _viewModel = viewModel;
            this.Load += OnLoad;
        }

        private void OnLoad(object sender, EventArgs eventArgs)
        {
            _updatingControls = true;
            try
            {
                this.connectionTypeLabel.Text = _viewModel.ConnectionTypeLabel;
                this.addressLabel.Text = _viewModel.DeviceAddressLabel;
                this.passwordLabel.Text = _viewModel.PasswordLabel;
                this.securedByPasswordLabel.Text = _viewModel.DeviceIsSecuredByPasswordLabel;
                this.connectionTypeComboBox.Items.AddRange(_viewModel.GetConnectionTypes().ToArray());
                this.portComboBox.Items.AddRange(_viewModel.GetAvailablePorts().ToArray());
                // The stored index is clamped to the last item: an index of 3 with two connection
                // types selects index 1.
                this.connectionTypeComboBox.SelectedIndex = Math.Min(_viewModel.ConnectionTypeSelectedIndex, this.connectionTypeComboBox.Items.Count - 1);
                // A name that is not in the list leaves nothing selected, which is handled below.
                this.portComboBox.SelectedItem = _viewModel.PortName;
                this.ipAddressTextBox.Text = _viewModel.IpAddress;
                this.addressTextBox.Text = _viewModel.Address;
                this.passwordTextBox.Text = _viewModel.Password;
            }
            finally
            {
                _updatingControls = false;
            }
            _lastRaisedIpAddress = _viewModel.IpAddress;
            // The combo box may have had to pick another item than the view model holds.
            if (this.connectionTypeComboBox.SelectedIndex != _viewModel.ConnectionTypeSelectedIndex)
                _viewModel.ConnectionTypeSelectedIndex = this.connectionTypeComboBox.SelectedIndex;
            // A port the machine lacks gives way to the first one listed.
            if (this.portComboBox.SelectedItem == null && this.portComboBox.Items.Count > 0)
            {
                this.portComboBox.SelectedIndex = 0;
                // The fallback port is written back by hand because the handlers are not attached
                // yet, so the selection change above reached nobody.
                _viewModel.PortName = Convert.ToString(this.portComboBox.SelectedItem);
            }

            // This is the only handler that also calls UpdateAll, so switching the type at once
            // swaps the port list and the address box.
            this.connectionTypeComboBox.SelectedIndexChanged += (s, e) => { if (!_updatingControls) _viewModel.ConnectionTypeSelectedIndex = this.connectionTypeComboBox.SelectedIndex; UpdateAll(); };
            this.portComboBox.SelectedIndexChanged += (s, e) => { if (!_updatingControls) _viewModel.PortName = Convert.ToString(this.portComboBox.SelectedItem); };
            this.addressTextBox.TextChanged += (s, e) => { if (!_updatingControls) _viewModel.Address = this.addressTextBox.Text; };
            this.passwordTextBox.TextChanged += (s, e) => { if (!_updatingControls) _viewModel.Password = this.passwordTextBox.Text; };
            this.ipAddressTextBox.TextChanged += OnIpAddressTextChanged;
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            UpdateAll();
        }

        private void OnIpAddressTextChanged(object sender, EventArgs e)
        {
            if (_updatingControls) return;
            // The view model's indexer returns the validation error for the named property, and a
            // null or empty result means the value is valid.
            _viewModel.IpAddress = this.ipAddressTextBox.Text;
            // Polling is restarted for a valid address that differs from the last one polled.
            if (string.IsNullOrEmpty(_viewModel[BaseViewModel.GetPropertyName(() => _viewModel.IpAddress)]) &&
                !string.Equals(_lastRaisedIpAddress, _viewModel.IpAddress, StringComparison.Ordinal))
            {
                // For example, typing an invalid character and then deleting it restores the
                // announced address, so no second event is raised.
                _lastRaisedIpAddress = _viewModel.IpAddress;
                DomainEvents.Raise(new TcpConnectionSettingsChangedEvent());
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications that arrive before the handle exists are dropped, because BeginInvoke
            // needs a handle and Load's UpdateAll draws the initial state.
            if (this.IsDisposed || !this.IsHandleCreated) return;
            // BeginInvoke lets the notifying thread continue without waiting for the redraw.
            if (this.InvokeRequired)
                this.BeginInvoke(new Action(UpdateAll));
            else
                UpdateAll();
        }

        private void UpdateAll()
        {
            if (this.IsDisposed) return;
            // The port list and the IP address box share one position, and only one of them is
            // shown.
            var serial = _viewModel.IsSerialPortListVisible;
            this.portLabel.Text = _viewModel.PortListLabel;
            this.portComboBox.Visible = serial;
            this.ipAddressTextBox.Visible = !serial;

            this.passwordLabel.Visible = _viewModel.IsPasswordAccess;
            this.passwordTextBox.Visible = _viewModel.IsPasswordAccess;
            this.securedByPasswordLabel.Visible = _viewModel.IsPasswordAccess;

            // A null or empty error shows the green Ok state, and any text shows the dark red
            // Warning state.
            var connected = string.IsNullOrEmpty(_viewModel.ConnectingError);
            this.stateLabel.Text = _viewModel.DeviceState;
            this.stateLabel.ForeColor = connected ? System.Drawing.Color.Green : System.Drawing.Color.DarkRed;
            this.statePictureBox.Image = connected ? Resources.Ok : Resources.Warning;
            this.connectingErrorLabel.Text = _viewModel.ConnectingError;

            var description = _viewModel.PortDescription ?? string.Empty;
            // The line count treats "\r\n" as one break because it is listed before "\n": "a\r\nb"
            // gives 2, and an empty description gives 1.
            var lines = description.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Length;
            // The view model derives the height from the line count, the font and twice the 3D
            // border height, and the box is shown only when that height is above zero.
            _viewModel.UpdatePortDescriptionHeight(lines, this.portDescriptionTextBox.Font, SystemInformation.Border3DSize.Height * 2, description);
            this.portDescriptionTextBox.Text = description;
            this.portDescriptionTextBox.Height = _viewModel.PortDescriptionHeight;
            this.portDescriptionTextBox.Visible = _viewModel.PortDescriptionHeight > 0;

            // A null error becomes an empty string, which clears the error icon.
            this.errorProvider.SetError(this.addressTextBox, _viewModel[BaseViewModel.GetPropertyName(() => _viewModel.Address)] ?? string.Empty);
            this.errorProvider.SetError(this.ipAddressTextBox, _viewModel[BaseViewModel.GetPropertyName(() => _viewModel.IpAddress)] ?? string.Empty);
        }

        public BasePageViewModel ViewModel
        {
            get { return _viewModel; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _viewModel != null)
            {
                // Handlers on the page's own controls go away with them, so only the view model
                // subscription needs removing.
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.connectionTypeLabel = new System.Windows.Forms.Label();
            this.connectionTypeComboBox = new System.Windows.Forms.ComboBox();
            this.portLabel = new System.Windows.Forms.Label();
            this.portComboBox = new System.Windows.Forms.ComboBox();
            this.ipAddressTextBox = new System.Windows.Forms.TextBox();
            this.addressLabel = new System.Windows.Forms.Label();
            this.addressTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.securedByPasswordLabel = new System.Windows.Forms.Label();
            this.statePictureBox = new System.Windows.Forms.PictureBox();
            this.stateLabel = new System.Windows.Forms.Label();
            this.connectingErrorLabel = new System.Windows.Forms.Label();
            this.portDescriptionTextBox = new System.Windows.Forms.TextBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.statePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
// 
// connectionTypeLabel
// 
            this.connectionTypeLabel.Location = new System.Drawing.Point(10, 12);
            this.connectionTypeLabel.Name = "connectionTypeLabel";
            this.connectionTypeLabel.Size = new System.Drawing.Size(140, 21);
            this.connectionTypeLabel.TabIndex = 0;
            this.connectionTypeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
// 
// connectionTypeComboBox
// 
            this.connectionTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.connectionTypeComboBox.Location = new System.Drawing.Point(160, 12);
            this.connectionTypeComboBox.Name = "connectionTypeComboBox";
            this.connectionTypeComboBox.Size = new System.Drawing.Size(180, 21);
            this.connectionTypeComboBox.TabIndex = 1;
// 
// portLabel
// 
            this.portLabel.Location = new System.Drawing.Point(10, 40);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(140, 21);
            this.portLabel.TabIndex = 2;
            this.portLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
// 
// portComboBox
// 
            this.portComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.portComboBox.Location = new System.Drawing.Point(160, 40);
            this.portComboBox.Name = "portComboBox";
            this.portComboBox.Size = new System.Drawing.Size(180, 21);
            this.portComboBox.TabIndex = 3;
// 
// ipAddressTextBox
// 
            this.ipAddressTextBox.Location = new System.Drawing.Point(160, 40);
            this.ipAddressTextBox.Name = "ipAddressTextBox";
            this.ipAddressTextBox.Size = new System.Drawing.Size(180, 20);
            this.ipAddressTextBox.TabIndex = 4;
            this.ipAddressTextBox.Visible = false;
// 
// addressLabel
// 
            this.addressLabel.Location = new System.Drawing.Point(10, 68);
            this.addressLabel.Name = "addressLabel";
            this.addressLabel.Size = new System.Drawing.Size(140, 21);
            this.addressLabel.TabIndex = 5;
            this.addressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
// 
// addressTextBox
// 
            this.addressTextBox.Location = new System.Drawing.Point(160, 68);
            this.addressTextBox.Name = "addressTextBox";
            this.addressTextBox.Size = new System.Drawing.Size(60, 20);
            this.addressTextBox.TabIndex = 6;
// 
// passwordLabel
// 
            this.passwordLabel.Location = new System.Drawing.Point(10, 96);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(140, 21);
            this.passwordLabel.TabIndex = 7;
            this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.passwordLabel.Visible = false;
// 
// passwordTextBox
// 
            this.passwordTextBox.Location = new System.Drawing.Point(160, 96);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(180, 20);
            this.passwordTextBox.TabIndex = 8;
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.passwordTextBox.Visible = false;
// 
// securedByPasswordLabel
// 
            this.securedByPasswordLabel.Location = new System.Drawing.Point(10, 122);
            this.securedByPasswordLabel.Name = "securedByPasswordLabel";
            this.securedByPasswordLabel.Size = new System.Drawing.Size(440, 30);
            this.securedByPasswordLabel.TabIndex = 9;
            this.securedByPasswordLabel.Visible = false;
// 
// statePictureBox
// 
            this.statePictureBox.Location = new System.Drawing.Point(10, 158);
            this.statePictureBox.Name = "statePictureBox";
            this.statePictureBox.Size = new System.Drawing.Size(16, 16);
            this.statePictureBox.TabIndex = 10;
            this.statePictureBox.TabStop = false;
// 
// stateLabel
// 
            this.stateLabel.AutoSize = true;
            this.stateLabel.Location = new System.Drawing.Point(32, 159);
            this.stateLabel.Name = "stateLabel";
            this.stateLabel.TabIndex = 11;
// 
// connectingErrorLabel
// 
            this.connectingErrorLabel.Location = new System.Drawing.Point(32, 178);
            this.connectingErrorLabel.Name = "connectingErrorLabel";
            this.connectingErrorLabel.Size = new System.Drawing.Size(420, 30);
            this.connectingErrorLabel.TabIndex = 12;
// 
// portDescriptionTextBox
// 
            this.portDescriptionTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.portDescriptionTextBox.Location = new System.Drawing.Point(10, 212);
            this.portDescriptionTextBox.Multiline = true;
            this.portDescriptionTextBox.Name = "portDescriptionTextBox";
            this.portDescriptionTextBox.ReadOnly = true;
            this.portDescriptionTextBox.Size = new System.Drawing.Size(442, 0);
            this.portDescriptionTextBox.TabIndex = 13;
            this.portDescriptionTextBox.TabStop = false;
// 
// errorProvider
// 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
// 
// PortSettingsPage
// 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.connectionTypeLabel);
            this.Controls.Add(this.connectionTypeComboBox);
            this.Controls.Add(this.portLabel);
            this.Controls.Add(this.portComboBox);
            this.Controls.Add(this.ipAddressTextBox);
            this.Controls.Add(this.addressLabel);
            this.Controls.Add(this.addressTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.securedByPasswordLabel);
            this.Controls.Add(this.statePictureBox);
            this.Controls.Add(this.stateLabel);
            this.Controls.Add(this.connectingErrorLabel);
            this.Controls.Add(this.portDescriptionTextBox);
            this.Name = "PortSettingsPage";
            this.Size = new System.Drawing.Size(464, 257);
            ((System.ComponentModel.ISupportInitialize)(this.statePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Label connectionTypeLabel;
        private ComboBox connectionTypeComboBox;
        private Label portLabel;
        private ComboBox portComboBox;
        private TextBox ipAddressTextBox;
        private Label addressLabel;
        private TextBox addressTextBox;
        private Label passwordLabel;
        private TextBox passwordTextBox;
        private Label securedByPasswordLabel;
        private PictureBox statePictureBox;
        private Label stateLabel;
        private Label connectingErrorLabel;
        private TextBox portDescriptionTextBox;
        private ErrorProvider errorProvider;

        #endregion
    }
}
