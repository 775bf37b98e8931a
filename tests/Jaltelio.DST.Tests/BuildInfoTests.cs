/*
 * Checks that the product version string parses as the release version 1.19.0.
 */
using System;
using Jaltelio.DST.Build;
using Xunit;

namespace Jaltelio.DST.Tests
{
    public class BuildInfoTests
    {
        [Fact]
        public void ProductVersionParsesAsTheReleaseVersion()
        {
            Assert.Equal(new Version(1, 19, 0), Version.Parse(BuildInfo.ProductVersion));
        }
    }
}
