using System.IO;
using I4Framework;

namespace TCoreAPI
{
    /// <summary>The logged-in member.</summary>
    public static class Member
    {
        /// <summary>The member id the app manager keeps in its common property "MemberID" (as stored there): the app manager
        /// runs at the install root with no app id, so its common properties are Users\I4Framework.App.xml of that root,
        /// whichever app reads them.</summary>
        public static string MemberID
        {
            get { return Func.GetAppCommonProperty("MemberID", "", Prop.AppRootPath + "Users" + Path.DirectorySeparatorChar).ToString(); }
        }
    }
}
