/*
 * Contract for one receiver's panel: write-only properties take device details, while events
 * report test start and stop, prefix edits and maximum ID changes, whose new values the presenter
 * reads back through the matching getters.
 */
using System;
using RemoteService.Model;

namespace RemoteService.Presenter.IView
{
  public interface IReceiverView
  {
    ReceiverType Type
    {
      set;
    }
    string PortName
    {
      get;
      set;
    }
    string SerialNumber
    {
      set;
    }
    string SoftwareVersion
    {
      set;
    }

    void NewTestAnswer(int deviceNumber, int answer);

    bool TestEnabled
    {
      get;
      set;
    }
    event EventHandler StartTestClicked;
    event EventHandler StopTestClicked;

    bool IsConnected
    {
      set;
    }

    int Prefix
    {
      get;
      set;
    }

    bool UsePrefix
    {
      get;
      set;
    }

    event EventHandler PrefixChanged;
    int MaxID { get; set; }
    event EventHandler IDRangeChanged;
  }
}
