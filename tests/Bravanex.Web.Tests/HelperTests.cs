/*
 * Checks that ChangeVersionInName puts a version before a file's extension or after a folder name,
 * leaving the name unchanged when the version is empty, and that ClientProperty.Name lowers the
 * first letter and ignores an empty assignment.
 */
using Xunit;

namespace Bravanex.Web.Tests
{
    public class HelperTests
    {
        [Theory]
        [InlineData("site.css", "1.2", "site.1.2.css")]
        [InlineData("Themes/Blue", "4", "Themes/Blue.4")]
        [InlineData("site.css", "", "site.css")]
        public void ChangeVersionInNameVersionsFilesAndFolders(string name, string version, string expected)
        {
            Assert.Equal(expected, FileNameUtility.ChangeVersionInName(name, version));
        }

        [Fact]
        public void ClientPropertyNameLowersTheFirstLetterAndKeepsItOnEmptyInput()
        {
            var property = new ClientProperty { Name = "FirstName" };
            property.Name = "";

            Assert.Equal("firstName", property.Name);
        }
    }
}
