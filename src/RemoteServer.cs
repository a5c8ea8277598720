/*
 * Runs a .NET Remoting server process. Main uses a named mutex so that a second copy exits at
 * once, and otherwise hands control to the generic component launcher. The constructor loads the
 * port and self-start flag from config and wires the component interface; when self-starting, it
 * calls initialize and then run directly. initialize sets 12-hour lease times, opens one TCP
 * channel on the configured port, and registers each exported type whose name ends in "IF" as a
 * singleton well-known service. task_loop is empty, so the process only serves remote calls.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Reflection;

using System.Threading;

using Biocius.BTIF;
using Biocius.Component;
using Biocius.Utilities;

namespace RemoteServer {
  class RemoteServer : Component, IComponent {
    private int _port;
    private bool _self_start;

    [STAThread]
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
    static void Main(string[] args)
    {
      try {
        bool isNew = true;
        // isNew comes back false when another process already created a mutex named
        // "RemoteServer", and in that case Main returns without starting anything.
        Mutex mutex = new Mutex(true, "RemoteServer", out isNew);
        if (isNew) {
          main<RemoteServer>(new List<string>(args));
          // Keeps the mutex reachable until main returns, so it cannot be collected and released
          // while the server is running.
          GC.KeepAlive(mutex);
        }
      } //try
      catch (Exception e) {
        Console.Error.WriteLine(e);
        Environment.ExitCode = 1;
      } //catch
    }

    public RemoteServer() : base() { }

    public RemoteServer(string name, string logname, string cfgname)
      : base(name, logname, cfgname) {
      int res = 0;
      // load_config always returns 0, so failure is read from res instead, for example -1 when
      // SELF_STARTING is missing.
      load_config(cfgname, out res);
      if (res != 0) {
        throw new Exception(name + " Constructor -- Failed to load config file " + cfgname);
      } //if

      base.init_iserver(new ComponentIFS(_name, this));
      if (_self_start) {
        if (!initialize()) {
          throw new Exception("Failed to initialize");
        } //if

        _state = IComponent_ENUMS.COMPONENT_STATE.RUN;
        run();
      } //if
    } //FN -- constructor

    protected override bool initialize() {
      base.clear_interfaces();


      // ------------------------- do custom stuff ---------------------------
      // Set 12 hour leasing time
      System.Runtime.Remoting.Lifetime.LifetimeServices.LeaseTime = TimeSpan.FromHours(12);
      System.Runtime.Remoting.Lifetime.LifetimeServices.RenewOnCallTime = TimeSpan.FromHours(12);

      //Create the channel.
      TcpChannel channel = SetupTcpChannel(_port);
      base.log_msg("Created the remoting server channel");
      // With Off, remote callers receive full exception details rather than a generic error.
      RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;
      Assembly a = Assembly.GetAssembly(typeof(ComponentIF));


      //Register the server object.

      Type[] types = a.GetExportedTypes();
      foreach (Type t in types) {
        // Only the suffix is checked, so any exported type from that assembly whose name ends in
        // "IF" is exposed, ComponentIF included.
        if (t.Name.EndsWith("IF")) {
          RegisterObject(channel, t);
        }//if
      }


      base.log_msg("Registered the remote objects to expose");

      return base.initialize();
    } //FN -- initialize

    protected override void task_loop() {
    } //FN -- task_loop

    TcpChannel SetupTcpChannel(int port) {
      TcpChannel t;

      t = new TcpChannel(port);
      ChannelServices.RegisterChannel(t, false);


      base.log_msg("The name of the channel is " + t.ChannelName);
      base.log_msg("The priority of the channel is " + t.ChannelPriority.ToString());

      ChannelDataStore s = t.ChannelData as ChannelDataStore;
      foreach (string uri in s.ChannelUris) {
        base.log_msg("The channel URI is " + uri);
      }
      return t;
    } //FN -- SetupTcpChannel

    void RegisterObject(TcpChannel serverChannel, Type type) {
      //Register the server programmatically.

      string uri = type.ToString() + ".rem";
      // A type whose ToString gives "N.FooIF" is published at "N.FooIF.rem", and Singleton means
      // one instance serves every client.
      RemotingConfiguration.RegisterWellKnownServiceType(type, uri, WellKnownObjectMode.Singleton);

      string[] urls = serverChannel.GetUrlsForUri(uri);
      if (urls.Length > 0) {
        string objecturl = urls[0];
        string objectUri;

        // Parse splits the first URL into channel and object parts, which are only logged.
        string channelUri = serverChannel.Parse(objecturl, out objectUri);
        base.log_msg("The object URL is " + objecturl);
        base.log_msg("The object URI is " + objectUri);
        base.log_msg("The channel URI is " + channelUri);
      }
    } //FN - RegisterObject

    public override int load_config(string path, out int result) {
      base.load_config(path, out result);

      int s_val;
      string s_key;

      if (result == 0) {
        s_key = "SOCKET_PORT";
        // SOCKET_PORT falls back to 9034 when the entry is absent.
        if (_cfg_file.GetConfigValDefault(s_key, out s_val, 9034)) {
          _port = s_val;
        } //if

        s_key = "SELF_STARTING";
        if (_cfg_file.GetConfigVal(s_key, out s_val)) {
          // Only the value 1 turns self-start on; 0 or any other number leaves it off.
          _self_start = s_val == 1;
        } //if
        else {
          log_msg("Missing entry for cfg val SELF_STARTING = [0,1] ");
          result = -1;
        } //else
      } //if

      return 0;
    }
  }

} //NS - RemoteServer
