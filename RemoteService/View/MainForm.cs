/*
 * Shows the service's state and its receivers in a WinForms window that serves as the IMainView of
 * a MainPresenter, and the presenter is only created when the form loads. The presenter sends
 * state in through the write-only properties and the create, delete, tooltip and inform methods.
 * The user's actions go back out as the AddNewReceiver, RemoveCurrentReceiver and Terminating
 * events. Each receiver gets a TabPage whose Tag holds its IReceiver and whose only child is its
 * ReceiverControl, and both GetCurrentReceiver and DeleteReceiverControl depend on that layout.
 * The window can only close after Terminate has set the terminating flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CommonLib;
using RemoteService.Model;
using RemoteService.Model.Config;
using RemoteService.Presenter;
using RemoteService.Presenter.IView;

namespace RemoteService.View
{
    /// <summary>
    /// The service's window: its mode and clients, the handled devices and settings errors, adding
    /// and removing receivers by hand, and one tab per receiver. Tooltips are balloon tips of the
    /// tray icon.
    /// </summary>
    public class MainForm : Form, IMainView
    {
        private Label modeLabel = new Label();
        private Label connectedClientsLabel = new Label();
        private Label handledDevicesLabel = new Label();
        private Label settingErrorsLabel = new Label();
        /// <summary>
        /// Only InformAddingNewReceiverFailed writes to this label, so it keeps the last failure
        /// until the next one replaces it.
        /// </summary>
        private Label statusLabel = new Label();
        /// <summary>
        /// Its DropDownStyle is left at the default, so the user can type any port name, and Add
        /// sends portBox.Text even when that name is not in the list.
        /// </summary>
        private ComboBox portBox = new ComboBox();
        private ComboBox typeBox = new ComboBox();
        private Button addButton = new Button();
        private Button removeButton = new Button();
        private TabControl receiverTabs = new TabControl();
        private NotifyIcon trayIcon = new NotifyIcon();
        /// <summary>
        /// Stays null until OnLoad runs.
        /// </summary>
        private MainPresenter presenter;
        /// <summary>
        /// Only Terminate sets this flag, and until it is set OnFormClosing cancels every close.
        /// </summary>
        private bool terminating;

        /// <summary>
        /// These events are raised through the On... helpers at the end of the class, which do
        /// nothing when there is no subscriber.
        /// </summary>
        public event AddNewReceiverActionHandler AddNewReceiver;
        public event EventHandler RemoveCurrentReceiver;
        public event EventHandler Terminating;

        public MainForm()
        {
            Text = "Remote service";
            Size = new Size(520, 600);

            FlowLayoutPanel infoPanel = new FlowLayoutPanel() { Dock = DockStyle.Top, FlowDirection = FlowDirection.TopDown, AutoSize = true };
            foreach (Label label in new Label[] { modeLabel, connectedClientsLabel, handledDevicesLabel, settingErrorsLabel, statusLabel })
            {
                label.AutoSize = true;
                infoPanel.Controls.Add(label);
            }

            FlowLayoutPanel addPanel = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
            typeBox.DropDownStyle = ComboBoxStyle.DropDownList;
            addButton.Text = "Add";
            removeButton.Text = "Remove";
            // The cast unboxes SelectedItem, and OnLoad has already selected the first type, so
            // SelectedItem is not null when the button is clicked.
            addButton.Click += delegate { OnAddNewReceiver(portBox.Text, (ReceiverType)typeBox.SelectedItem); };
            removeButton.Click += delegate { OnRemoveCurrentReceiver(); };
            addPanel.Controls.AddRange(new Control[] { portBox, typeBox, addButton, removeButton });

            // Docking runs in reverse order of the Controls collection, so the panel added last
            // takes the top edge first. That puts infoPanel above addPanel, and receiverTabs fills
            // what is left; adding the Fill control later would let it cover the panels.
            receiverTabs.Dock = DockStyle.Fill;
            Controls.Add(receiverTabs);
            Controls.Add(addPanel);
            Controls.Add(infoPanel);

            trayIcon.Icon = SystemIcons.Application;
            // The tooltip reuses the window title, which stays well under the NotifyIcon text
            // length limit.
            trayIcon.Text = Text;
            // The icon shows from construction on, because the balloon tips need it, and Terminate
            // hides it again before exit.
            trayIcon.Visible = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The presenter gets the view once the form exists, and the port and type lists below
            // come from it, so they are filled only after this line.
            presenter = new MainPresenter(this);
            ModelInstance.Instance.ChangeLanguageRequest += model_ChangeLanguageRequest;
            portBox.Items.AddRange(presenter.GetAvailablePortNames());
            foreach (ReceiverType type in presenter.GetReceiverTypes())
            {
                typeBox.Items.Add(type);
            }
            // This throws ArgumentOutOfRangeException if GetReceiverTypes gave no types, so the
            // presenter must offer at least one type.
            typeBox.SelectedIndex = 0;
        }

        private void model_ChangeLanguageRequest(CultureInfo newCulture)
        {
            // A culture set inside an Invoke is undone when the call returns, so the default of
            // every thread is set, the UI thread's among them.
            CultureInfo.DefaultThreadCurrentUICulture = newCulture;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing the window terminates the service as a Terminate packet does; the presenter
            // calls Terminate, which closes it for good.
            if (!terminating)
            {
                // Cancelling keeps the window open, while OnTerminating hands the shutdown to the
                // event's subscribers.
                e.Cancel = true;
                OnTerminating();
            }
            // The base call still runs, so FormClosing handlers see Cancel set to true.
            base.OnFormClosing(e);
        }

        public void InformAddingNewReceiverFailed(string portName, Exception exception)
        {
            // Only the exception's Message is shown, and it overwrites the previous status.
            statusLabel.Text = String.Format("Adding the receiver on {0} failed:{1}", portName, exception.Message);
        }

        public void ShowNewReceiverFoundToolTip(ReceiverType type, string portName)
        {
            // A new balloon replaces any balloon still showing, so a quick run of found and lost
            // events leaves only the last one on screen.
            trayIcon.ShowBalloonTip(5000, "Receiver found", String.Format("{0} on {1}", type, portName), ToolTipIcon.Info);
        }

        public void ShowReceiverLostToolTip(ReceiverType type, string portName)
        {
            trayIcon.ShowBalloonTip(5000, "Receiver lost", String.Format("{0} on {1}", type, portName), ToolTipIcon.Warning);
        }

        public void ShowStartupToolTip(List<string> ports, ReceiverSettingsErrors settingErrors)
        {
            // For example, ports COM3 and COM4 give "Receivers: COM3, COM4", and an empty list
            // gives "Receivers: none"; a null list throws.
            string text = "Receivers: " + (ports.Count == 0 ? "none" : String.Join(", ", ports));
            if (settingErrors != ReceiverSettingsErrors.None)
            {
                text += Environment.NewLine + "Settings errors: " + settingErrors;
            }
            // When there are settings errors, they are both added to the text and shown with the
            // warning icon.
            trayIcon.ShowBalloonTip(5000, Text, text, settingErrors == ReceiverSettingsErrors.None ? ToolTipIcon.Info : ToolTipIcon.Warning);
        }

        public IReceiverView CreateNewReceiverControl(IReceiver receiver, int ordinalNumber)
        {
            ReceiverControl control = new ReceiverControl();
            // For example, ordinal number 2 gives a tab title of the form "2: " followed by the
            // receiver type's name; the Tag is what GetCurrentReceiver later returns.
            TabPage page = new TabPage(String.Format("{0}: {1}", ordinalNumber, receiver.GetReceiverType()));
            page.Tag = receiver;
            page.Controls.Add(control);
            receiverTabs.TabPages.Add(page);
            // The presenter keeps this IReceiverView, and DeleteReceiverControl expects to get
            // back exactly this control, still sitting directly on its tab page.
            return control;
        }

        public void DeleteReceiverControl(IReceiverView view)
        {
            // The casts throw if the view is not a control made by CreateNewReceiverControl, or if
            // it has been moved off its page.
            Control control = (Control)view;
            TabPage page = (TabPage)control.Parent;
            receiverTabs.TabPages.Remove(page);
            // The page is removed first and disposed afterwards, and disposing it also disposes
            // the ReceiverControl on it.
            page.Dispose();
        }

        public void BeforeModelConfigSave()
        {
            // The receiver settings are written through CryptoSerializer to
            // Program.ReceiverConfigPath, taking them from the shared ModelInstance and not from
            // the controls.
            CryptoSerializer<ReceiverConfig>.SerializeToXML(ModelInstance.ReceiverConfigInstance, Program.ReceiverConfigPath);
        }

        public void Terminate()
        {
            // The flag is set before Exit is posted, so the FormClosing that Application.Exit
            // raises is not cancelled.
            terminating = true;
            trayIcon.Visible = false;
            // BeginInvoke queues Exit on the UI message loop, so Terminate returns to its caller
            // first; this needs the window handle, so Terminate must not be called before the form
            // is created.
            BeginInvoke(new MethodInvoker(Application.Exit));
        }

        public void ShowWindow()
        {
            Show();
        }

        public void HideWindow()
        {
            Hide();
        }

        public int ConnectedClients
        {
            set { connectedClientsLabel.Text = "Connected clients: " + value; }
        }

        public bool SocketServerMode
        {
            // true shows "Mode: socket server", and false shows "Mode: XML-RPC".
            set { modeLabel.Text = "Mode: " + (value ? "socket server" : "XML-RPC"); }
        }

        public int HandledDevices
        {
            set { handledDevicesLabel.Text = "Handled devices: " + value; }
        }

        public ReceiverSettingsErrors SettingErrors
        {
            set { settingErrorsLabel.Text = "Settings errors: " + value; }
        }

        public IReceiver GetCurrentReceiver()
        {
            if (receiverTabs.SelectedTab == null)
            {
                // There is no selected tab when no receiver has been added or all have been
                // removed.
                return null;
            }
            // The cast relies on every page being made by CreateNewReceiverControl, which stores
            // the IReceiver in Tag.
            return (IReceiver)receiverTabs.SelectedTab.Tag;
        }

        private void OnAddNewReceiver(string portName, ReceiverType type)
        {
            if (AddNewReceiver != null)
            {
                AddNewReceiver(portName, type);
            }
        }

        private void OnRemoveCurrentReceiver()
        {
            if (RemoveCurrentReceiver != null)
            {
                RemoveCurrentReceiver(this, EventArgs.Empty);
            }
        }

        private void OnTerminating()
        {
            if (Terminating != null)
            {
                Terminating(this, EventArgs.Empty);
            }
        }
    }
}
