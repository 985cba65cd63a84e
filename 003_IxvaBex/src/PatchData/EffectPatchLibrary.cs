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
	/// This class represents the user's own library of single effects, saved as files in
	/// App.SavedEffectsPath in the format XMLWriter.WriteEffectFile writes.
	/// </summary>
	public class EffectPatchLibrary
	{
		private List<EffectPatch> m_lstLibraryPatches = new List<EffectPatch>();
		private DoubleClickDataGrid m_dataGrid;

		#region Public Properties
		/// <summary>
		/// Returns a list of the effects held on the PC
		/// </summary>
		public List<EffectPatch> PatchesList
		{
			get
			{
				// This is the live list, so changes made by callers alter the library itself.
				return m_lstLibraryPatches;
			}
		}
		#endregion

		/// <summary>
		/// Singleton pattern applied - one list of files from the effects folder
		/// </summary>
		private EffectPatchLibrary()
		{
			ReLoadPatchDataFromFile();
		}

		/// <summary>
		/// The library singleton instance, and the thread lock object
		/// </summary>
		private static EffectPatchLibrary m_libraryInstance = null;
		private static readonly object m_padlock = new object();

		/// <summary>
		/// Creates an instance of the effect library
		/// </summary>
		public static EffectPatchLibrary Instance()
		{
			lock ( m_padlock )
			{
				if ( m_libraryInstance == null )
				{
					m_libraryInstance = new EffectPatchLibrary();
				}
				return m_libraryInstance;
			}
		}

		/// <summary>
		/// Creates an instance of the effect library and shows it in the given data grid
		/// </summary>
		public static EffectPatchLibrary Instance( ref DoubleClickDataGrid dataGrid )
		{
			EffectPatchLibrary library = Instance();
			library.m_dataGrid = dataGrid;
			library.RefreshLibrary();
			return library;
		}

		/// <summary>
		/// Adds an effect to the library; the caller writes its file and refreshes the library.
		/// </summary>
		public void AddPatch( EffectPatch patch )
		{
			m_lstLibraryPatches.Add( patch );
		}

		/// <summary>
		/// Removes every effect of the given name, ignoring case.
		/// </summary>
		public void RemovePatchByName( string szEffectName )
		{
			m_lstLibraryPatches.RemoveAll( x => x.EffectName.ToUpper() == szEffectName.ToUpper() );
		}

		/// <summary>
		/// Reads every effect file of the effects folder again (the helper reports changes to the
		/// folder). A file that cannot be read is logged and left out. The list is replaced on the
		/// UI thread, as the data grid shows it.
		/// </summary>
		public void ReLoadPatchDataFromFile()
		{
			List<EffectPatch> lstPatches = new List<EffectPatch>();
			if ( App.SavedEffectsPath != null && Directory.Exists( App.SavedEffectsPath ) )
			{
				foreach ( string szFile in Directory.EnumerateFiles( App.SavedEffectsPath, "*" + App.EffectFileExtenstion ) )
				{
					try
					{
						lstPatches.Add( ReadEffectFile( szFile ) );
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
				SplashScreenController.EffectPatchLoadingCompleted();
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
				m_dataGrid.ItemsSource = new List<EffectPatch>();
				m_dataGrid.ItemsSource = m_lstLibraryPatches;
			}
		}

		/// <summary>
		/// Reads one file written by XMLWriter.WriteEffectFile: booleans as 0/1, enums as their
		/// integer values.
		/// </summary>
		private static EffectPatch ReadEffectFile( string szFile )
		{
			string szText = File.ReadAllText( szFile );
			if ( App.EncryptEffectFiles )
			{
				szText = EncryptionTools.Decrypt( szText );
			}

			XElement effect = XDocument.Parse( szText ).Root;
			XElement parameters = effect.Element( "Parameters" );
			XElement info = effect.Element( "Info" );

			// EffectType is set before EffectRate, whose setter works out a delay's tempo.
			return new EffectPatch
			{
				FileLocation = szFile,
				EffectType = (Patch.EffectTypes)(int)effect.Attribute( "Type" ),
				FirmwareVersion = (string)effect.Attribute( "FirmwareVersion" ),
				CanEdit = (int)effect.Attribute( "CE" ) == 1,
				CanShare = (int)effect.Attribute( "CS" ) == 1,
				DateModified = DateTime.Parse( (string)effect.Attribute( "LastModified" ) ),

				EffectVariant = (Patch.EffectVariants)(int)parameters.Element( "Variant" ),
				EffectOn = (int)parameters.Element( "On" ) == 1,
				EffectAdjust1 = (int)parameters.Element( "Adjust1" ),
				EffectAdjust2 = (int)parameters.Element( "Adjust2" ),
				EffectLevel = (int)parameters.Element( "Level" ),
				EffectRate = (int)parameters.Element( "Rate" ),

				EffectName = (string)info.Element( "Name" ),
				Creator = (string)info.Element( "Creator" ),
				Genre = (Patch.Genres)(int)info.Element( "Genre" ),
				SubGenre = (Patch.Genres)(int)info.Element( "SubGenre" ),
				SearchTagsString = (string)info.Element( "SearchTags" ),
				About = (string)info.Element( "About" )
			};
		}
	}
}
