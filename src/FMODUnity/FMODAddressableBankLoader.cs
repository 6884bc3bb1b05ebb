/*
 * Loads and unloads FMOD sound banks through Addressables asset references, driven by Unity
 * lifecycle callbacks and by static calls for per-campaign bank sets. Awake publishes the
 * component as the static Instance, which every static load and unload method dereferences, so
 * those calls need a loader that has already run Awake. Load brings up the master bank, the
 * strings bank and the shared list, then sets HasMasterBankLoadInitialized. Campaign banks are
 * loaded separately, and loading them subscribes their unload to the quit-to-menu event. UnloadAll
 * releases everything in roughly the reverse order and clears the flag.
 */
namespace FMODUnity
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.AddressableAssets;

    public class FMODAddressableBankLoader : MonoBehaviour
    {
        #region Settings

        const bool LogEvents = false;

        #endregion

        // Currently loaded banks, will load all by default
        public List<AssetReference> Banks = new List<AssetReference>();
        public List<AssetReference> BanksClassic = new List<AssetReference>();
        public List<AssetReference> BanksSegr = new List<AssetReference>();

        public LoaderGameEvent LoadEvent;
        public LoaderGameEvent UnloadEvent;



        public AssetReference MasterBank;
        public AssetReference MasterStringBank;
                     public bool PreloadSamples = false;
        private bool isQuitting = false;

        /// <summary>
        /// Each Awake overwrites this, so with several loaders the one that woke last is used by
        /// the static methods.
        /// </summary>
        public static FMODAddressableBankLoader Instance
        {
            get;
            private set;
        }

        public static bool HasMasterBankLoadInitialized = false;

        /// <summary>
        /// The two checks are independent, so if LoadEvent and UnloadEvent are set to the same
        /// value, one lifecycle event runs Load and then UnloadAll.
        /// </summary>
        void HandleGameEvent(LoaderGameEvent gameEvent)
        {
            if (LoadEvent == gameEvent)
            {
                Load();
            }

            if (UnloadEvent == gameEvent)
            {
                UnloadAll();
            }
        }

        void Awake()
        {
                        Instance = this;
        }

        void Start()
        {
            // Runs before the ObjectStart event so that a Load triggered on start happens after
            // the library order is enforced.
            RuntimeUtils.EnforceLibraryOrder();
            HandleGameEvent(LoaderGameEvent.ObjectStart);

            int numDrivers;
            RuntimeManager.CoreSystem.getNumDrivers(out numDrivers);

            int selectedDriver;
            RuntimeManager.CoreSystem.getDriver(out selectedDriver);
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("Audio - NumDrivers", numDrivers.ToString());

            System.Guid systemGUID;
            int systemRate;
            FMOD.SPEAKERMODE speakerMode;
            int speakerModeChannels;
            string driverName;
            // The 128 is the buffer length the driver name is read into; the results only feed the
            // crash report metadata below.
            RuntimeManager.CoreSystem.getDriverInfo(selectedDriver, out driverName, 128, out systemGUID, out systemRate, out speakerMode, out speakerModeChannels);

            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("Audio - DriverName", driverName);
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("Audio - GUID", systemGUID.ToString());
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("Audio - systemRate", systemRate.ToString());
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("Audio - speakermode", speakerMode.ToString());
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("Audio - speakermodechannels", speakerModeChannels.ToString());
        }

        void OnApplicationQuit()
        {
            isQuitting = true;
        }

        void OnDestroy()
        {
            // During application quit the ObjectDestroy event is skipped, so a loader set to
            // unload on destroy does not unload banks while shutting down.
            if (!isQuitting)
            {
                HandleGameEvent(LoaderGameEvent.ObjectDestroy);
            }
        }

        void OnEnable()
        {
            HandleGameEvent(LoaderGameEvent.ObjectEnable);
        }

        void OnDisable()
        {
            HandleGameEvent(LoaderGameEvent.ObjectDisable);
        }

        public bool DrawDebugUI = false;

        void LogEvent(AssetReference reference, string log)
        {
                        }

        /// <summary>
        /// Each call adds one OnQuitToMenu subscription, and each UnloadCurrentCampaignBanks call
        /// removes one. A failing bank is logged and the loop moves on to the next.
        /// </summary>
        static void StaticLoadBanks(List<AssetReference> banks)
        {
            GameManager.OnQuitToMenu += UnloadCurrentCampaignBanks;
            foreach (var bank in banks)
            {
                try
                {
                    RuntimeManager.LoadBank(bank, Instance.PreloadSamples);
                    Instance.LogEvent(bank, "Loading " + bank.RuntimeKey);
                }
                catch (BankLoadException e)
                {
                    RuntimeUtils.DebugLogException(e);
                }
            }
        }

        /// <summary>
        /// The log call comes before the unload, the reverse of the load path; a BankLoadException
        /// on one bank does not stop the rest.
        /// </summary>
        static void StaticUnloadBanks(List<AssetReference> banks)
        {
            foreach (var bank in banks)
            {
                try
                {
                    Instance.LogEvent(bank, "Unloading " + bank.RuntimeKey);
                    RuntimeManager.UnloadBank(bank);
                }
                catch (BankLoadException e)
                {
                    RuntimeUtils.DebugLogException(e);
                }
            }
        }

        public static void LoadClassicBanks()
        {
            StaticLoadBanks(Instance.BanksClassic);
        }

        public static void LoadSegrBanks()
        {
            StaticLoadBanks(Instance.BanksSegr);
        }

        public static void LoadCurrentCampaignBanks()
        {
            // Any campaign other than these two loads nothing.
            switch (GameManager.CurrentCampaign)
            {
                case Campaign.Classic: LoadClassicBanks(); break;
                case Campaign.SeasonsGreetings: LoadSegrBanks(); break;

            }
        }
        public static void UnloadCurrentCampaignBanks()
        {
            // Unsubscribes first, so reaching this through the quit-to-menu event removes the
            // handler that invoked it.
            GameManager.OnQuitToMenu -= UnloadCurrentCampaignBanks;
            switch (GameManager.CurrentCampaign)
            {
                case Campaign.Classic:
                    UnloadClassicBanks();
                    break;
                case Campaign.SeasonsGreetings:
                    UnloadSegrBanks();
                    break;

            }
        }

        public static void UnloadClassicBanks()
        {
            StaticUnloadBanks(Instance.BanksClassic);
        }

        public static void UnloadSegrBanks()
        {
            StaticUnloadBanks(Instance.BanksSegr);
        }

        /// <summary>
        /// The master and strings banks are loaded outside any try block, so a BankLoadException
        /// there leaves the method before HasMasterBankLoadInitialized is set. Failures in the
        /// Banks list are only logged.
        /// </summary>
        public void Load()
        {
            RuntimeManager.LoadBank(MasterBank, PreloadSamples);
            LogEvent(MasterBank, "Loading MasterBank");

            RuntimeManager.LoadBank(MasterStringBank, PreloadSamples);
            LogEvent(MasterStringBank, "Loading MasterStringBank");

            foreach (var bank in Banks)
            {
                try
                {
                    RuntimeManager.LoadBank(bank, PreloadSamples);
                    LogEvent(bank, "Loading " + bank.RuntimeKey);
                }
                catch (BankLoadException e)
                {
                    RuntimeUtils.DebugLogException(e);
                }
            }
            HasMasterBankLoadInitialized = true;
            // Runs after the flag is set and waits for pending sample data from the loads above.
            RuntimeManager.WaitForAllSampleLoading();
        }

        /// <summary>
        /// Unloads both campaign sets whatever the current campaign is, and leaves any OnQuitToMenu
        /// subscription in place. The strings and master banks go last, after every bank loaded
        /// after them.
        /// </summary>
        public void UnloadAll()
        {
            foreach (var bank in Banks)
            {
                RuntimeManager.UnloadBank(bank);
                LogEvent(bank, "Unloading " + bank.RuntimeKey);
            }

            UnloadClassicBanks();
            UnloadSegrBanks();

            RuntimeManager.UnloadBank(MasterStringBank);
            LogEvent(MasterStringBank, "Unloading MasterStringBank");

            RuntimeManager.UnloadBank(MasterBank);
            LogEvent(MasterBank, "Unloading MasterBank");

            HasMasterBankLoadInitialized = false;
        }
    }
}
