/*
 * Declares the Active Directory plugin runtime, linked to ActiveDirectoryPlugin by PluginAttribute
 * and exposed to COM under a fixed GUID with an auto-dual class interface.
 */
using AutoMate.Plugins;
using AutoMate.Plugins.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Runtime;
using AutoMate.Plugins.Runtime;
using System;
using System.Runtime.InteropServices;

namespace AutoMate.Plugins.ActiveDirectory.Runtime
{
    [PluginAttribute(DefinedBy = typeof(ActiveDirectoryPlugin))]
    [Guid("ACED001F-C272-439B-8828-9BC9E35B1AF0")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ActiveDirectoryPluginRuntime : AmRuntime
    {
    }
}
