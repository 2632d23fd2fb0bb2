/*
 * Stand-in for the running SOLIDWORKS process, for machines without SOLIDWORKS. It creates the
 * stand-in SldWorks, sets its preferences from its own options, makes
 * Marshal.GetActiveObject("SldWorks.Application") return it (Mono has no running object table)
 * and Environment.UserInteractive report true (as Windows does for a console program a person
 * starts), then runs RenvaLix.exe's own Main in this process with the remaining arguments.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using HarmonyLib;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SolidWorksStandIn
{
    public static class Launcher
    {
        private static SldWorks app;

        /// <summary>
        /// Options: --default-template PATH (the default part template preference) and
        /// --profile-folders "A;B" (the weldment profile folders, preference 29). Returns the
        /// program's exit code.
        /// </summary>
        public static int Main(string[] args)
        {
            app = new SldWorks();
            List<string> rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--default-template" && i + 1 < args.Length)
                {
                    app.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart, args[++i]);
                }
                else if (args[i] == "--profile-folders" && i + 1 < args.Length)
                {
                    app.SetUserPreferenceStringValue(29, args[++i]);
                }
                else
                {
                    rest.Add(args[i]);
                }
            }
            Harmony harmony = new Harmony("renvalix.launcher");
            harmony.Patch(typeof(Marshal).GetMethod("GetActiveObject", new Type[] { typeof(string) }),
                new HarmonyMethod(typeof(Launcher).GetMethod("ActiveObject", BindingFlags.NonPublic | BindingFlags.Static)));
            harmony.Patch(typeof(Environment).GetProperty("UserInteractive").GetGetMethod(),
                new HarmonyMethod(typeof(Launcher).GetMethod("Interactive", BindingFlags.NonPublic | BindingFlags.Static)));
            MethodInfo main = Type.GetType("RenvaLix.Program, RenvaLix", true).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            return (int)main.Invoke(null, new object[] { rest.ToArray() });
        }

        private static bool ActiveObject(string progID, ref object __result)
        {
            if (progID != "SldWorks.Application")
            {
                return true;
            }
            __result = app;
            return false;
        }

        private static bool Interactive(ref bool __result)
        {
            __result = true;
            return false;
        }
    }
}
