using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using FunctionNano;

namespace QUALERIO
{
  class Program
  {
    /// <summary>
    /// Cached after the first role check, so it is evaluated once per process.
    /// </summary>
    static bool ?_isAdministrator;

    public static bool IsAnAdministrator
    {
      get
      {

        if (!_isAdministrator.HasValue)
        {
          WindowsIdentity identity = WindowsIdentity.GetCurrent();
          WindowsPrincipal principal = new WindowsPrincipal(identity);
          _isAdministrator = principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        return _isAdministrator.Value;
      }
    }

    /// <summary>
    /// Expects a command, then args[1] and args[2] are joined with a space (the product name that
    /// /ABOUT and /REGWIZ need). Returns -1 for non-administrators or unknown commands, 0 on
    /// success and 1 on failure.
    /// </summary>
    static int Main(string[] args)
    {
      if (!IsAnAdministrator)
      {
        return -1;
      }

      string Command = args[0];
      string Parameters = string.Join(" ", args.Skip(1).Take(2));

      if (Command.Equals("/PING", StringComparison.OrdinalIgnoreCase))
      {
        AgentControl(true);
        if (ServiceInterface.Ping())
        {
          return 0;
        }
        return 1;
      }

      if (Command.Equals("/ABOUT", StringComparison.OrdinalIgnoreCase))
      {
        if (ManagedMethods.ShowAbout(Parameters))
        {
          return 0;
        }
        return 1;
      }

      if (Command.Equals("/REGWIZ", StringComparison.OrdinalIgnoreCase))
      {
        return CheckRegistration(Parameters);
      }

      if (Command.Equals("/RESTART", StringComparison.OrdinalIgnoreCase))
      {
        AgentControl(false);
        AgentControl(true);
        if (ServiceInterface.Ping())
        {
          return 0;
        }
        return 1;
      }

      if (Command.Equals("/INSTALL", StringComparison.OrdinalIgnoreCase))
      {
        string InstallText = "START /MIN" + Environment.NewLine +
          @"x:\Windows\Microsoft.Net\Framework\v4.0.30319\InstallUtil.exe ""x:\Program Files\Shared\SafeEraseAgent\safeeraseagent.exe""" + Environment.NewLine +
          "pause";
        // The user's own temp folder, which other users cannot write to, and which exists in the
        // preinstallation environment too.
        string TempFile = Path.Combine(Path.GetTempPath(), "start.cmd");
        File.WriteAllText(TempFile, InstallText);
        Process process = new Process();
        process.StartInfo.FileName = TempFile;
        process.StartInfo.UseShellExecute = true;
        process.Start();
        // Waits for the script to finish before deleting it, so the file is not removed while it
        // still runs.
        process.WaitForExit();
        File.Delete(TempFile);
        // The exit code is that of the started script, not of InstallUtil itself.
        if (process.ExitCode != 0)
        {
          return 1;
        }
        return 0;
      }

      return -1;
    }

    static void AgentControl(bool start)
    {
      ServiceController Agent = null;
      var Count = 0;
      do
      {
        // The service is looked up again on every pass. If it cannot be found, this returns at
        // once without waiting. The loop ends once the service runs (start) or no longer runs
        // (stop), or after 30 passes.
        Agent = GetAgent();
        if (Agent is null)
        {
          return;
        }
        try
        {
          if (!start)
          {
            Agent.Stop();
          }
          else
          {
            Agent.Start();
          }
        }
        catch
        {
        }
        Count++;
        Thread.Sleep(1000);
      } while (!(ServiceInterface.Ping() == start || Count == 30));
    }

    static ServiceController GetAgent()
    {
      try
      {
        // First throws when no service has this name; the catch turns that, or any lookup failure,
        // into null.
        return ServiceController.GetServices().Where(q => q.ServiceName == "OO SafeEraseAgent").First();
      }
      catch
      {
        return null;
      }
    }

    static int CheckRegistration(string ProductName)
    {
      Constants.RegistrationData = ManagedMethods.CheckForRegistration(false, false, ProductName);
      if (!Constants.RegistrationData.pbCanContinue)
      {
        return 1;
      }
      return 0;
    }
  }
}
