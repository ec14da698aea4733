/*
 * Checks that the error details for a failed connection carry the title and message text read from
 * the app's resources once the app has started.
 */
using GarvaRel.Shared.ErrorManagement;
using Xunit;

namespace GarvaRel.Tests
{
    public class ErrorsTests
    {
        [Fact]
        public void ByStatusCodeReadsTitleAndMessageFromTheEmbeddedResources()
        {
            App.Start();
            var info = Errors.ByStatusCode(Error.CannotConnect);

            Assert.Equal("Cannot connect", info.Title);
            Assert.Equal("Unable to connect to the server. Check your internet connection and try again.", info.Message);
        }
    }
}
