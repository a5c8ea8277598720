/*
 * Base for long-running components: a generic main builds the concrete type from three string
 * arguments, subclasses load ConfigFile settings and publish a remotable state interface, and run
 * repeats task_loop with a 100 ms pause while the state stays RUN.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Threading;

using Biocius.BTIF;
using Biocius.Utilities;

namespace Biocius.Component {
  public static class IComponent_ENUMS {
    public enum COMPONENT_STATE { INIT, RUN }
  }

  public interface IComponent {
    IComponent_ENUMS.COMPONENT_STATE get_state();
  }

  public abstract class Component : IComponent {
    protected string _name;
    protected string _logname;
    protected IComponent_ENUMS.COMPONENT_STATE _state;
    protected ConfigFile _cfg_file;

    public Component() { }

    public Component(string name, string logname, string cfgname) {
      _name = name;
      _logname = logname;
    } //FN -- constructor

    /// <summary>
    /// Arguments are passed positionally as name, log path and config path, so a list with fewer
    /// than three entries throws.
    /// </summary>
    public static void main<T>(List<string> args) where T : Component {
      Activator.CreateInstance(typeof(T), args[0], args[1], args[2]);
    } //FN -- main

    public IComponent_ENUMS.COMPONENT_STATE get_state() {
      return _state;
    } //FN -- get_state

    /// <summary>
    /// Returns 0 on success and -1 after logging the exception; the same code is also written to
    /// result.
    /// </summary>
    public virtual int load_config(string path, out int result) {
      result = 0;
      try {
        _cfg_file = new ConfigFile(path);
      } //try
      catch (Exception e) {
        log_msg("Failed to read config file " + path + ": " + e.Message);
        result = -1;
      } //catch
      return result;
    } //FN -- load_config

    public void log_msg(string msg) {
      File.AppendAllText(_logname, DateTime.Now.ToString("s") + " " + _name + " " + msg + Environment.NewLine);
    } //FN -- log_msg

    protected void init_iserver(ComponentIFS iserver) {
      // Keyed by component name, so registering again under the same name replaces the earlier
      // entry.
      ComponentIF._servers[_name] = iserver;
    } //FN -- init_iserver

    protected void clear_interfaces() {
      foreach (IChannel c in ChannelServices.RegisteredChannels) {
        ChannelServices.UnregisterChannel(c);
      } //foreach
    } //FN -- clear_interfaces

    protected virtual bool initialize() {
      return true;
    } //FN -- initialize

    protected abstract void task_loop();

    protected void run() {
      // The state is read again before every iteration, so moving it away from RUN ends the loop
      // after the current task_loop returns.
      while (_state == IComponent_ENUMS.COMPONENT_STATE.RUN) {
        task_loop();
        Thread.Sleep(100);
      } //while
    } //FN -- run
  }
} //NS - Biocius.Component
