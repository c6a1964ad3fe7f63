/*
 * Declares how the core reads the machine's devices, hardware, operating system and named
 * properties. Several reads take a PropertyUpdateDelegate, and registration methods take one as a
 * listener. That delegate has no arguments, so a listener learns only that something changed and
 * must read the value again.
 */
using System.Collections.Generic;
using PelviMex.SystemInformation.OperatingSystem;

namespace PelviMex.SystemInformation
{
    public interface IDevice
    {
    }

    /// <summary>
    /// Properties of the machine's devices.
    /// </summary>
    public interface IDevices
    {
        /// <summary>
        /// The required and optional properties are passed separately, and the results reach the
        /// caller through the callback as an IProperties.
        /// </summary>
        void Accumulate(string capabilities, ICollection<string> requiredProperties, DeviceAccumulatorCallback callback, ICollection<string> optionalProperties);

        string GetFirstProperty(string capability, string property, bool throwOnNotAvailable);

        void RegisterForUpdatesToProperties(string capabilities, ICollection<string> properties, PropertyUpdateDelegate onUpdate);
    }

    public interface IHardware
    {
        IHardwareScanInfo HardwareScan(PropertyUpdateDelegate onReload);
    }

    public interface IHardwareScanInfo
    {
    }

    public interface IMachine
    {
        bool IsDesktop();
    }

    public interface IProperties
    {
    }

    /// <summary>
    /// Devices, hardware, operating system and custom properties of the machine.
    /// </summary>
    public interface ISystemInformation
    {
        IDevices Devices { get; }

        IHardware Hardware { get; }

        IOperatingSystem OS { get; }

        /// <summary>
        /// The throwOnNotAvailable flag picks whether a missing property throws.
        /// </summary>
        string GetProperty(string property, PropertyUpdateDelegate onValueRetrieved, bool throwOnNotAvailable);

        void RegisterForUpdatesToProperties(ICollection<string> properties, PropertyUpdateDelegate onUpdate);
    }

    public interface ITask
    {
    }

    public interface ITaskFactory
    {
        List<string> ApplicableBugChecks { get; }

        ITask CreateTask();
    }

    public delegate void DeviceAccumulatorCallback(IProperties properties);

    public delegate void PropertyUpdateDelegate();
}
