namespace I4Framework
{
    /// <summary>Log levels by module, as the order box passes them to Func.SystemLogger: M for a module's trace lines,
    /// H for the exceptions it catches.</summary>
    public static class LogLevelShortcut
    {
        public static class M
        {
            public const Define.LogStatus ModuleAppSpecial = Define.LogStatus.DEBUG;
        }

        public static class H
        {
            public const Define.LogStatus ModuleOrderBox = Define.LogStatus.ERROR;
        }
    }
}
