/*
 * Decides whether the machine is a desktop by checking, case-insensitively, whether the first
 * Chassis ChassisType property from the injected IDevices contains "desktop".
 */
using System;

namespace PelviMex.SystemInformation
{
    class Machine : IMachine
    {
        private IDevices devices_;
		internal Machine(IDevices devices)
        {
            devices_ = devices;
        }
        #region IMachine Members

        public bool IsDesktop()
        {
            var chassisType = devices_.GetFirstProperty("Chassis", "ChassisType", false).ToLower();
            return chassisType.Contains("desktop");
        }

        #endregion
    }
}
