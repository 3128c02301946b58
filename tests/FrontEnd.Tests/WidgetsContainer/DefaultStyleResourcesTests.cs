using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using Xunit;

namespace FrontEnd.Tests.WidgetsContainerTests
{
    // MdiChild sets its DefaultStyleKey to its own type (MdiChild.cs:101) and gets its template only from
    // themes/generic.baml at the root of WPF.MDI, whose ThemeInfo names the source assembly: without it no MDI window
    // shows the widget AddContent puts in it. The dictionary holds MdiChild's style and the part its OnApplyTemplate
    // looks up.
    public class DefaultStyleResourcesTests
    {
        [Fact]
        public void Generic_dictionary_is_at_the_assembly_root_with_the_controls_style()
        {
            Assembly assembly = Assembly.Load("WPF.MDI");
            // The attribute's type lives in PresentationFramework, which Mono can't load: its name is looked for in the metadata.
            Assert.Contains("ThemeInfoAttribute", Encoding.ASCII.GetString(System.IO.File.ReadAllBytes(assembly.Location)));

            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("WPF.MDI.g.resources")))
            {
                Assert.Contains("themes/generic.baml", reader.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key));
                reader.GetResourceData("themes/generic.baml", out _, out byte[] baml);
                string text = Encoding.UTF8.GetString(baml);
                Assert.Contains("WPF.MDI.MdiChild", text);
                Assert.Contains("PART_TabControl", text);
            }
        }
    }
}
