// SKELETON (part I replaces this file with stubs/Licensing and stubs/Updates)
using System;

namespace FunctionCore
{
    public static partial class ManagedMethods
    {
        public static RegistrationData CheckForRegistration(bool showWizard, bool silent, string productName) { throw new NotImplementedException(); }
        public static bool CheckForUpdates(int mode, bool checkOnly, out bool updateAvailable, out bool upgradeAvailable, out bool bothAvailable) { throw new NotImplementedException(); }
    }
}
