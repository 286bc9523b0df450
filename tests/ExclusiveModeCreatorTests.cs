/*
 * Checks that ExclusiveModeCreator's Resource properties return text: two match exact English
 * strings, and two need only be non-empty.
 */
using ExclusiveModeCreator;
using Xunit;

namespace SafeErase.Tests
{
    public class ExclusiveModeCreatorTests
    {
        [Fact]
        public void ResourceKeysReturnTheirText()
        {
            Assert.Equal("Welcome to exclusive mode", Resource.WelcomeTitle);
            Assert.Equal("Start", Resource.Start);
            Assert.False(string.IsNullOrEmpty(Resource.RescueEnvironmentNotFound));
            Assert.False(string.IsNullOrEmpty(Resource.IncompatibleBitlocker));
        }
    }
}
