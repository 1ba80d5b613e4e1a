using System;
using System.Diagnostics;
using System.Security;

using Obrinex.ApoIdentCommon.ApoConfig;

namespace Obrinex.ApoIdentCore
{
  /// <summary>
  /// Decides at start-up under which operating-system account Apo-Ident runs. StartSettings stores
  /// that account ("Domain\Name") as execution profile in the registry (Windows only; "Deactivated"
  /// or no value leaves the program with the current user). When the current user is another one,
  /// <see cref="ChangeUser"/> starts the program again under the execution profile.
  /// </summary>
  public class UserLogin
  {
    /// <summary>
    /// Registry locations of the execution profile, newest first: StartSettings writes the
    /// ApoIdent key, older versions the QuickStep key.
    /// </summary>
    private static readonly (string Path, string Key)[] PROFILE_VALUES =
    {
      (GlobalRegistry.WIN64_PATH, GlobalRegistry.WIN64_KEY),
      (GlobalRegistry.WIN64_PATH, GlobalRegistry.WIN32_KEY),
      (GlobalRegistry.WIN32_PATH, GlobalRegistry.WIN32_KEY),
    };

    private readonly string[] args;

    /// <summary>
    /// The user running this process, as "Domain\Name" on Windows.
    /// </summary>
    private readonly string current_user;

    /// <summary>
    /// args are the start-up arguments, which a restart under the execution profile passes on.
    /// </summary>
    public UserLogin(string[] args)
    {
      this.args = args;

      current_user = OperatingSystem.IsWindows() ? Environment.UserDomainName + "\\" + Environment.UserName : Environment.UserName;

      string profile = ReadExecutionProfile();

      UserChangeModeActive = profile != null;
      ExecutionUser = profile ?? current_user;
    }

    /// <summary>
    /// The account Apo-Ident is to run under: the execution profile, else the current user.
    /// </summary>
    public string ExecutionUser { get; }

    /// <summary>
    /// True when an execution profile is set, so the program runs under an account of its own.
    /// </summary>
    public bool UserChangeModeActive { get; }

    /// <summary>
    /// True when the execution profile is not the current user, so the program has to be started
    /// again under it.
    /// </summary>
    public bool MustChangeUser => UserChangeModeActive && !string.Equals(ExecutionUser, current_user, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Starts this program again under the execution profile with the given password and the
    /// start-up arguments. Throws when the account cannot log on, e.g. for a wrong password.
    /// </summary>
    public void ChangeUser(SecureString password)
    {
      if (!OperatingSystem.IsWindows())
      {
        throw new PlatformNotSupportedException(Unix.Catalog.GetString("Starting the program under another user needs Windows."));
      }

      // "Domain\Name" as StartSettings lists the accounts; a name alone logs on to this computer.
      string[] account = ExecutionUser.Split('\\', 2);

      var info = new ProcessStartInfo(Environment.ProcessPath)
      {
        UserName = account[^1],
        Domain = account.Length > 1 ? account[0] : string.Empty,
        Password = password,
        LoadUserProfile = true,
        UseShellExecute = false,
        WorkingDirectory = AppContext.BaseDirectory
      };

      foreach (string arg in args)
      {
        info.ArgumentList.Add(arg);
      }

      Process.Start(info);
    }

    /// <summary>
    /// The execution profile, or null where none is set.
    /// </summary>
    private static string ReadExecutionProfile()
    {
      if (!OperatingSystem.IsWindows())
      {
        return null;
      }

      foreach (var (path, key) in PROFILE_VALUES)
      {
        string value = GlobalRegistry.GetGetRegistryValue(path, key, false);

        if (value != GlobalRegistry.NO_VALUE)
        {
          return value == GlobalRegistry.DEACTIVATED_MODE ? null : value;
        }
      }

      return null;
    }
  }
}
