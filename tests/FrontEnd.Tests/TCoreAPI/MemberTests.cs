using System;
using System.IO;
using I4Framework;
using TCoreAPI;
using Xunit;

namespace FrontEnd.Tests.TCoreAPI
{
    /// <summary>The member id an order carries (UserKey1), as the app manager keeps it after the login.</summary>
    [Collection("I4Framework")]
    public class MemberTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "member_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public void Dispose()
        {
            Prop.AppRootPath = null;
            Prop.AppID = null;
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        [Fact]
        public void AnotherAppReadsTheMemberIdTheAppManagerWrote()
        {
            // The app manager runs at the install root with no app id; Common.SetMemberID writes its common property.
            Prop.AppRootPath = root;
            Prop.AppID = "";
            Func.SetAppCommonProperty("MemberID", "M0042");

            // The order app (AppFiles\OrderManager\...) has the same root and its own app id.
            Prop.AppID = "OrderManager";
            Assert.Equal("M0042", Member.MemberID);

            Func.SetAppCommonProperty("MemberID", "other app");
            Assert.Equal("M0042", Member.MemberID);
        }
    }
}
