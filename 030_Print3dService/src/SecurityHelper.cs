using System;
using System.Linq;

#if !NETFRAMEWORK
#endif

using System.Security.Principal;

namespace Print3dService {
  internal static class SecurityHelper {
    #region Methods
    public static string GetDisplayName(this WindowsIdentity identity)
    {
      var name = identity.Name;
      if (string.IsNullOrEmpty(name)) {
        return "n/a";
      }

      return name;
    }

    public static bool IsAnonymous(WindowsIdentity identity)
    {
      return (identity == Anonymous);
    }

    public static IDisposable Impersonate(WindowsIdentity identity)
    {
      if (IsAnonymous(identity)) {
        return null;
      }

      return identity.Impersonate();
    }

    public static WindowsIdentity GetIdentityFromUserName(string userName)
    {
      var upn = userName;

      if (!userName.Contains('@')) {
        var pos = userName.IndexOf('\\');
        if (pos > 0) {
          var domain = userName.Substring(0, pos);
          upn = userName.Substring(pos+1) + "@" + domain;
        }
      }

      return new WindowsIdentity(upn);
    }

    public static WindowsIdentity GetIdentityFromUserNameOrAnonymous(string userName)
    {
      try {
        return GetIdentityFromUserName(userName);
      } catch (UnauthorizedAccessException) {
        return Anonymous;

      } catch (System.Security.SecurityException) {
        return Anonymous;
      }
    }
    #endregion

    #region Properties

    public static readonly WindowsIdentity Anonymous = WindowsIdentity.GetAnonymous();
    public static readonly WindowsIdentity ServerIdentity = WindowsIdentity.GetCurrent();
    #endregion
  }
}
