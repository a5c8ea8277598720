/*
 * Runs the built assembly as a separate mono process with a temporary config file to check remote
 * state serving and startup refusal, and unit-tests ConfigFile parsing rules.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Biocius.BTIF;
using Biocius.Component;
using Biocius.Utilities;
using Xunit;

public class Tests {
  static Process start(string text, out string log) {
    string cfg = Path.GetTempFileName();
    File.WriteAllText(cfg, text);
    log = cfg + ".log";
    // Passes component name T, log path and config path as three quoted arguments.
    return Process.Start("mono", "\"" + typeof(ComponentIF).Assembly.Location + "\" T \"" + log + "\" \"" + cfg + "\"");
  } //FN -- start

  [Fact]
  public void serves_state() {
    string log;
    Process p = start("SOCKET_PORT = 19034\nSELF_STARTING = 1", out log);
    try {
      var c = (ComponentIF)Activator.GetObject(typeof(ComponentIF), "tcp://localhost:19034/Biocius.BTIF.ComponentIF.rem");
      // Retries while the server starts: failures, including a wrong state, are swallowed while i
      // is below 100, so after about 20 seconds of sleeps the 101st failure propagates.
      for (int i = 0; ; i++) {
        try {
          Assert.Equal(IComponent_ENUMS.COMPONENT_STATE.RUN, c.get_state("T"));
          break;
        } catch (Exception) when (i < 100) {
          Thread.Sleep(200);
        }
      }
      // A name with no registered server must raise an exception on the remote caller.
      Assert.ThrowsAny<Exception>(() => c.get_state("X"));
    } finally {
      p.Kill();
    }
  }

  [Fact]
  public void refuses_missing_self_starting() {
    string log;
    Process p = start("SOCKET_PORT = 19035", out log);
    Assert.True(p.WaitForExit(30000));
    Assert.NotEqual(0, p.ExitCode);
    Assert.Contains("Missing entry for cfg val SELF_STARTING", File.ReadAllText(log));
  }

  [Fact]
  public void config_rules() {
    string f = Path.GetTempFileName();
    File.WriteAllText(f, "A = 5\nB = x");
    var c = new ConfigFile(f);
    int v;
    Assert.True(c.GetConfigVal("A", out v) && v == 5);
    Assert.False(c.GetConfigVal("B", out v) || c.GetConfigVal("C", out v));
    Assert.True(c.GetConfigValDefault("C", out v, 7) && v == 7);
    Assert.False(c.GetConfigValDefault("B", out v, 7));
  }
}
