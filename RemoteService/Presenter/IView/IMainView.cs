/*
 * Defines what the main window offers its presenter. Its events carry user requests to add a
 * receiver on a port, remove the selected one or terminate. Its methods and write-only properties
 * let the presenter push tooltips, per-receiver panels, counts and setting errors into the window.
 */
using System;
using System.Collections.Generic;
using RemoteService.Model;
namespace RemoteService.Presenter.IView
{
  /// <summary>
  /// Carries the port and receiver type the user chose for a manual add.
  /// </summary>
  public delegate void AddNewReceiverActionHandler(string portName, ReceiverType type);

  public interface IMainView
  {
    event AddNewReceiverActionHandler AddNewReceiver;
    event EventHandler RemoveCurrentReceiver;
    
    event EventHandler Terminating;

    void InformAddingNewReceiverFailed(string portName, Exception exception);

    void ShowNewReceiverFoundToolTip(ReceiverType type, string portName);

    void ShowReceiverLostToolTip(ReceiverType type, string portName);

    void ShowStartupToolTip(List<string> ports, ReceiverSettingsErrors settingErrors);

    IReceiverView CreateNewReceiverControl(IReceiver receiver, int ordinalNumber);

    void DeleteReceiverControl(IReceiverView view);

    void BeforeModelConfigSave();

		void Terminate();

    void ShowWindow();

    void HideWindow();

    int ConnectedClients
    {
      set;
    }

    bool SocketServerMode
    {
      set;
    }

    int HandledDevices
    {
      set;
    }

    ReceiverSettingsErrors SettingErrors
    {
      set;
    }

    IReceiver GetCurrentReceiver();
  }
}
