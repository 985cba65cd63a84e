/*
 * Keeps a fixed list of firmware packages and answers three questions by amp range: which package
 * fits, whether an upgrade is offered, and which flash-map set applies. An upgrade is offered only
 * when a fitting package exists and either its version is newer or App.GodMode is on, and GodMode
 * also picks the alternative flash maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenvaVo.Amp;
using System.Windows;
using FenvaVo;
using IxvaBex.Amp;

namespace IxvaBex.FirmwareUpgrade
{
	public class FirmwareLibrary : IFirmwareLibrary
	{
		#region Constructors

		public FirmwareLibrary(IEnumerable<IFirmwarePackage> packages)
		{
			Packages = new List<IFirmwarePackage>(packages);
		}
		#endregion

		/// <summary>
		/// List order matters because GetPackageForAmp takes the first package whose ranges contain
		/// the amp.
		/// </summary>
		public FirmwareLibrary(IAmpConnection connection)
			: this(new List<IFirmwarePackage>
            		{
            			new IDSeriesFirmwarePackage(connection),
            			new IDCoreFirmwarePackage(connection),
						new IDBeamFirmwarePackage(connection),
						new KennetFirmwarePackage(connection)
            		})
		{ }

		public IEnumerable<IFirmwarePackage> Packages { get; private set; }

		public IFirmwarePackage GetPackageForAmp(AmpRange amp)
		{
			// Returns null when no package lists the range, and IsUpgradeAvailable then returns
			// false.
			return Packages.FirstOrDefault(x => x.SuitableAmpRanges.Contains(amp));
		}

		public bool IsUpgradeAvailable(AmpRange amp, Version currentVersion)
		{
			IFirmwarePackage package = GetPackageForAmp(amp);
			// Example: a 1.5.1 package with current 1.5.0 gives true, and with current 1.5.1 it
			// gives false unless GodMode is on.
			return (package != null && (package.PackageVersion > currentVersion || App.GodMode));
		}

		public IFirmwareFlashMaps GetFlashMaps(Amps.AmpRangeEnum enRange)
		{

			if (enRange == FenvaVo.Amp.Amps.AmpRangeEnum.Glem)
			{
				if (!App.GodMode)
				{
					return new IDBeamFirmwareFlashMaps();
				}
				else
				{
					return new IDBeamGodModeFlashMaps();
				}
			}
			else if (enRange == FenvaVo.Amp.Amps.AmpRangeEnum.Kennet)
			{
				if (!App.GodMode)
				{
					return new KennetFirmwareFlashMaps();
				}
				else
				{
					return new KennetGodModeFlashMaps();
				}

			}
			// Every range other than Glem and Kennet falls through to the IDCore maps.
			if (!App.GodMode)
			{
				return new IDCoreFirmwareFlashMaps();
			}
			else
			{
				return new GodModeFlashMaps();
			}
		}
	}
}
