using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace FrontEnd.Tests.TechLine
{
    /// <summary>
    /// Mono has no PresentationFramework or PresentationCore, and the engine's logic lives in WPF controls
    /// (MultiMainControl is a UserControl, a scale a Canvas). A test runs in its own application domain, where the
    /// loader gets the WPF base types those classes name as empty shells, apart from any other test's shells.
    /// No control is created: only their static logic runs. On .NET Framework the real WPF is used.
    /// </summary>
    internal static class ChartDomain
    {
        private static readonly string[] CoreShells = { "System.Windows.Media.SolidColorBrush", "System.Windows.Media.TranslateTransform", };

        private static readonly string[] Shells =
        {
            "System.Windows.Controls.UserControl", "System.Windows.Controls.Canvas", "System.Windows.Controls.TextBlock",
            "System.Windows.Controls.Primitives.Popup", "System.Windows.Controls.Grid", "System.Windows.Shapes.Path", "System.Windows.Window"
        };

        public static void Run(CrossAppDomainDelegate test)
        {
            AppDomain domain = AppDomain.CreateDomain("TechLineTest", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(Install);
                domain.DoCallBack(new Runner { Test = test }.Run);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>Runs the test in the other domain; a failure comes back as a plain exception with the same text.</summary>
        [Serializable]
        private class Runner
        {
            public CrossAppDomainDelegate Test;

            public void Run()
            {
                try
                {
                    Test();
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        private static void Install()
        {
            if (Type.GetType("Mono.Runtime") == null)
                return;
            var built = new Dictionary<string, Assembly>
            {
                ["PresentationCore"] = Build("PresentationCore", CoreShells),
                ["PresentationFramework"] = Build("PresentationFramework", Shells)
            };
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                Assembly assembly;
                return built.TryGetValue(new AssemblyName(args.Name).Name, out assembly) ? assembly : null;
            };
        }

        private static Assembly Build(string name, string[] types)
        {
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name) { Version = new Version(4, 0, 0, 0) }, AssemblyBuilderAccess.Run);
            ModuleBuilder module = assembly.DefineDynamicModule(name);
            foreach (string type in types)
                module.DefineType(type, TypeAttributes.Public | TypeAttributes.Class).CreateType();
            return assembly;
        }
    }
}
