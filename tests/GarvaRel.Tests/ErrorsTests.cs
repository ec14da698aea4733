/*
 * Tests the error catalog and its handler: one test checks that a status code resolves to a fixed
 * title and message, and the other sends an API error body through ErrorHandler and checks the
 * text shown to the callback, while the catalog's entry for that code stays unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using Xunit;

namespace GarvaRel.Tests
{
    public class ErrorsTests
    {
        [Fact]
        public void ByStatusCodeReadsTitleAndMessageFromTheEmbeddedResources()
        {
            // Both tests call App.Start before their first Errors lookup.
            App.Start();
            var info = Errors.ByStatusCode(Error.CannotConnect);

            Assert.Equal("Cannot connect", info.Title);
            Assert.Equal("Unable to connect to the server. Check your internet connection and try again.", info.Message);
        }

        [Fact]
        public async Task TheErrorHandlerNamesTheRefusedValueOfAnApiErrorAndLeavesTheSharedTextAlone()
        {
            App.Start();
            // Captured before handling, so the last assertion can show that HandleAsync left the
            // shared entry as it was.
            var shared = Errors.ByStatusCode(Error.IWSAPIInvalidTargetGroup).DisplayMessage;
            var shown = new List<string>();
            var handler = new ErrorHandler(info => { shown.Add(info.DisplayMessage); return Task.CompletedTask; });

            await handler.HandleAsync(IWSAPIException.CreateIWSAPIException("{\"Errors\":[{\"Code\":\"INVVAL1108\",\"Field\":\"targetGroup\",\"Message\":\"Unknown group [Floor 3].\"}]}"));

            // Exactly one message reaches the callback, and the value the API put in square
            // brackets appears in angle brackets.
            Assert.Equal(new[] { "The target group <Floor 3> is not valid." }, shown);
            Assert.Equal(shared, Errors.ByStatusCode(Error.IWSAPIInvalidTargetGroup).DisplayMessage);
        }
    }
}
