/*
 * Drives one receiver's panel and switches the receiver between a normal state and a test state.
 * Device details and config values are copied into the view at creation and again on each receiver
 * state change. Prefix and maximum ID edits made in the view are pushed back to the receiver.
 * Packets go to the panel while testing and to the model otherwise, and config changes are
 * forwarded to the main presenter for storage.
 */
using System;
using RemoteService.Model;
using RemoteService.Model.Config;
using RemoteService.Model.Packets;
using RemoteService.Presenter.IView;
using log4net;
using System.Windows.Forms;

namespace RemoteService.Presenter
{
  public class ReceiverPresenter
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(ReceiverPresenter));
    private Control control;
    private IReceiverView view;
    private IReceiver receiver;
    /// <summary>
    /// Fixed state used while testing, with TestMode set to Answers; normalState is the state to
    /// return to, and it is refreshed from the receiver each time a test starts.
    /// </summary>
    private ReceiverState testState;
    private ReceiverState normalState;
    private MainPresenter mainPresenter;

    private bool testEnabled;

    /// <summary>
    /// Without a saved state, the receiver starts in a default state with MultiAnswer enabled.
    /// </summary>
    public ReceiverPresenter(IReceiverView view, IReceiver receiver, MainPresenter mainPresenter) : this(view, receiver, mainPresenter, new ReceiverState() { MultiAnswer = true }) { }

    public ReceiverPresenter(IReceiverView view, IReceiver receiver, MainPresenter mainPresenter, ReceiverState state)
    {
      this.mainPresenter = mainPresenter;
      this.control = (Control)view;
      this.receiver = receiver;
      this.receiver.RemotePacketReceived += new RemotePacketReceivedHandler(receiver_RemotePacketReceived);
      this.receiver.StateChanged += new EventHandler(receiver_StateChanged);
      this.receiver.Config.ConfigChanged += Config_ConfigChanged;
      this.view = view;
      // The view is filled before its events are subscribed, so change events raised by these
      // setters do not reach the receiver.
      initializeView();

      this.view.StartTestClicked += new EventHandler(view_StartTestClicked);
      this.view.StopTestClicked += new EventHandler(view_StopTestClicked);
      this.view.IDRangeChanged += new EventHandler(view_IDRangeChanged);
      this.view.PrefixChanged += new EventHandler(view_PrefixChanged);

      testState = new ReceiverState();
      testState.TestMode = ReceiverTestMode.Answers;
      normalState = state;
      // Applies the initial state through StartTest even outside test mode, since ChangeState is
      // the only path that sends a state to the receiver.
      ChangeState(normalState);
    }

    private void Config_ConfigChanged(object sender, EventArgs e)
    {
      this.mainPresenter.ConfigChangedNotification(receiver.Config);
    }

    private void view_PrefixChanged(object sender, EventArgs e)
    {
      receiver.SetPrefix(view.UsePrefix, view.Prefix);
    }

    private void view_IDRangeChanged(object sender, EventArgs e)
    {
      receiver.SetNumberOfDevices(view.MaxID);
    }

    private void initializeView()
    {
      view.Type = receiver.GetReceiverType();
      view.PortName = receiver.GetPortName();
      view.SoftwareVersion = receiver.GetSoftwareVersion();
      view.SerialNumber = receiver.GetSerialNumber();
      view.MaxID = receiver.Config.MaxID;
      view.UsePrefix = receiver.Config.UsePrefix;
      view.Prefix = receiver.Config.Prefix;
      this.view.TestEnabled = testEnabled;
    }

    private delegate void packetReceivedhandler(IRemotePacket packet);
    /// <summary>
    /// BeginInvoke queues the update, so the receiver's thread does not wait for the panel. Each
    /// packet is reduced to a device number and one value; answer packets show only the first entry
    /// of Answers.
    /// </summary>
    private void passPacketToView(IRemotePacket packet)
    {
      if (control.InvokeRequired)
      {
        control.BeginInvoke(new packetReceivedhandler(passPacketToView), packet);
        return;
      }
      if (packet is AnswerPacket)
      {
        AnswerPacket answerP = packet as AnswerPacket;
        view.NewTestAnswer(answerP.RemoteNumber, answerP.Answers[0]);
        log.Debug("Received test packet:" + packet);
      }
      else if (packet is TeacherPacket)
      {
        TeacherPacket teacherP = packet as TeacherPacket;
        view.NewTestAnswer(teacherP.RemoteNumber, (int)teacherP.KeyCode);
        log.Debug("Received test packet:" + packet);
      }
      else if (packet is PresencePacket)
      {
        PresencePacket presenceP = packet as PresencePacket;
        view.NewTestAnswer(presenceP.RemoteNumber, 101);
        log.Debug("Received test packet:" + packet);
      }
      else
        log.Error("Received wrong type of packet while testing: " + packet.PacketType.ToString());
    }

    private void receiver_RemotePacketReceived(IRemotePacket packet)
    {
      // While testing, packets are consumed by the panel and not forwarded to the model.
      if (testEnabled)
        passPacketToView(packet);
      else
        ModelInstance.Instance.OnRemotePacketReceived(packet);

    }

    private void receiver_StateChanged(object sender, EventArgs e)
    {
      if (this.control.InvokeRequired)
      {
        this.control.BeginInvoke(new EventHandler(receiver_StateChanged), sender, e);
      }
      else
      {
        this.initializeView();
      }
    }
    private void view_StopTestClicked(object sender, EventArgs e)
    {
      // testEnabled is cleared only after ChangeState succeeds; on failure it stays true, and the
      // view is told the real state below.
      if (this.testEnabled)
      {
        try
        {
          ChangeState(normalState);
          this.testEnabled = false;
        }
        catch (Exception ex)
        {
          log.Error("Cannot stop test", ex);
        }
      }
      view.TestEnabled = testEnabled;
    }

    private void view_StartTestClicked(object sender, EventArgs e)
    {
      if (!this.testEnabled)
      {
        // Captures the receiver's current state so that stopping restores what was active, not the
        // state passed at construction.
        normalState = receiver.GetLastState();
        try
        {
          ChangeState(testState);
          // Set only if the switch did not throw, so a failed start leaves the view showing test
          // mode off.
          testEnabled = true;
        }
        catch (Exception ex)
        {
          log.Error("Cannot start test", ex);
        }
      }
      view.TestEnabled = testEnabled;
    }

    private void ChangeState(ReceiverState state)
    {
      this.receiver.StartTest(state);
    }
  }
}
