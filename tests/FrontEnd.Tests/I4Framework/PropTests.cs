using System;
using System.IO;
using I4Framework;
using Xunit;

namespace FrontEnd.Tests.I4FrameworkTests
{
    [Collection("I4Framework")]
    public class PropTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "i4f_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public PropTests()
        {
            Directory.CreateDirectory(root);
            Prop.AppRootPath = root;
        }

        public void Dispose()
        {
            Prop.CommandLineArguments = null;
            Prop.AppRootPath = null;
            Directory.Delete(root, true);
        }

        [Fact]
        public void AnAppsArgumentGivesItsIdKeyAndCultureAndTheRelaunchListIsTheAppManagers()
        {
            Func.SetAppGlobalPermanentData("AppCulture", "zh-CHT");

            // As the app manager starts an app (ExecuteApp): "<name> appId,serviceKey,culture,login,...".
            Prop.CommandLineArguments = new[] { "TCore", "Master2,KEY-1,en-US,member,1,pwd", "uid", "_" };
            Assert.Equal("Master2", Prop.AppID);
            Assert.Equal("KEY-1", Prop.AppServiceKey);
            Assert.Equal("en-US", Prop.AppCulture);

            // As the app manager relaunches itself with its layout's apps (ReStartAppManager): no app's argument, so the
            // shell is the app manager's, with the language chosen in the settings.
            Prop.CommandLineArguments = new[] { "run", "Master2,A00026" };
            Assert.Equal("", Prop.AppID);
            Assert.Equal("", Prop.AppServiceKey);
            Assert.Equal("zh-CHT", Prop.AppCulture);
        }
    }
}
