/*
 * Writes startup details and game-state milestones to LOG, and stores state as crash-report user
 * metadata so a crash report shows the last scene loaded, the cleanup state, the Steam status and
 * a frame number. Init logs the version, platform and hardware once. Each other public call
 * updates one metadata key and overwrites the earlier value. Every metadata write goes through the
 * string overload of SetMetadata: booleans are first turned into text, and errors from the crash
 * handler are logged instead of thrown.
 */
using System;
using pellavel;
using pellavel.unity;
using UnityEngine;
using UnityEngine.CrashReportHandler;


namespace rpg
{

    public static class QHLogger
    {

        private const string SCENE_START_LOADING = "scene_start_loading";
        private const string SCENE_LOADING_COMPLETE = "scene_loading_complete";
        private const string ON_CLEANUP_SCENE = "on_cleaup_scene";

        /// <summary>
        /// Written only when SetCurrentFrame is called, so the stored number is the frame of the
        /// last call, not the frame of the crash.
        /// </summary>
        private const string CURRENT_FRAME = "current_frame";
        

        private const string STEAM_INITIALIZED = "steam_initialized";
        private const string STEAM_AUTHORIZED = "steam_authorized";


        public static void Init()
        {
            LOG.LogF( "Quest Hunter v{0}", Application.version );
            LOG.LogF( "platform: {0}, store: {1}", Platform.name, Platform.store );
            LogSystemInfo();
        }

        public static void StartLoadScene( string sceneName )
        {
            SetMetadata( SCENE_START_LOADING, sceneName );
            LOG.LogF( "load scene {0}", sceneName );
        }

        public static void SceneLoadingComplete( string sceneName )
        {
            SetMetadata( SCENE_LOADING_COMPLETE, sceneName );
            LOG.LogF( "{0} loading complete", sceneName );
        }

        /// <summary>
        /// Called with true when cleanup starts and false when it ends, so a report still showing
        /// True was captured while cleanup was running.
        /// </summary>
        public static void OnCleanupScene( bool on )
        {
            SetMetadata( ON_CLEANUP_SCENE, on );
            LOG.Log( on ? "start cleanup" : "cleanup done" );
        }

        public static void OnSteamInitialized()
        {
            LOG.Log( "Steam initialization done" );
            SetMetadata( STEAM_INITIALIZED, true );
        }
        
        public static void OnSteamAuthorized(bool authorized)
        {
            // Unlike OnSteamInitialized, this writes no log line; only the metadata key changes.
            SetMetadata( STEAM_AUTHORIZED, authorized );
        }

        public static void SetCurrentFrame()
        {
            SetMetadata( CURRENT_FRAME, Time.frameCount.ToString() );
        }
        

        private static void LogSystemInfo()
        {
            // Placeholders {0} to {15} map by position to the sixteen SystemInfo arguments below,
            // so adding or reordering a field means renumbering the format string too.
            LOG.LogF( "\nd_model        :{0}\nd_type         :{1}\nd_uid          :{2}\ng_did          :{3}\ngd_name        :{4}\ngd_type        :{5}\ngd_vendor      :{6}\ngd_vendorid    :{7}\ngd_version     :{8}\ngd_shaderlevel :{9}\ngd_memorysize  :{10}\nos             :{11}\nosf            :{12}\np_type         :{13}\np_freq         :{14}\ns_memorysize   :{15}\n",
                SystemInfo.deviceModel,
                SystemInfo.deviceType,
                SystemInfo.deviceUniqueIdentifier,
                
                SystemInfo.graphicsDeviceID,
                SystemInfo.graphicsDeviceName,
                SystemInfo.graphicsDeviceType,
                SystemInfo.graphicsDeviceVendor,
                SystemInfo.graphicsDeviceVendorID,
                SystemInfo.graphicsDeviceVersion,
                SystemInfo.graphicsShaderLevel,
                SystemInfo.graphicsMemorySize,
                
                SystemInfo.operatingSystem,
                SystemInfo.operatingSystemFamily,
                
                SystemInfo.processorType,
                SystemInfo.processorFrequency,
                SystemInfo.systemMemorySize);
        }

        private static void SetMetadata(string key, bool value)
        {
            // bool.ToString gives "True" or "False", and that text is what the crash report
            // stores.
            SetMetadata( key, value.ToString() );
        }
        
        private static void SetMetadata(string key, string value)
        {
            // Any exception from the crash-report call is caught and logged, so a failed metadata
            // write does not propagate to the caller.
            try
            {
                CrashReportHandler.SetUserMetadata( key, value );
            }
            catch (Exception e)
            {
                LOG.Exception( "QHLogger.SetMetadata:", e );
            }
        }

    }

}
