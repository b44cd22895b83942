// Stand-in for the licence check of the product's maker, which is not rebuilt here. It always
// refuses: not registered, not a trial, cannot continue. No key, setting, date or argument passes it.

namespace FunctionCore
{
    public static partial class ManagedMethods
    {
        #region Licensing

        /// <summary>
        /// Checks the licence of <paramref name="productName"/>. The maker's check is not part of
        /// this build, so the answer is always: not registered, not a trial, cannot continue.
        /// </summary>
        public static RegistrationData CheckForRegistration(bool showWizard, bool silent, string productName)
        {
            ServiceInterface.WriteToLog("Licence check of " + productName + ": not registered");
            return new RegistrationData { pbIsTrial = false, pbCanContinue = false, lbTrialDaysLeft = 0 };
        }

        #endregion
    }
}
