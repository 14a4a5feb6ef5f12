using OWSPALoaderCli;
using Xunit;

namespace MelraLor.Tests
{
    public class ArgumentsTests
    {
        [Fact]
        public void OptionsGiveTheirValueAPresenceOrNull()
        {
            Arguments args = new Arguments(new[] { "-f", "/tmp/fw.cbz", "-s", "-fs", "-h", "127.0.0.1" });

            Assert.Equal("/tmp/fw.cbz", args["f"]);
            Assert.Equal("127.0.0.1", args["h"]);
            // A flag followed by another option still reads as non-null. An option that was never
            // given reads as null.
            Assert.NotNull(args["s"]);
            Assert.NotNull(args["fs"]);
            Assert.Null(args["r"]);
        }
    }
}
