/*
 * Provides a single shared BatteryAgent that GetInstance creates on its first call and logs. The
 * private constructor leaves GetInstance as the only way to get it. Dispose runs the overridable
 * Dispose(bool) hook and then suppresses finalization.
 */
using System;

using Evritra.Modern.Contracts.BatteryManagement;
using Evritra.Modern.Contracts.BatteryInformation;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.Modern.Plugins.IdeaBatteryPlugin
{
    public partial class BatteryAgent : IBatteryInformation, IBatteryManagement, IDisposable
    {
        /// <summary>
        /// Stays null until the first GetInstance call, and every later call returns this same
        /// object.
        /// </summary>
        private static BatteryAgent g_batteryAgent = null;

        public static BatteryAgent GetInstance()
        {
            if (g_batteryAgent == null)
            {
                g_batteryAgent = new BatteryAgent();

                Logger.Log(Logger.LogSeverity.Minimal, "BatteryAgent created");
            }

            return g_batteryAgent;
        }

        private BatteryAgent()
        {

        }

        protected virtual void Dispose(bool bDisposing)
        {
            // The base type is System.Object, whose finalization does nothing.
        }

        public void Dispose()
        {
            // Passes true to mark an explicit call rather than finalization, for subclasses that
            // override Dispose(bool).
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void bag()
        {

        }
    }
}
