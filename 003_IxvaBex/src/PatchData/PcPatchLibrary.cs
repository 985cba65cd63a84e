using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using FenvaVo;
using IxvaBex.Logging;
using IxvaBex.SplashScreens;
using IxvaBex.Utilities;

namespace IxvaBex.PatchData
{
	/// <summary>
	/// This class represents the user's own library of patches, saved as files in
	/// App.SavedPatchPath in the format XMLWriter.WritePatchFile writes.
	/// </summary>
	public class PcPatchLibrary
	{
		private List<Patch> m_lstLibraryPatches = new List<Patch>();
		private DoubleClickDataGrid m_dataGrid;

		#region Public Properties
		/// <summary>
		/// Returns a list of the patches held on the PC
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

		/// <summary>
		/// Singleton pattern applied - one list of files from the patch folder
		/// </summary>
		private PcPatchLibrary()
		{
			ReLoadPatchDataFromFile();
		}

		/// <summary>
		/// The library singleton instance, and the thread lock object
		/// </summary>
		private static PcPatchLibrary m_libraryInstance = null;
		private static readonly object m_padlock = new object();

		/// <summary>
		/// Creates an instance of the PC patch library
		/// </summary>
		public static PcPatchLibrary Instance()
		{
			lock ( m_padlock )
			{
				if ( m_libraryInstance == null )
				{
					m_libraryInstance = new PcPatchLibrary();
				}
				return m_libraryInstance;
			}
		}

		/// <summary>
		/// Creates an instance of the PC patch library and shows it in the given data grid
		/// </summary>
		public static PcPatchLibrary Instance( ref DoubleClickDataGrid dataGrid )
		{
			PcPatchLibrary library = Instance();
			library.m_dataGrid = dataGrid;
			library.RefreshLibrary();
			return library;
		}

		/// <summary>
		/// Checks to see if a given named patch is in the library 
		/// </summary>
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
		/// Adds a patch to the library; the caller writes its file and refreshes the library.
		/// </summary>
		public void AddPatch( Patch patch )
		{
			m_lstLibraryPatches.Add( patch );
		}

		/// <summary>
		/// Reads every patch file of the patch folder again (the helper reports changes to the
		/// folder). A file that cannot be read is logged and left out. The list is replaced on the
		/// UI thread, as the data grid shows it.
		/// </summary>
		public void ReLoadPatchDataFromFile()
		{
			List<Patch> lstPatches = new List<Patch>();
			if ( App.SavedPatchPath != null && Directory.Exists( App.SavedPatchPath ) )
			{
				foreach ( string szFile in Directory.EnumerateFiles( App.SavedPatchPath, "*" + App.PatchFileExtenstion ) )
				{
					try
					{
						lstPatches.Add( ReadPatchFile( szFile ) );
					}
					catch ( Exception e )
					{
						InsiderLogger.Log( e );
					}
				}
			}

			Deployment.Current.Dispatcher.BeginInvoke( () =>
			{
				m_lstLibraryPatches.Clear();
				m_lstLibraryPatches.AddRange( lstPatches );
				RefreshLibrary();
				// The start-up splash waits for this report; later reloads only repeat it.
				SplashScreenController.PatchLoadingCompleted();
			} );
		}

		/// <summary>
		/// Shows the current list in the data grid, without reading the files again
		/// </summary>
		public void RefreshLibrary()
		{
			if ( m_dataGrid != null )
			{
				// Assigning an empty list first forces the DataGrid to rebind.
				m_dataGrid.ItemsSource = new List<Patch>();
				m_dataGrid.ItemsSource = m_lstLibraryPatches;
			}
		}

		/// <summary>
		/// Reads one file written by XMLWriter.WritePatchFile: booleans as 0/1, enums as their
		/// integer values, each family's current type as the text of its Types element.
		/// </summary>
		private static Patch ReadPatchFile( string szFile )
		{
			string szText = File.ReadAllText( szFile );
			if ( App.EncryptPatchFiles )
			{
				szText = EncryptionTools.Decrypt( szText );
			}

			XElement sound = XDocument.Parse( szText ).Root;
			XElement amp = sound.Element( "Amplifier" );
			XElement chain = sound.Element( "EffectsChain" );
			XElement mod = chain.Element( "Modulation" );
			XElement dly = chain.Element( "Delay" );
			XElement rvb = chain.Element( "Reverb" );
			XElement audio = sound.Element( "Audio" );
			XElement info = sound.Element( "Info" );

			// TVP is set before TvpOn, whose setter works out the TVP display text.
			return new Patch
			{
				IsNewPatch = false,
				FileLocation = szFile,
				FirmwareVersion = (string)sound.Attribute( "FirmwareVersion" ),
				CanEdit = (int)sound.Attribute( "CE" ) == 1,
				CanShare = (int)sound.Attribute( "CS" ) == 1,
				// XMLWriter writes the sound file's time in UTC.
				DateModified = DateTime.Parse( (string)sound.Attribute( "LastModified" ) ).ToLocalTime(),

				Voice = (Patch.Voices)(int)amp.Element( "Voice" ),
				Gain = (int)amp.Element( "Gain" ),
				Volume = (int)amp.Element( "Volume" ),
				Bass = (int)amp.Element( "Bass" ),
				Middle = (int)amp.Element( "Middle" ),
				Treble = (int)amp.Element( "Treble" ),
				ISF = (int)amp.Element( "ISF" ),
				TVP = (Patch.TVPs)(int)amp.Element( "TVP" ),
				TvpOn = (int)amp.Element( "TVP" ).Attribute( "Status" ) == 1,

				FocusedEffect = (Patch.FocusedEffects)(int)chain.Attribute( "Focused" ),
				ModOn = (int)mod.Attribute( "Status" ) == 1,
				PhaserType = (Patch.EffectVariants)(int)mod.Element( "Types" ).Attribute( "Phaser" ),
				FlangerType = (Patch.EffectVariants)(int)mod.Element( "Types" ).Attribute( "Flanger" ),
				ChorusType = (Patch.EffectVariants)(int)mod.Element( "Types" ).Attribute( "Chorus" ),
				TremoloType = (Patch.EffectVariants)(int)mod.Element( "Types" ).Attribute( "Tremolo" ),
				CurrentMod = (Patch.ModTypes)(int)mod.Element( "Types" ),
				ModAdjust = (int)mod.Element( "Adjust1" ),
				ModAdjust2 = (int)mod.Element( "Adjust2" ),
				ModLevel = (int)mod.Element( "Level" ),
				ModRate = (int)mod.Element( "Rate" ),

				DlyOn = (int)dly.Attribute( "Status" ) == 1,
				LinearType = (Patch.EffectVariants)(int)dly.Element( "Types" ).Attribute( "Linear" ),
				AnalogueType = (Patch.EffectVariants)(int)dly.Element( "Types" ).Attribute( "Analogue" ),
				TapeType = (Patch.EffectVariants)(int)dly.Element( "Types" ).Attribute( "Tape" ),
				MultiType = (Patch.EffectVariants)(int)dly.Element( "Types" ).Attribute( "Multi" ),
				CurrentDly = (Patch.DlyTypes)(int)dly.Element( "Types" ),
				DlyAdjust = (int)dly.Element( "Adjust1" ),
				DlyAdjust2 = (int)dly.Element( "Adjust2" ),
				DlyLevel = (int)dly.Element( "Level" ),
				DlyTempo = (ushort)(int)dly.Element( "Tempo" ),

				RvbOn = (int)rvb.Attribute( "Status" ) == 1,
				RoomType = (Patch.EffectVariants)(int)rvb.Element( "Types" ).Attribute( "Room" ),
				HallType = (Patch.EffectVariants)(int)rvb.Element( "Types" ).Attribute( "Hall" ),
				SpringType = (Patch.EffectVariants)(int)rvb.Element( "Types" ).Attribute( "Spring" ),
				PlateType = (Patch.EffectVariants)(int)rvb.Element( "Types" ).Attribute( "Plate" ),
				CurrentRvb = (Patch.RvbTypes)(int)rvb.Element( "Types" ),
				RvbAdjust = (int)rvb.Element( "Adjust1" ),
				RvbAdjust2 = (int)rvb.Element( "Adjust2" ),
				RvbLevel = (int)rvb.Element( "Level" ),

				MetronomeType = (Patch.MetronomeTypes)(int)audio.Element( "Metronome" ).Attribute( "Type" ),
				MetronomeBPM = (int)audio.Element( "Metronome" ),
				TrackRepeat = (int)audio.Element( "Track" ).Attribute( "Repeat" ) == 1,
				TrackName = (string)audio.Element( "Track" ),
				Tuner = (int)sound.Element( "Tuner" ),
				Bench = (string)sound.Element( "Bench" ),

				PatchName = (string)info.Element( "Name" ),
				Creator = (string)info.Element( "Creator" ),
				Genre = (Patch.Genres)(int)info.Element( "Genre" ),
				SubGenre = (Patch.Genres)(int)info.Element( "SubGenre" ),
				SearchTagsString = (string)info.Element( "SearchTags" ),
				About = (string)info.Element( "About" )
			};
		}
	}
}
