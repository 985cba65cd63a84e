using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using System.Xml.Serialization;
using FenvaVo;
using IxvaBex.USB;
using IxvaBex.SplashScreens;

namespace IxvaBex.PatchData
{
	/// <summary>
	/// This class represents the collection of patches that are currently loaded
	/// in the amp.
	/// </summary>
	public class AmpPatchLibrary
	{
		private List<Patch> m_lstLibraryPatches = new List<Patch>();
		private List<string> m_lstLibraryPatchNames = new List<string>();

		#region Public Properties
		/// <summary>
		/// Returns a list of patches currently held on the amp
		/// </summary>
		public List<Patch> PatchesList
		{
			get
			{
				// This is the live list, so changes made by callers alter the library itself.
				return m_lstLibraryPatches;
			}
		}
		#endregion

		#region Public Events

		/// <summary>
		/// Fired when the amp has been synced, indicating that the library has changed
		/// </summary>
		public event EventHandler<EventArgs> PatchSyncComplete;

		/// <summary>
		/// Fired when the amp has been disconnected, or is not connected and the user attempts to sync the library
		/// </summary>
		public event EventHandler<EventArgs> Cleared;

		/// <summary>
		/// Fired when the library contents has changed
		/// </summary>
		public event EventHandler<EventArgs> Updated;
		#endregion

		/// <summary>
		/// Singleton pattern applied - simply allows us to force one instance
		/// and thus one list of files from the amp
		/// </summary>
		private AmpPatchLibrary()
		{
			AmpConnection.Instance.AmpConnectedChanged += new EventHandler( AmpConnection_AmpConnectedChanged );
		}

		/// <summary>
		/// Connected the library up to the AmpConnection statics, so we can auto clear the patches
		/// if the amp is disconnected
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void AmpConnection_AmpConnectedChanged( object sender, EventArgs e )
		{
			if ( !AmpConnection.Instance.AmpConnected )
			{
				ClearAmpPatches();
			}
		}

		/// <summary>
		/// The library singleton instance, and the thread lock object
		/// </summary>
		private static AmpPatchLibrary m_libraryInstance = null;
		private static readonly object m_padlock = new object();

		/// <summary>
		/// Creates an instance of the amp patch library
		/// </summary>
		/// <returns></returns>
		public static AmpPatchLibrary Instance()
		{
			// The lock makes concurrent first calls create one instance and one connection
			// subscription.
			lock ( m_padlock )
			{
				if ( m_libraryInstance == null )
				{
					m_libraryInstance = new AmpPatchLibrary();
				}
				return m_libraryInstance;
			}
		}

		/// <summary>
		/// Retrieves a given patch from the amps library
		/// </summary>
		/// <param name="nPatchNum">Patch location number</param>
		/// <returns>Returns a patch instance</returns>
		public Patch GetPatch( int nPatchNum )
		{
			// An empty library yields a new blank Patch instead of indexing.
			if ( m_lstLibraryPatches.Count != 0 )
			{
				return m_lstLibraryPatches[nPatchNum - 1];
			}
			return new Patch();
		}

		/// <summary>
		/// Checks to see if a given named patch is in the library 
		/// </summary>
		/// <param name="szPatchName"></param>
		/// <param name="returnedPatch"></param>
		/// <returns></returns>
		public bool FindPatch( string szPatchName, out Patch returnedPatch )
		{
			foreach ( Patch patch in PatchesList )
			{
				// The match ignores case and the first match wins; on a miss the out value is
				// null.
				if ( patch.PatchName.ToUpper() == szPatchName.ToUpper() )
				{
					returnedPatch = patch;
					return true;
				}
			}
			returnedPatch = null;
			return false;
		}

		/// <summary>
		/// Sets the given patch name into the library of names
		/// </summary>
		/// <param name="nTargetPatch">Patch number</param>
		/// <param name="szName">Patch name</param>
		public void SetPatchName( int nTargetPatch, string szName )
		{
			// The first name set lazily fills both lists with placeholder entries, one per storage
			// slot.
			if ( m_lstLibraryPatchNames.Count == 0 )
			{
				CreateAmpPatchData();
			}

			if ( nTargetPatch > 0 && nTargetPatch <= m_lstLibraryPatchNames.Count )
			{
				m_lstLibraryPatchNames[nTargetPatch - 1] = szName.ToUpper();
			}
		}

        /// <summary>
        /// Sets the library to the given patch data
        /// </summary>
        /// <param name="nTargetPatch">Patch number</param>
        /// <param name="patch">Patch data</param>
        /// <param name="bRefreshLibrary">It is sometimes helpful to update the library one bye one 
        /// from the connection loader, other times its helpful to be able to load one or the internal default presets</param>
		public void SetPatchData( int nTargetPatch, Patch patch, bool bRefreshLibrary = true )
		{
			// Nothing is stored until SetPatchName has sized the lists; slots outside 1..Count are
			// silently ignored.
			if ( nTargetPatch > 0 && nTargetPatch <= m_lstLibraryPatchNames.Count )
			{
				if ( AmpConnection.Instance.CurrentAmpRange == FenvaVo.Amp.Amps.Kennet )
				{
					patch.FirmwareVersion = "2";
					patch.FlangerType = Patch.EffectVariants.ChorusFlanger;
					patch.ChorusType = Patch.EffectVariants.Octaver;
				}
				// The stored name always replaces the incoming patch's name, so a slot's name
				// should be set before its data.
				patch.PatchName = m_lstLibraryPatchNames[nTargetPatch - 1];
				patch.AmpLocation = nTargetPatch;
				// Slots are 1-based and map to list index nTargetPatch - 1, so slot 1 is index 0.
				m_lstLibraryPatches[nTargetPatch - 1] = patch;

                int nPatchBankSize = AmpConnection.Instance.CurrentAmpRange.StandardPatchStorageSlots;
                // Multiplying before dividing keeps integer division from rounding small ratios to
                // zero: slot 3 of 12 gives 300 / 12 = 25, whereas 3 / 12 * 100 would give 0.
                ConnectingSplash.Instance.ProgressBarValue = ( nTargetPatch * 100 ) / nPatchBankSize;
				// Passing false lets a loader fill many slots and raise the events once
				// afterwards.
				if ( bRefreshLibrary )
				{
					OnPatchSyncComplete();
					RefreshLibrary();
				}
			}
		}

		/// <summary>
		/// On startup, if we have the library cleared we assume an amp patch fetch hasn't taken place
		/// Thus we create the a list
		/// </summary>
		private void CreateAmpPatchData()
		{
            int nPatchBankSize = AmpConnection.Instance.CurrentAmpRange.StandardPatchStorageSlots;
            
            for ( int nIndex = 1; nIndex <= nPatchBankSize; nIndex++ )
			{
				m_lstLibraryPatchNames.Add( "NAME NOT SET" );
				m_lstLibraryPatches.Add( new Patch() );
				m_lstLibraryPatches[nIndex - 1].PatchName = m_lstLibraryPatchNames[nIndex - 1].ToUpper();
			}
		}

		/// <summary>
		/// When the amp is cleared, we need to clear out the existing patch names / bodies
		/// </summary>
		public void ClearAmpPatches()
		{
			// Cleared is raised only when the lists are actually emptied here. Empty lists, or a
			// first patch whose AmpLocation is -1, are left alone with no event.
			if ( m_lstLibraryPatches != null && m_lstLibraryPatches.Count > 0 && m_lstLibraryPatches[0].AmpLocation != -1 )
			{
				m_lstLibraryPatches.Clear();
				// Emptying the names too makes the next SetPatchName rebuild both lists to the
				// current amp's slot count.
				m_lstLibraryPatchNames.Clear();
				OnCleared();
			}
		}

		/// <summary>
		/// Allows us to explicitely trigger the changed event from the caller
		/// </summary>
		public void RefreshLibrary()
		{
			OnUpdated();
		}

		protected virtual void OnPatchSyncComplete()
		{
			if ( PatchSyncComplete != null )
				PatchSyncComplete( this, new EventArgs() );
		}

		protected virtual void OnCleared()
		{
			if ( Cleared != null )
				Cleared( this, new EventArgs() );
		}

		protected virtual void OnUpdated()
		{
			if ( Updated != null )
				Updated( this, new EventArgs() );
		}
	}
}
