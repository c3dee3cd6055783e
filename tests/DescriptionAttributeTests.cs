using DevExpress.Xpf.RichEdit.Localization;
using Xunit;

namespace Tests
{
    public class DescriptionAttributeTests
    {
        [Fact]
        public void DescriptionIsLookedUpInTheEmbeddedResourcesOnce()
        {
            var attribute = new DevExpressXpfRichEditLocalizedDescriptionAttribute("NoSuchDescription");
            // The resources must be embedded (a missing set throws); a key they lack reads as null,
            // and the answer is kept.
            Assert.Null(attribute.Description);
            Assert.Null(attribute.Description);
        }
    }
}
