/*
 * Exposes component state over remoting: components register a ComponentIFS under their name in a
 * static table, and ComponentIF.get_state looks the name up and asks the wrapped component.
 */
using System;
using System.Collections.Generic;

using Biocius.Component;

namespace Biocius.BTIF {
  public class ComponentIFS {
    private IComponent _component;

    public ComponentIFS(string name, IComponent component) {
      _component = component;
    } //FN -- constructor

    public IComponent_ENUMS.COMPONENT_STATE get_state() {
      return _component.get_state();
    } //FN -- get_state
  }

  public class ComponentIF : MarshalByRefObject {
    internal static Dictionary<string, ComponentIFS> _servers = new Dictionary<string, ComponentIFS>();

    public IComponent_ENUMS.COMPONENT_STATE get_state(string name) {
      // An unregistered name throws KeyNotFoundException from the dictionary indexer.
      return _servers[name].get_state();
    } //FN -- get_state
  }
} //NS - Biocius.BTIF
