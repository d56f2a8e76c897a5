using RCEdit.Persistence;
using Xunit;
namespace RCEdit.Tests.Editor
{
    public class LibraryProbe
    {
        [Fact]
        public void P()
        {
            TestLibrary.Load();
            Assert.True(Library.Instance.IsLoaded);
            Assert.NotNull(Library.Instance.GetTemplateLayer("Home"));
        }
    }
}
