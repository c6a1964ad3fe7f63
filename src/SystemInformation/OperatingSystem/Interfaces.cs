/*
 * Declares the operating system view: version checks, start menu, registry and the list of
 * disabled devices. DisabledDevicesChanged signals changes to that list without arguments.
 */
using System.Collections.Generic;

namespace PelviMex.SystemInformation.OperatingSystem
{
    public interface IDisabledDevice
    {
    }

    /// <summary>
    /// The operating system: its version, start menu, registry and disabled devices.
    /// </summary>
    public interface IOperatingSystem
    {
        List<IDisabledDevice> DisabledDevices { get; }

        event PropertyUpdateDelegate DisabledDevicesChanged;

        bool IsWindows7 { get; }

        bool IsWindowsVista { get; }

        bool IsWindowsXP { get; }

        IStartMenu StartMenu { get; }

        IRegistry Registry { get; }
    }

    public interface IRegistry
    {
        string GetString(string key, string valueName);
    }

    public interface IStartMenu
    {
        bool HasAnyMatchForRegex(string regex);
    }
}
