/*
 * Records who holds a database lock: the user, the computer and the lock time, with factory
 * methods that fill these from the current environment.
 */
using System;

namespace Teltera.SG.ProtocolReporter3.Data.Storage {
  public struct LockIndicator {
    public string User {
      get;
      set;
    }
    public string ComputerName {
      get;
      set;
    }
    public DateTime LockDate {
      get;
      set;
    }

    public static LockIndicator New(string username) {
      string computerName = null;
      try {
        computerName = Environment.MachineName;
      } catch (InvalidOperationException ex) {
        // If the machine name cannot be read, the lock is still built, with a null ComputerName.
        Common.Logging.LoggingWrapper.Warn("Could not get the computer name for database lock",
          ex);
      }
      return new LockIndicator {
        ComputerName = computerName,
        User = username,
        LockDate = DateTime.Now
      };
    }
    public static LockIndicator New() {
      return New(Environment.UserName);
    }
  }
}
