using TCoreService;
using Xunit;

namespace FrontEnd.Tests.TCoreService
{
    public class ConnectCheckerTests
    {
        [Fact]
        public void ProfileConnectionIdIsTheMd5OfTheWindowName()
        {
            // The workspace keys its saved profile by this id (WidgetsContainerControl.Fields.xaml.cs, its profile worker),
            // so a name must always give the same 32-digit id.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ConnectChecker.MD5_32ByWindow("abc"));
        }
    }
}
