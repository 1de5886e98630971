/*
 * Runs ModsApp.Tick every frame and catches its exceptions, logging at most one warning per 30
 * seconds of unscaled time; OnInitializeMelon sets Log first.
 */
using MelonLoader;

[assembly: MelonInfo(typeof(ModManager.Core), "Mod Settings", "1.0.0", "EldeLio")]

namespace ModManager
{
    /// <summary>
    /// The mod manager. Drives the Mods phone app every frame.
    /// </summary>
    public sealed class Core : MelonMod
    {
        internal static MelonLogger.Instance Log;
        /// <summary>
        /// Starts at -100 so the first exception logs at once, e.g. at time 0, 0 - (-100) = 100
        /// &gt; 30.
        /// </summary>
        private static float _warnedAt = -100f;

        public override void OnInitializeMelon()
        {
            Log = LoggerInstance;
            Log.Msg("Mod Settings loaded. Open the Mods app on your phone.");
        }

        public override void OnUpdate()
        {
            try { ModsApp.Tick(); }
            catch (System.Exception e)
            {
                // Unscaled time keeps the throttle running even when the game's time scale is
                // zero.
                if (UnityEngine.Time.unscaledTime - _warnedAt > 30f)
                {
                    _warnedAt = UnityEngine.Time.unscaledTime;
                    Log.Warning("Mods app: " + e.Message);
                }
            }
        }
    }
}
