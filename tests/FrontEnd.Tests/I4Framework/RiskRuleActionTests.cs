using I4Framework;
using Xunit;

namespace FrontEnd.Tests.I4FrameworkTests
{
    public class RiskRuleActionTests
    {
        [Fact]
        public void TheActionsTheRiskRulesReadAreTheCodesTheAppManagerWrites()
        {
            // APPManager writes 1 on an added trade-alert rule and 3 on a deleted one (TradeAccount.AlertAndSecurityItems.xaml.cs); TradeAccounts.cs
            // writes LAST_OR_INSERT on a new rule and passes over the existing rules whose action is DELETE.
            Assert.Equal(1, (int)Define.ACTION.LAST_OR_INSERT);
            Assert.Equal(3, (int)Define.ACTION.DELETE);
        }
    }
}
