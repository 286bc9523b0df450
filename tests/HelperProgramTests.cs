/*
 * Calls the helper program's private static CheckRegistration by reflection with the product name,
 * and expects the result 1 with the registration data's continue flag left false.
 */
using System.Reflection;
using FunctionNano;
using SafeEraseResources.Config;
using Xunit;

namespace SafeErase.Tests
{
    public class HelperProgramTests
    {
        /// <summary>
        /// /REGWIZ, entered behind the helper's administrator check.
        /// </summary>
        [Fact]
        public void RegistrationWizardAnswersOneWhenTheLicenceRefuses()
        {
            MethodInfo checkRegistration = typeof(QUALERIO.Program).GetMethod("CheckRegistration", BindingFlags.NonPublic | BindingFlags.Static);

            // The invoke target is null because the method is static.
            Assert.Equal(1, checkRegistration.Invoke(null, new object[] { Globals.ProductName }));
            Assert.False(Constants.RegistrationData.pbCanContinue);
        }
    }
}
