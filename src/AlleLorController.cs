/*
 * A persistent singleton MonoBehaviour turns string messages into HLEventDispatch events and runs
 * plugin setup in two phases. Start clamps the collection intervals, keeps the object across scene
 * loads, and runs the boot phase once. The boot phase initialises Store, Ads when supported, and
 * tracking. The game phase starts the store after the InitialGameLoadComplete event arrives. Store
 * and restore payloads are newline-separated fields that are split, parsed and re-broadcast as
 * object arrays. Memory warnings trigger at most one collection per in-game interval, tracked
 * through the shared s_lastGCTime.
 */
using UnityEngine;
using Lorsalio;
using AlleLor;

using System;
using System.IO;

using SonicDash;

// This class is the controller for all native mobile code, message passing is done here.
public class AlleLorController : MonoBehaviour {
    #region Singleton
    /// <summary>
    /// Assigned in Start, so it is null until this component has started.
    /// </summary>
    public static AlleLorController Instance
    {
        get;
        set;
    }
    #endregion

	#region Unity Exposed Variables
    /// <summary>
    /// When true, Update raises simulated memory warnings on the debug interval.
    /// </summary>
    public static bool DebugMemoryWarnings;
    /// <summary>
    /// Bit flags from State recording which initialisation phases have already run.
    /// </summary>
    private State m_state;
    /// <summary>
    /// Time.time of the last collection, shared by the debug path in Update and
    /// ReceivedMemoryWarning.
    /// </summary>
    private static float s_lastGCTime = 0;

    /// <summary>
    /// Minimum seconds between collections triggered by ReceivedMemoryWarning.
    /// </summary>
    [SerializeField]
    private float m_timeBetweenCollectionsInGame = 30.0f;

    /// <summary>
    /// Seconds between simulated warnings while DebugMemoryWarnings is set.
    /// </summary>
    [SerializeField]
    private float m_timeBetweenCollectionsDebug = 5.0f;
	#endregion
	
	
	#region Public Variables
	#endregion
	
	#region Private Functions
	/// <summary>
	/// This function if for on start.
	/// </summary>
	private void Start() {
        Instance = this;

        // Set null values

        if (m_timeBetweenCollectionsInGame < 1.0f)
        {
              // Values below one second, including an unset zero from the inspector, fall back to
              // the defaults.
              m_timeBetweenCollectionsInGame = 30.0f;
        }

        if (m_timeBetweenCollectionsDebug < 1.0f)
        {
            m_timeBetweenCollectionsDebug = 5.0f;
        }

        // With zero here, the first real warning collects only once Time.time passes the in-game
        // interval, e.g. after 30 seconds.
        s_lastGCTime = 0.0f;

        // Keeps this receiver and its registrations alive across scene changes.
        DontDestroyOnLoad(this);
        SetAPITokens();
        InitialiseOnBoot();

        // The Event_InitialGameLoadComplete handler below runs the game-phase initialisation when
        // this event fires.
        HLEventDispatch.RegisterInterest("InitialGameLoadComplete", this); 
	}

    private void Update()
    {
        // Pumps the store every frame.
        Store.Update();

        // Zeroing s_lastGCTime first lets ReceivedMemoryWarning's own throttle pass whenever
        // Time.time exceeds the in-game interval. With intervals of 5 and 30, the call repeats
        // each frame between 5 and 30 seconds without collecting. From 30 seconds on, a collection
        // runs about every 5 seconds.
        if (DebugMemoryWarnings && (Time.time - s_lastGCTime) >  m_timeBetweenCollectionsDebug)
        {
            s_lastGCTime = 0;
            ReceivedMemoryWarning("debug");
        }
    }

    // This should get all the needed commands ready to serve
    private void InitialiseOnBoot()
    {
        // Don't repeat
        if ((m_state & State.InitialisedBoot) == State.InitialisedBoot)
        {
            return;
        }
        // Setup the result event
        m_state |= State.InitialisedBoot;

        // The flag is set before these calls, so a re-entrant call from inside an initialiser
        // returns at the guard. A throwing initialiser is not retried.
        Store.Initalise();

        // Ads are initialised only on platforms where the Ads feature is reported as supported.
        if (SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.Ads) == true)
        {
        
            Lorsalio.Ads.Initialise();
        }
		
        TrackingEvent.Initialise();

        // Tells listeners that the boot-phase plugins are ready.
        HLEventDispatch.GenerateEvent("LorsalioPlugIns_InitialisedOnBoot");
    }

    /// <summary>
    /// Runs once, triggered by InitialGameLoadComplete, and starts the store after boot setup.
    /// </summary>
    private void InitialiseOnGame()
    {
		// Don't repeat
        if ((m_state & State.InitialisedGame) == State.InitialisedGame)
        {
            return;
        }

        // Setup the result event
        m_state |= State.InitialisedGame;

        Store.Start();

        HLEventDispatch.GenerateEvent("LorsalioPlugIns_InitialisedOnGame");
    }

    private void SetAPITokens()
    {
      
    }
	#endregion
	
	#region Public Functions
    /// <summary>
    /// Reads the whole exception log under persistentDataPath. File.OpenText throws when the file
    /// does not exist.
    /// </summary>
    public static string GetExceptionLogFileAsWholeString()
    {
        string path = Application.persistentDataPath + "/exception_log.txt";
        using (TextReader reader = File.OpenText(path))
        {
            string file = reader.ReadToEnd();
            return file;
        }
    }

	public void ProductStateChanged(string productID)
	{		
        HLEventDispatch.GenerateEvent("ProductStateChanged", productID);
    }

    #region iOS
    /// <summary>
    /// Expects ten newline-separated fields in order: store ID, integer quantity, integer source
    /// flag, four strings, the transaction identifier, a long time and the product name. Fewer
    /// fields throw IndexOutOfRangeException, and non-numeric values in fields 1, 2 or 8 make Parse
    /// throw.
    /// </summary>
    public void ProvideContent(string Data)
    {
        string[] splitStrings = Data.Split(new string[] { "\n" }, StringSplitOptions.None);
        string StoreID = splitStrings[0];
		int quantity = int.Parse(splitStrings[1]);
		int sourceFlag = int.Parse(splitStrings[2]);
        string iTunesTransactionString = splitStrings[3];
        string iTunesPackageString = splitStrings[4];
        string receipt = splitStrings[5];
        string payload = splitStrings[6];
        string transactionIdentifier = splitStrings[7];
		long transactionTime = long.Parse(splitStrings[8]);
        string productName = splitStrings[9];
		// The source flag is cast to ProvideContentSource. Listeners read the arguments by this
		// position order.
		object[] args_ptr = { StoreID, quantity, (ProvideContentSource)sourceFlag, 
            iTunesTransactionString, iTunesPackageString, receipt, payload, transactionIdentifier, transactionTime, productName };
        HLEventDispatch.GenerateEvent("ProvideContent", args_ptr);
    }
	
	/// <summary>
	/// Expects five newline-separated fields: transaction ID, product ID, localised title,
	/// description and price. All five are passed on unparsed as OnFileIAPPurchase.
	/// </summary>
	public void FileIAPPurchase(string Data)
    {
        string[] splitStrings = Data.Split(new string[] { "\n" }, StringSplitOptions.None);
        string transactionID = splitStrings[0];
        string productID = splitStrings[1];
        string localisedTitle = splitStrings[2];
        string localisedDescription = splitStrings[3];
        string localisedPrice = splitStrings[4];

        object[] args_ptr = {
            transactionID, productID, localisedTitle, localisedDescription, localisedPrice };

        HLEventDispatch.GenerateEvent("OnFileIAPPurchase", args_ptr);
    }

    public void ReceivedRemoteNotification(string Data)
    {
    }

    public void ReceivedLocalNotification(string Data)
    {
        if (!string.IsNullOrEmpty(Data))
        {
        }
    }
	#endregion
	
    /// <summary>
    /// Data is ignored. Example with a 30-second interval and s_lastGCTime at zero: a warning at 10
    /// s is skipped, one at 35 s collects and records 35, one at 50 s is skipped, and one at 66 s
    /// collects again.
    /// </summary>
    public void ReceivedMemoryWarning(string Data)
    {
      if (Time.time - s_lastGCTime > m_timeBetweenCollectionsInGame)
      {
        s_lastGCTime = Time.time;
        // The managed collection runs before Unity unloads assets no longer referenced.
        GC.Collect();
        Resources.UnloadUnusedAssets();
      }
    }

	/// <summary>
	/// Two fields: the store ID and an integer cast to PaymentErrorCode, broadcast as
	/// PaymentFailed.
	/// </summary>
	public void StoreTransactionFailed(string Data)
    {
        string[] splitStrings = Data.Split(new string[] { "\n" }, StringSplitOptions.None);
        string StoreID = splitStrings[0];
		int errorCode = int.Parse(splitStrings[1]);
        object[] args_ptr = { StoreID, (PaymentErrorCode)errorCode };
        HLEventDispatch.GenerateEvent("PaymentFailed", args_ptr);
    }

    /// <summary>
    /// "1\n3" raises RestorePurchasesComplete with 3. Any other first value raises
    /// RestorePurchasesFailed, but the count is still parsed and must be an integer.
    /// </summary>
    public void StoreRestoreComplete(string Data)
    {
        string[] splitStrings = Data.Split(new string[] { "\n" }, StringSplitOptions.None);
        int success = int.Parse(splitStrings[0]);
        int numProductsRestored = int.Parse(splitStrings[1]);
        if (success == 1)
        {
            object[] args_ptr = { numProductsRestored };
            HLEventDispatch.GenerateEvent("RestorePurchasesComplete", args_ptr);
        }
        else
        {
            HLEventDispatch.GenerateEvent("RestorePurchasesFailed");
        }
    }

    public void OfferDisplayed(string slotName)
    {
        object[] args_ptr = { slotName };
        HLEventDispatch.GenerateEvent("OfferDisplayed", args_ptr);
    }

    public void OfferNoContent(string slotName)
    {
        object[] args_ptr = { slotName };
        HLEventDispatch.GenerateEvent("OfferNoContent", args_ptr);
    }
	
	/// <summary>
	/// Only the exact string "true" reports a completed incentivised video. AdInactive is called in
	/// every case.
	/// </summary>
	public void RewardedVideoEnded(string Data)
	{
		if( "true".Equals(Data) )
		{
			Ads.AdIncentivisedVideoComplete(Data);
		}
		Ads.AdInactive(Data);
	}

	public void Ads3rdPartyActive(string adProvider)
	{
	}

	public void Ads3rdPartyInactive(string adProvider)
	{
	}

	public void AdsFailedToLoad(string Data)
	{
	}

	public void AdsIncentivisedVideoComplete(string adProvider)
	{
	}

	public void AdsZoneImpression(string ZoneIDZoneProvider)
	{
	}

    void OnApplicationFocus( bool focusState ) {
        // Forwards focus changes to the ads layer.
        Ads.OnApplicationFocus(focusState);
    }

    void OnApplicationQuit()
    {
        Ads.OnApplicationQuit();
    }

    // Calls from mobile
    void OnApplicationPause(bool paused) {
        Ads.OnApplicationPause(paused);
        // On resume, after Ads has been told, a keep-alive to the server is forced.
        if (!paused) {
            ServerDispatch.ForceKeepAlive();
        }
    }

    #endregion

    private void StoreRestorePurchaseComplete(string data)
    {
    }

    /// <summary>
    /// Handler for the InitialGameLoadComplete registration made in Start.
    /// </summary>
    void Event_InitialGameLoadComplete()
    {
        InitialiseOnGame();
    }

    #region Private Types

	/// <summary>
	/// Each phase uses its own bit, so both can be combined in m_state.
	/// </summary>
	[Flags]
	private enum State
    {
        InitialisedBoot = (1 << 0),
        InitialisedGame = (1 << 1)
    }
	
	#endregion
}
