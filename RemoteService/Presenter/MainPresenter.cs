/*
 * Coordinates the main window with the model singleton. Finder events create or tear down a
 * receiver, its panel and a ReceiverPresenter, which are kept together as one BindingItem per
 * port. Model events may arrive off the UI thread, so handlers that touch the view first re-enter
 * themselves through Control.Invoke. A one-shot timer marks the first twelve seconds as startup,
 * which silences found and lost tooltips and ends with one summary tooltip. Receiver presenters
 * report config changes back here, and these are merged into the model's configured receivers.
 */
using RemoteService.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using RemoteService.Presenter.IView;
using log4net;
using RemoteService.Model.Config;
using System.Windows.Forms;
using System.IO.Ports;

namespace RemoteService.Presenter
{
  /// <summary>
  /// Groups the panel, receiver and presenter created for one port so they can be found by port
  /// name and removed together.
  /// </summary>
  public class BindingItem
  {
    /// <summary>
    /// Display number passed to the view; it is one more than the highest existing number, so gaps
    /// left by removed receivers are not filled.
    /// </summary>
    public int OrdinalNumber;
    public IReceiverView View { get; set; }
    public IReceiver Receiver { get; set; }
    public ReceiverPresenter Presenter { get; set; }
    public BindingItem(IReceiverView view, IReceiver receiver, ReceiverPresenter presenter, int number)
    {
      this.View = view;
      this.Receiver = receiver;
      this.Presenter = presenter;
      this.OrdinalNumber = number;
    }
  }
    
  public class MainPresenter
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(MainPresenter));
    private IMainView view;
    private ModelInstance modelInstance;
    private System.Windows.Forms.Control control;
    private System.Windows.Forms.Timer startupTimer;
    /// <summary>
    /// True only until the first tick, because the tick handler disables the timer and nothing
    /// re-enables it.
    /// </summary>
    private bool isStartingUp { get { return startupTimer.Enabled; } }
    /// <summary>
    /// Holds at most one entry per port, because the found handler rejects a port that is already
    /// bound.
    /// </summary>
    private List<BindingItem> bindings = new List<BindingItem>();

    public MainPresenter(IMainView view)
    {
      // The view must also be a WinForms Control, or this cast throws InvalidCastException; the
      // control is used only to marshal calls onto the UI thread.
      this.control = (Control)view;
      this.view = view;

      modelInstance = ModelInstance.Instance;


      this.modelInstance.ReceiverFinderInstance.ReceiverFound += new ReceiverChangedEventHandler(ReceiverFinderInstance_ReceiverFound);
      this.modelInstance.ReceiverFinderInstance.ReceiverLost += new ReceiverChangedEventHandler(ReceiverFinderInstance_ReceiverLost);
      this.modelInstance.ApplicationConnected += new EventHandler(refreshConnectedClients);
      this.modelInstance.ApplicationDisconnected += new EventHandler(refreshConnectedClients);

      this.view.AddNewReceiver += new AddNewReceiverActionHandler(mainView_AddNewReceiver);
      this.view.RemoveCurrentReceiver += new EventHandler(view_RemoveCurrentReceiver);
      this.modelInstance.ShowWindowRequest += new EventHandler(modelInstance_ShowWindowRequest);
      this.modelInstance.HideWindowRequest += new EventHandler(modelInstance_HideWindowRequest);
      this.modelInstance.TerminateRequest += new EventHandler(modelInstance_TerminateRequest);

      this.modelInstance.ReceiverManagerInstance.ConfigurationChanged += new EventHandler(ReceiverManagerInstance_ConfigurationChanged);

      initView();


      // Interval is in milliseconds, so the startup period lasts twelve seconds.
      this.startupTimer = new System.Windows.Forms.Timer();
      this.startupTimer.Interval = 12000;
      startupTimer.Tick += new EventHandler(startupTimer_Tick);
      startupTimer.Enabled = true;

      this.view.Terminating += new EventHandler(view_Terminating);
    }

    /// <summary>
    /// Only hands the selected receiver to the finder; bindings and panels are removed solely in
    /// the lost handler below.
    /// </summary>
    private void view_RemoveCurrentReceiver(object sender, EventArgs e)
    {
      ModelInstance.Instance.ReceiverFinderInstance.ManualRemoveTrigger(this.view.GetCurrentReceiver());
    }

    /// <summary>
    /// Routes the window's terminate signal through the model instead of terminating the view
    /// directly.
    /// </summary>
    private void view_Terminating(object sender, EventArgs e)
    {
      ModelInstance.Instance.OnTerminateRequest(sender, e);
    }

    private void ReceiverManagerInstance_ConfigurationChanged(object sender, EventArgs e)
    {
      // Pattern used by every handler below: when called off the UI thread, re-run synchronously
      // on it and skip the body on this pass.
      if (control.InvokeRequired)
      {
        control.Invoke(new EventHandler(ReceiverManagerInstance_ConfigurationChanged), sender, e);
      }
      else
      {
        refreshGeneralReceiverInfo();
      }
    }

    private void modelInstance_HideWindowRequest(object sender, EventArgs e)
    {
      if (control.InvokeRequired)
      {
        control.Invoke(new EventHandler(modelInstance_HideWindowRequest), sender, e);
      }
      else
      {
        view.HideWindow();
      }
    }

    private void modelInstance_TerminateRequest(object sender, EventArgs e)
    {
      if (control.InvokeRequired)
      {
        control.Invoke(new EventHandler(modelInstance_TerminateRequest), sender, e);
      }
      else
      {
        view.Terminate();
      }
    }

    private void modelInstance_ShowWindowRequest(object sender, EventArgs e)
    {
      if (control.InvokeRequired)
      {
        control.Invoke(new EventHandler(modelInstance_ShowWindowRequest), sender, e);
      }
      else
        view.ShowWindow();
    }

    private void startupTimer_Tick(object sender, EventArgs e)
    {
      // Disabling first both ends the startup period and makes this summary one-shot.
      startupTimer.Enabled = false;
      view.ShowStartupToolTip(modelInstance.ReceiverManagerInstance.GetPortNames(), modelInstance.ReceiverManagerInstance.GetSettingsErrors());
    }

    private void mainView_AddNewReceiver(string portName, ReceiverType type)
    {
      modelInstance.ReceiverFinderInstance.ManualTrigger(portName, type);
    }

    private void initView()
    {
      // Seeds the window with current values before any change event arrives.
      refreshConnectedClients(this, EventArgs.Empty);
      refreshGeneralReceiverInfo();
    }

    private void refreshConnectedClients(object sender, EventArgs e)
    {
      if (control.InvokeRequired)
      {
        control.Invoke(new EventHandler(refreshConnectedClients), sender, e);
      }
      else
      {
        this.view.SocketServerMode = modelInstance.SocketServerMode;
        this.view.ConnectedClients = modelInstance.ConnectedClients;
      }
    }

    /// <summary>
    /// Has no Invoke check of its own, so callers must already be on the UI thread, as the
    /// configuration handler ensures.
    /// </summary>
    private void refreshGeneralReceiverInfo()
    {
      this.view.HandledDevices = modelInstance.ReceiverManagerInstance.GetHandledDevicesCount();
      this.view.SettingErrors = modelInstance.ReceiverManagerInstance.GetSettingsErrors();
    }

    private void ReceiverFinderInstance_ReceiverLost(DeviceInfo receiverInfo, ReceiverType type)
    {
      if (control.InvokeRequired)
      {
        control.Invoke(new ReceiverChangedEventHandler(ReceiverFinderInstance_ReceiverLost), receiverInfo, type);
        return;

      }
      // Matches by port name: zero matches logs an error and returns, while several matches are
      // logged and only the first is removed.
      List<BindingItem> itemsToRemove = bindings.Where(x => x.Receiver.GetPortName() == receiverInfo.PortName).ToList();
      if (itemsToRemove.Count == 0)
      {
        log.Error("Cannot remove the receiver, removed port was not found as valid device");
        return;
      }
      else if (itemsToRemove.Count != 1)
      {
        log.FatalFormat("More than one receiver ({0}) has the same port name: {1}", itemsToRemove.Count, receiverInfo.PortName);
      }

      BindingItem toRemove = itemsToRemove[0];

      // Removes the panel, the binding and then the model's receiver.
      this.view.DeleteReceiverControl(toRemove.View);
      this.bindings.Remove(toRemove);
      this.modelInstance.ReceiverManagerInstance.RemoveReceiver(toRemove.Receiver);

      // During startup, losses are silent and the startup tooltip summarizes the ports instead.
      if (!isStartingUp)
        this.view.ShowReceiverLostToolTip(type, receiverInfo.PortName);
    }

    private void ReceiverFinderInstance_ReceiverFound(DeviceInfo receiverInfo, ReceiverType type)
    {
      if (control.InvokeRequired)
      {
        control.Invoke(new ReceiverChangedEventHandler(ReceiverFinderInstance_ReceiverFound), receiverInfo, type);
        return;
      }
      // A port that is already bound is rejected and reported to the view as a failure rather than
      // replaced.
      if (this.bindings.Where(x => x.Receiver.GetPortName() == receiverInfo.PortName).Count() > 0)
      {
        log.ErrorFormat("Port {0} is already added to receiver list", receiverInfo.PortName);
        view.InformAddingNewReceiverFailed(receiverInfo.PortName, new Exception("Receiver already added"));
        return;
      }

      IReceiver newRecv = null;
      try
      {
        // Creation failures are reported to the view and leave the manager and bindings untouched.
        newRecv = ClassFactory.CreateReceiver(receiverInfo, type, receiverInfo.PortName);
      }
      catch (Exception ex)
      {
        log.Error("Cannot create receiver instance", ex);
        view.InformAddingNewReceiverFailed(receiverInfo.PortName, ex);
        return;
      }

      // The receiver is registered with the manager before its panel exists.
      modelInstance.ReceiverManagerInstance.AddReceiver(newRecv);

      // Example: existing numbers 1 and 3 give 4, and an empty list restarts numbering at 1.
      int ordinalNumber = 1;
      if (this.bindings.Count > 0)
      {
        ordinalNumber = this.bindings.Max(x => x.OrdinalNumber) + 1;
      }

      IReceiverView rView = view.CreateNewReceiverControl(newRecv, ordinalNumber);
      // With a saved state from the manager the presenter restores it; otherwise the shorter
      // constructor supplies a default state.
      var lastState = modelInstance.ReceiverManagerInstance.GetLastState();
      ReceiverPresenter pres;
      if (lastState == null)
      {
        pres = new ReceiverPresenter(rView, newRecv, this);
      }
      else
      {
        pres = new ReceiverPresenter(rView, newRecv, this, lastState);
       }

      this.bindings.Add(new BindingItem(rView, newRecv, pres, ordinalNumber));


      if (!isStartingUp)
        this.view.ShowNewReceiverFoundToolTip(newRecv.GetReceiverType(), newRecv.GetPortName());

    }

    /// <summary>
    /// Replaces the stored config that has the same ReceiverHash, removing at most the first match,
    /// then appends the new item and lets the view prepare for saving.
    /// </summary>
    public void ConfigChangedNotification(ReceiverConfigItem changedConfig)
    {
      var changedReceiver = ModelInstance.ReceiverConfigInstance.ConfiguredReceivers.Where(x => x.ReceiverHash == changedConfig.ReceiverHash).FirstOrDefault();
      if (changedReceiver != null)
        ModelInstance.ReceiverConfigInstance.ConfiguredReceivers.Remove(changedReceiver);

      ModelInstance.ReceiverConfigInstance.ConfiguredReceivers.Add(changedConfig);

      view.BeforeModelConfigSave();
    }

    public string[] GetAvailablePortNames()
    {
      // Lists the serial port names currently present on the machine.
      return SerialPort.GetPortNames();
    }

    public ReceiverType[] GetReceiverTypes()
    {
      // Returns every ReceiverType value, sorted by underlying value.
      return (ReceiverType[]) Enum.GetValues(typeof(ReceiverType));
    }


  }
}
