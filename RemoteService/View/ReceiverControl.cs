/*
 * Shows one receiver as a two-column table of caption and control rows, and serves as an
 * IReceiverView that the presenter fills through write-only properties and reads back through
 * MaxID, UsePrefix, Prefix and PortName. Every edit of the ID or prefix settings raises an event
 * that carries no data, so a handler has to read the current values from the properties.
 * NumericUpDown and CheckBox also raise their change events when a value is set from code, so the
 * presenter's own writes to these properties fire the same events. TestEnabled switches the two
 * test buttons, and test answers pile up at the top of the list.
 */
using System;
using System.Windows.Forms;
using RemoteService.Model;
using RemoteService.Presenter.IView;

namespace RemoteService.View
{
    /// <summary>
    /// Panel of one receiver: its details, the answers of the test mode, and its ID and prefix
    /// settings.
    /// </summary>
    public class ReceiverControl : UserControl, IReceiverView
    {
        private Label typeLabel = new Label();
        private Label portLabel = new Label();
        private Label serialNumberLabel = new Label();
        private Label softwareVersionLabel = new Label();
        private Label connectedLabel = new Label();
        /// <summary>
        /// The range is 0 to 65535, because Minimum is left at 0 and Maximum is set in the
        /// constructor; setting MaxID outside this range throws ArgumentOutOfRangeException.
        /// </summary>
        private NumericUpDown maxIDBox = new NumericUpDown();
        private CheckBox usePrefixBox = new CheckBox();
        /// <summary>
        /// The range is 0 to 64, and the Prefix setter throws for values outside it.
        /// </summary>
        private NumericUpDown prefixBox = new NumericUpDown();
        private Button startTestButton = new Button();
        private Button stopTestButton = new Button();
        private ListBox testAnswersList = new ListBox();

        public event EventHandler StartTestClicked;
        public event EventHandler StopTestClicked;
        public event EventHandler PrefixChanged;
        public event EventHandler IDRangeChanged;

        public ReceiverControl()
        {
            TableLayoutPanel table = new TableLayoutPanel();
            table.Dock = DockStyle.Fill;
            table.ColumnCount = 2;
            // With two columns, each pair added by addRow fills one row, and new rows are added as
            // the pairs arrive.
            table.AutoSize = true;
            addRow(table, "Type:", typeLabel);
            addRow(table, "Port:", portLabel);
            addRow(table, "Serial number:", serialNumberLabel);
            addRow(table, "Software version:", softwareVersionLabel);
            addRow(table, "Connected:", connectedLabel);
            addRow(table, "Highest ID:", maxIDBox);
            addRow(table, "Use prefix:", usePrefixBox);
            addRow(table, "Prefix:", prefixBox);
            addRow(table, "Test:", startTestButton);
            // The empty caption keeps the caption and control pairs lined up, so the stop button
            // sits under the start button.
            addRow(table, "", stopTestButton);
            addRow(table, "Test answers:", testAnswersList);

            maxIDBox.Maximum = ushort.MaxValue;
            prefixBox.Maximum = 64;
            startTestButton.Text = "Start test";
            stopTestButton.Text = "Stop test";
            testAnswersList.Height = 120;

            // These events fire only when the value really changes, so setting a property to the
            // value it already has raises nothing.
            maxIDBox.ValueChanged += delegate { OnIDRangeChanged(); };
            // Both the checkbox and the prefix box raise PrefixChanged, so a handler can't tell
            // which of the two changed.
            usePrefixBox.CheckedChanged += delegate { OnPrefixChanged(); };
            prefixBox.ValueChanged += delegate { OnPrefixChanged(); };
            startTestButton.Click += delegate { OnStartTestClicked(); };
            stopTestButton.Click += delegate { OnStopTestClicked(); };

            Controls.Add(table);
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// The caption must be added before its control, because the table fills cells left to
        /// right; every control gets a fixed width of 200.
        /// </summary>
        private static void addRow(TableLayoutPanel table, string caption, Control control)
        {
            table.Controls.Add(new Label() { Text = caption, AutoSize = true });
            control.Width = 200;
            table.Controls.Add(control);
        }

        public ReceiverType Type
        {
            set { typeLabel.Text = value.ToString(); }
        }

        public string PortName
        {
            get { return portLabel.Text; }
            set { portLabel.Text = value; }
        }

        public string SerialNumber
        {
            set { serialNumberLabel.Text = value; }
        }

        public string SoftwareVersion
        {
            set { softwareVersionLabel.Text = value; }
        }

        public bool IsConnected
        {
            set { connectedLabel.Text = value ? "yes" : "no"; }
        }

        public bool TestEnabled
        {
            // This reads the stop button, so it is true while a test runs; before the first set,
            // both buttons are enabled and the getter returns true.
            get { return stopTestButton.Enabled; }
            set
            {
                startTestButton.Enabled = !value;
                stopTestButton.Enabled = value;
            }
        }

        public int MaxID
        {
            // Value is a decimal, and the cast keeps its whole part, which is exact here because
            // the box shows no decimal places.
            get { return (int)maxIDBox.Value; }
            set { maxIDBox.Value = value; }
        }

        public bool UsePrefix
        {
            get { return usePrefixBox.Checked; }
            set { usePrefixBox.Checked = value; }
        }

        public int Prefix
        {
            get { return (int)prefixBox.Value; }
            set { prefixBox.Value = value; }
        }

        public void NewTestAnswer(int deviceNumber, int answer)
        {
            // Inserting at index 0 puts the newest answer on top; for example, device 3 answering
            // 1 adds "Remote 3: 1". The list is never trimmed.
            testAnswersList.Items.Insert(0, String.Format("Remote {0}: {1}", deviceNumber, answer));
        }

        private void OnStartTestClicked()
        {
            if (StartTestClicked != null)
            {
                StartTestClicked(this, EventArgs.Empty);
            }
        }

        private void OnStopTestClicked()
        {
            if (StopTestClicked != null)
            {
                StopTestClicked(this, EventArgs.Empty);
            }
        }

        private void OnPrefixChanged()
        {
            if (PrefixChanged != null)
            {
                PrefixChanged(this, EventArgs.Empty);
            }
        }

        private void OnIDRangeChanged()
        {
            if (IDRangeChanged != null)
            {
                IDRangeChanged(this, EventArgs.Empty);
            }
        }
    }
}
