/*
 * Checks that PosClient.CreatePost registers a point that GetPosList then returns, enabled, under
 * the same key and name. It also checks that the stub server refuses an empty name with
 * InvalidRequestParameters.
 */
using Clients.ZendeNix.Enums;
using Clients.ZendeNix.Pos;
using Xunit;

namespace Clients.ZendeNix.Tests
{
    [Collection(nameof(ServerFixture))]
    public class PosClientTests
    {
        private readonly ServerFixture _fixture;

        public PosClientTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void CreatePostAddsPointOfSaleToListAndRefusesEmptyName()
        {
            // No pos key is needed for creating or listing points, so Settings gets null.
            var client = new PosClient(_fixture.Logger, _fixture.Settings(null));

            var pos = client.CreatePost("Касса у входа");

            Assert.Equal(ResponseCode.Ok, pos.Code);
            Assert.Contains(client.GetPosList(), item => item.PosKey == pos.PosKey && item.PosName == "Касса у входа" && item.IsEnabled);

            var refused = client.CreatePost("");

            Assert.Equal(ResponseCode.Error, refused.Code);
            Assert.Equal(ResponseCodeError.InvalidRequestParameters, refused.CodeError);
        }
    }
}
