using I4Framework;

namespace TCoreAPI
{
    /// <summary>The logged-in member.</summary>
    public static class Member
    {
        /// <summary>The member id the app manager keeps in the common property "MemberID" (as stored there).</summary>
        public static string MemberID
        {
            get { return (Func.GetAppCommonProperty("MemberID", "") ?? "").ToString(); }
        }
    }
}
