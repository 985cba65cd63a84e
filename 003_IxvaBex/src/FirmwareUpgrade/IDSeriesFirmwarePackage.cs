/*
 * Runs an amp firmware upgrade as a state machine that sends one message at a time. A background
 * worker started in the constructor blocks on an auto-reset event, and each signal makes it send
 * the message held in m_enNextFirmwareMsgToSend through SendFirmwareUpdate, which also picks the
 * following message, and then restart the timeout timer. Replies reach ParseFirmwareMessage, which
 * acts only on echoes of the last message sent, checks their CRC bytes, counts failures and
 * signals the worker again. The timer callback counts timeouts and resends the start command so
 * the interrupted session can be reopened. The DSP session (reset, enter programming, chunks,
 * response, reset) runs before the micro app session (CRC, erase, program, verify, jump), and
 * tries and delay return to the App settings once the tries run out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using FenvaVo;
using FenvaVo.Amp;
using FenvaVo.Utilities;
using IxvaBex;
using IxvaBex.Amp;
using IxvaBex.FirmwareUpgrade;
using IxvaBex.Utilities;

namespace IxvaBex.FirmwareUpgrade
{
	public class IDSeriesFirmwarePackage : IFirmwarePackage
	{
		#region Private Fields

		/// <summary>
		/// Neither flag is assigned anywhere else in the class, so both sessions run and the DSP
		/// session comes first.
		/// </summary>
		private bool _updateDSPFirmware = true;
		private bool _updateMicroAppFirmware = true;
		/// <summary>
		/// Compared with the amp's current version in FirmwareLibrary.IsUpgradeAvailable and shown
		/// in SuccessMessage.
		/// </summary>
		private Version _version = new Version(1, 5, 1);
		private List<AmpRange> _suitableAmpRanges = new List<AmpRange>
		{
			Amps.IDSeries
		};

		/// <summary>
		/// Denominator for the percentages in OnProgressUpdated, set by SetUpProgressBar at the
		/// start of each session.
		/// </summary>
		private int _progressMax;
		private int _progressValue;
		private IAmpConnection _connection;

		private bool _isUpgradingFirmware;
		private BackgroundWorker m_thFirmwareUpgrade = null;
		private enFirmwareMessageID m_enLastFirmwareMsgSent;
		private enFirmwareMessageID m_enLastFirmwareMsgReceived;
		private enCurrentFirmwareUpdate m_enFirmwareUpdateInProgress;
		/// <summary>
		/// Index into the packet list of the running session; each session start and each finished
		/// jump set it back to 0.
		/// </summary>
		private int m_nNextFirmwareChunkToSend = 0;
		/// <summary>
		/// Passed with each command, raised by one after every failure or timeout, and restored
		/// from App settings when the tries run out.
		/// </summary>
		private byte m_nFirmwareMessageDelay;
		private Timer m_tFirmwareTimeout = null;
		private TimeSpan _firmwareTimeout;
		private bool m_bFirmwareTimedOut = false;
		private bool m_bDspUpgradeCompleted = false;
		private bool m_bFinalisedFirmwareUpgrade = false;
		/// <summary>
		/// Auto-reset, so each Set releases the worker for exactly one message.
		/// </summary>
		private AutoResetEvent m_evFirmwareUpgrade = new AutoResetEvent(false);
		private enFirmwareMessageID m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_DSP_RESET;
		/// <summary>
		/// One budget for CRC failures and timeouts across the whole upgrade; the constructor
		/// replaces the initial 1 with App.FirmwareUpgradeTotalTries.
		/// </summary>
		private int m_nFirmwareTries = 1;
		private enFirmwareErrorStates m_enFirmwareErrorState;
		#endregion

		#region Constructor

		public IDSeriesFirmwarePackage(IAmpConnection connection)
		{
			_connection = connection;
			m_enLastFirmwareMsgSent = enFirmwareMessageID.COMMAND_READ_BOOT_INFO;
			if (UpdateDSPFirmware)
			{
				m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_DSP_RESET;
			}
			else if (UpdateMicroAppFirmware)
			{
				m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_SEND_APP_CRC;
			}

			m_nFirmwareTries = App.FirmwareUpgradeTotalTries;
			m_nFirmwareMessageDelay = App.FirmwareUpgradeMessageDelayMs;
			_firmwareTimeout = TimeSpan.FromMilliseconds(App.FirmwareUpgradeRetryTimeout);
			// A due time of -1 ms leaves the timer stopped until Start is called; the period is
			// the retry timeout from App settings.
			m_tFirmwareTimeout = new Timer(FirmwareTimeout_Tick, null, TimeSpan.FromMilliseconds(-1), _firmwareTimeout);
			m_thFirmwareUpgrade = new BackgroundWorker();
			m_thFirmwareUpgrade.DoWork += FirmwareUpgrade_DoWork;
			// The worker starts at once but blocks on the event, so nothing is sent until
			// StartFirmwareUpdateAsync or a reply signals it.
			m_thFirmwareUpgrade.RunWorkerAsync();
		}

		#endregion

		#region Properties

		public Version PackageVersion
		{
			get { return _version; }
		}

		public IEnumerable<AmpRange> SuitableAmpRanges
		{
			get { return _suitableAmpRanges; }
		}

		public string SuccessMessage
		{
			// ToString(3) gives three fields, e.g. "1.5.1".
			get { return "The firmware has been successfully updated to " + PackageVersion.ToString(3); }
		}

		public Exception Error { get; private set; }
		#endregion
		public bool UpdateMicroAppFirmware
		{
			get { return _updateMicroAppFirmware; }
		}

		public bool UpdateDSPFirmware
		{
			get { return _updateDSPFirmware; }
		}

		public bool IsUpgradingFirmware
		{
			get
			{
				return _isUpgradingFirmware;
			}
			// Raises IsUpgradingFirmwareChanged on every assignment, even when the value is
			// unchanged.
			private set
			{
				_isUpgradingFirmware = value;
				OnIsUpgradingFirmwareChanged();
			}
		}

		public event EventHandler<FlagChangedEventArgs> IsUpgradingFirmwareChanged;
		public event EventHandler<ProgressUpdateEventArgs> ProgressUpdated;
		public event EventHandler ErrorOccurred;

		/// <summary>
		/// Throws if an upgrade is running, resets the session state, sends the start command,
		/// blocks the caller for 5 s, starts the timeout and signals the worker. The returned task
		/// is already finished and does not follow the upgrade, so callers learn the outcome from
		/// IsUpgradingFirmwareChanged and Error.
		/// </summary>
		public Task StartFirmwareUpdateAsync()
		{
			if (IsUpgradingFirmware)
			{
				throw new InvalidOperationException("Firmware Upgrade is already in progress.");
			}
			// A later run on the same package starts again from the first session.
			m_enNextFirmwareMsgToSend = UpdateDSPFirmware ? enFirmwareMessageID.COMMAND_DSP_RESET : enFirmwareMessageID.COMMAND_SEND_APP_CRC;
			m_enFirmwareUpdateInProgress = enCurrentFirmwareUpdate.None;
			m_nNextFirmwareChunkToSend = 0;
			m_bDspUpgradeCompleted = false;
			m_bFinalisedFirmwareUpgrade = false;
			// Must be set before the worker is signalled, because the worker sends only while this
			// flag is true.
			IsUpgradingFirmware = true;
			Error = null;
			_connection.SendStartFirmwareUpdateCommand();
			Thread.Sleep(5000);
			m_tFirmwareTimeout.Start(_firmwareTimeout);
			m_evFirmwareUpgrade.Set();
			return Task.Factory.StartNew(() => { });
		}

		/// <summary>
		/// Sends one message, records it in m_enLastFirmwareMsgSent so ParseFirmwareMessage can
		/// match the echo, and sets the next message.
		/// </summary>
		private void SendFirmwareUpdate(enFirmwareMessageID enCommand)
		{
			switch (enCommand)
			{
				case enFirmwareMessageID.COMMAND_READ_BOOT_INFO:// 0x81
					_connection.SendFirmwareUpdateCommand(enFirmwareMessageID.COMMAND_READ_BOOT_INFO, m_nFirmwareMessageDelay);
					m_enLastFirmwareMsgSent = enFirmwareMessageID.COMMAND_READ_BOOT_INFO;
					// After a timeout the start command reopens the interrupted session from its
					// first message; otherwise the first enabled session begins.
					if (m_bFirmwareTimedOut)
					{
						m_bFirmwareTimedOut = false;
						if (m_enFirmwareUpdateInProgress == enCurrentFirmwareUpdate.DSP)
						{
							m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_DSP_RESET;
						}
						else if (m_enFirmwareUpdateInProgress == enCurrentFirmwareUpdate.Micro_App)
						{
							m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_SEND_APP_CRC;
						}
					}
					else
					{
						if (UpdateDSPFirmware)
						{
							m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_DSP_RESET;
						}
						else if (UpdateMicroAppFirmware)
						{
							m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_SEND_APP_CRC;
						}
					}

					break;

				case enFirmwareMessageID.COMMAND_SEND_APP_CRC:// 0x84
					// Opening the micro session resets the chunk index and recomputes the progress
					// range.
					m_nNextFirmwareChunkToSend = 0;
					m_enFirmwareUpdateInProgress = enCurrentFirmwareUpdate.Micro_App;
					SetUpProgressBar(m_enFirmwareUpdateInProgress);
					byte[] CRC = new byte[2] { App.MicroAppCrcHiByte, App.MicroAppCrcLoByte };
					_connection.SendFirmwareUpdateData(enFirmwareMessageID.COMMAND_SEND_APP_CRC, CRC, true);
					m_enLastFirmwareMsgSent = enFirmwareMessageID.COMMAND_SEND_APP_CRC;
					m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_ERASE_ALL_APP_FLASH;
					break;

				case enFirmwareMessageID.COMMAND_ERASE_ALL_APP_FLASH:// 0x82
					_connection.SendFirmwareUpdateCommand(enFirmwareMessageID.COMMAND_ERASE_ALL_APP_FLASH, m_nFirmwareMessageDelay);
					m_enLastFirmwareMsgSent = enFirmwareMessageID.COMMAND_ERASE_ALL_APP_FLASH;
					m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_PROGRAM_FLASH;
					break;

				case enFirmwareMessageID.COMMAND_PROGRAM_FLASH:// 0x85
					int nNumMsgs = MicroImageConverter.GetFirmwareDataPackets().Count;
					// Progress is offset by the DSP packet count so the bar continues past the DSP
					// session. Example: 40 DSP and 60 micro packets, chunk 10 gives 50 of 100.
					OnProgressUpdated(m_nNextFirmwareChunkToSend + (UpdateDSPFirmware ? DspImageConverter.GetFirmwareDataPackets().Count : 0));
					_connection.SendFirmwareUpdateData(enFirmwareMessageID.COMMAND_PROGRAM_FLASH, MicroImageConverter.GetFirmwareDataPackets()[m_nNextFirmwareChunkToSend], true);
					m_enLastFirmwareMsgSent = enFirmwareMessageID.COMMAND_PROGRAM_FLASH;
					m_nNextFirmwareChunkToSend++;
					// Example: with 60 packets, sending index 59 raises the index to 60, so VERIFY
					// comes next.
					if (nNumMsgs <= m_nNextFirmwareChunkToSend)
					{
						m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_VERIFY;
					}
					break;

				case enFirmwareMessageID.COMMAND_VERIFY:// 0x86
					_connection.SendFirmwareUpdateCommand(enFirmwareMessageID.COMMAND_VERIFY, m_nFirmwareMessageDelay);
					m_enLastFirmwareMsgSent = enFirmwareMessageID.COMMAND_VERIFY;
					m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_JMP_TO_APP;
					break;

				case enFirmwareMessageID.COMMAND_JMP_TO_APP:// 0x87
					// The flag is cleared before the jump is sent, so the worker skips the timer
					// restart and sends nothing more, and the next message is reset for a later
					// run.
					m_bFinalisedFirmwareUpgrade = true;
					m_enLastFirmwareMsgSent = enFirmwareMessageID.COMMAND_JMP_TO_APP;
					m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_SEND_APP_CRC;
					m_nNextFirmwareChunkToSend = 0;
					IsUpgradingFirmware = false;
					_connection.SendFirmwareUpdateCommand(enFirmwareMessageID.COMMAND_JMP_TO_APP, m_nFirmwareMessageDelay);
					break;

				case enFirmwareMessageID.COMMAND_DSP_RESET:// 0x8d
					// Once the upgrade is finalised a queued DSP reset sends nothing.
					if (m_bFinalisedFirmwareUpgrade)
					{
						break;
					}
					m_enFirmwareUpdateInProgress = enCurrentFirmwareUpdate.DSP;
					_connection.SendFirmwareUpdateCommand(enFirmwareMessageID.COMMAND_DSP_RESET, m_nFirmwareMessageDelay);
					m_enLastFirmwareMsgSent = enFirmwareMessageID.COMMAND_DSP_RESET;
					// DSP_RESET is sent twice: before programming it leads to ENTER_PROGRAMMING,
					// and after DSP_RESPONSE it leads to the micro session, or to the jump when
					// the micro session is off.
					if (m_bDspUpgradeCompleted)
					{
						if (UpdateMicroAppFirmware)
						{
							m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_SEND_APP_CRC;
						}
						else
						{
							m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_JMP_TO_APP;
						}
					}
					else
					{
						m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_DSP_ENTER_PROGRAMMING;
					}
					break;

				case enFirmwareMessageID.COMMAND_DSP_ENTER_PROGRAMMING:// 0x8a
					Thread.Sleep(3000);
					m_bFinalisedFirmwareUpgrade = false;
					m_nNextFirmwareChunkToSend = 0;
					m_enFirmwareUpdateInProgress = enCurrentFirmwareUpdate.DSP;
					SetUpProgressBar(m_enFirmwareUpdateInProgress);
					// Ten bytes from App settings in order: two CRC bytes, four length bytes, four
					// programming-job bytes.
					byte[] CRC_LenProg = new byte[]
					{
						App.DspCrcHiByte, App.DspCrcLoByte,
						App.DspLengthByte0, App.DspLengthByte1, App.DspLengthByte2, App.DspLengthByte3,
						App.DspProgrammingJobByte0, App.DspProgrammingJobByte1, App.DspProgrammingJobByte2, App.DspProgrammingJobByte3
					};
					_connection.SendFirmwareUpdateData(enFirmwareMessageID.COMMAND_DSP_ENTER_PROGRAMMING, CRC_LenProg, true);
					m_enLastFirmwareMsgSent = enFirmwareMessageID.COMMAND_DSP_ENTER_PROGRAMMING;
					m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_DSP_FILE_CHUNK;
					break;

				case enFirmwareMessageID.COMMAND_DSP_FILE_CHUNK:// 0x8b
					if (m_nNextFirmwareChunkToSend == 0) //dsp programmer needs a long delay after the OpenDspDownloadOk to set itself up
					{
						Thread.Sleep(5000);
					}
					int nNumDspMsgs = DspImageConverter.GetFirmwareDataPackets().Count;
					OnProgressUpdated(m_nNextFirmwareChunkToSend);
					_connection.SendFirmwareUpdateData(enFirmwareMessageID.COMMAND_DSP_FILE_CHUNK, DspImageConverter.GetFirmwareDataPackets()[m_nNextFirmwareChunkToSend], false);
					m_enLastFirmwareMsgSent = enFirmwareMessageID.COMMAND_DSP_FILE_CHUNK;
					m_nNextFirmwareChunkToSend++;
					// After the last chunk the DSP session ends with DSP_RESPONSE.
					if (nNumDspMsgs <= m_nNextFirmwareChunkToSend)
					{
						m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_DSP_RESPONSE;
					}
					break;

				case enFirmwareMessageID.COMMAND_DSP_RESPONSE:// 0x8c
					Thread.Sleep(5000);
					_connection.SendFirmwareUpdateCommand(enFirmwareMessageID.COMMAND_DSP_RESPONSE, m_nFirmwareMessageDelay);
					m_enLastFirmwareMsgSent = enFirmwareMessageID.COMMAND_DSP_RESPONSE;
					m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_DSP_RESET;
					// Marks the DSP image as sent so the next DSP_RESET moves on instead of
					// reprogramming.
					m_bDspUpgradeCompleted = true;
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Byte 0 is read as both the message ID and the error state, and CRC checks read bytes 4
		/// and 5, so a reply shorter than six bytes throws.
		/// </summary>
		public Task ParseFirmwareMessage(byte[] message)
		{
			bool bFirmwareUpdateSegmentError = false;
			m_enLastFirmwareMsgReceived = (enFirmwareMessageID)message[0];

			m_enFirmwareErrorState = (enFirmwareErrorStates)message[0];
			if (IsUpgradingFirmware)
			{
				// While upgrading, the echo of the start command stops the timeout. It advances the
				// worker only when the worker itself resent the command after a timeout, to reopen
				// the segment that was in progress.
				if (m_enLastFirmwareMsgReceived == enFirmwareMessageID.COMMAND_READ_BOOT_INFO)
				{
					Deployment.Current.Dispatcher.BeginInvoke(() => m_tFirmwareTimeout.Stop());
					if (m_enLastFirmwareMsgSent == enFirmwareMessageID.COMMAND_READ_BOOT_INFO && m_enFirmwareUpdateInProgress != enCurrentFirmwareUpdate.None)
					{
						m_evFirmwareUpgrade.Set();
					}
					return Task.Factory.StartNew(() => { });
				}
			}

			// Replies that do not echo the last message sent are ignored and the timer keeps
			// running, so a lost reply ends in a timeout retry.
			if (m_enLastFirmwareMsgReceived == m_enLastFirmwareMsgSent)
			{
				// App.StartingUp lets an echo of the start command begin an upgrade before one is
				// running.
				if (IsUpgradingFirmware || App.StartingUp)
				{
					Deployment.Current.Dispatcher.BeginInvoke(() => m_tFirmwareTimeout.Stop());
					if (m_enFirmwareUpdateInProgress == enCurrentFirmwareUpdate.DSP)
					{
						bFirmwareUpdateSegmentError = false;
						// DSP_RESPONSE is checked by byte 5 alone, and every other DSP echo except
						// ENTER_PROGRAMMING must carry the DSP CRC-OK bytes.
						if (m_enLastFirmwareMsgReceived == enFirmwareMessageID.COMMAND_DSP_RESPONSE)
						{
							if (message[5] != 7)
							{
								bFirmwareUpdateSegmentError = true;
							}
						}
						else if (m_enLastFirmwareMsgReceived != enFirmwareMessageID.COMMAND_DSP_ENTER_PROGRAMMING)
						{
							if ((message[4] != App.DspCrcOkHiByte) || (message[5] != App.DspCrcOkLoByte))
							{
								bFirmwareUpdateSegmentError = true;
							}
						}

						// A DSP failure costs one try, lengthens the delay and restarts the DSP
						// session from reset; at zero tries the dispatcher shows the error, sets
						// Error and restores the counters. Example: with 3 tries the third failure
						// reaches 0.
						if (bFirmwareUpdateSegmentError)
						{
							m_nFirmwareTries--;
							m_nFirmwareMessageDelay++;
							if (m_nFirmwareTries <= 0)
							{
								Deployment.Current.Dispatcher.BeginInvoke(() =>
								{
									m_tFirmwareTimeout.Stop();
									new MessageWindow("An error has occurred whilst attempting to update the amplifier firmware.\r\nPlease ensure that the USB cable is connected and the amplifier is switched on.\r\n\r\n" + m_enFirmwareErrorState.GetDescription(), "Firmware Update Error", MessageBoxButton.OK);
									Error = new Exception();
									IsUpgradingFirmware = false;
									m_nFirmwareTries = App.FirmwareUpgradeTotalTries;
									m_nFirmwareMessageDelay = App.FirmwareUpgradeMessageDelayMs;
								});
							}
							m_bDspUpgradeCompleted = false;
							m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_DSP_RESET;
						}
					}
					else
					{
						if (m_enLastFirmwareMsgReceived == enFirmwareMessageID.COMMAND_READ_BOOT_INFO)
						{
							// An echo of the start command while idle starts the upgrade, which
							// signals the worker itself.
							if (!IsUpgradingFirmware)
							{
								// The start signals the worker itself.
								return StartFirmwareUpdateAsync();
							}
						}
						else if (m_enLastFirmwareMsgReceived == enFirmwareMessageID.COMMAND_VERIFY)
						{
							if ((message[4] != App.MicroCrcOkHiByte) || (message[5] != App.MicroCrcOkLoByte))
							{
								m_nFirmwareTries--;
								m_nFirmwareMessageDelay++;
								if (m_nFirmwareTries <= 0)
								{
									Deployment.Current.Dispatcher.BeginInvoke(() =>
									{
										m_tFirmwareTimeout.Stop();
										new MessageWindow("An error has occurred whilst attempting to update the amplifier firmware.\r\nPlease ensure that the USB cable is connected and the amplifier is switched on.\r\n\r\n" + m_enFirmwareErrorState.GetDescription(), "Firmware Update Error", MessageBoxButton.OK);
										Error = new Exception();
										IsUpgradingFirmware = false;
										m_nFirmwareTries = App.FirmwareUpgradeTotalTries;
										m_nFirmwareMessageDelay = App.FirmwareUpgradeMessageDelayMs;
									});
								}
								// A verify failure restarts the micro session from the CRC
								// message, so the flash is erased and written again.
								m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_SEND_APP_CRC;
							}
						}
					}
					// Any matching echo while upgrading or starting up releases the worker for the
					// next message.
					m_evFirmwareUpgrade.Set();
				}
			}
			return Task.Factory.StartNew(() => { });
		}

		/// <summary>
		/// Loops forever on the worker thread. After each send except the jump, it restarts the
		/// timeout on the dispatcher, so each message gets a full timeout period.
		/// </summary>
		private void FirmwareUpgrade_DoWork(object sender, DoWorkEventArgs e)
		{
			while (true)
			{
				// One message is sent per signal. The event resets as the worker wakes, so a reply
				// that arrives while the message is still being sent signals the next one.
				m_evFirmwareUpgrade.WaitOne();
				if (IsUpgradingFirmware)
				{
					SendFirmwareUpdate(m_enNextFirmwareMsgToSend);

					if (m_enLastFirmwareMsgSent != enFirmwareMessageID.COMMAND_JMP_TO_APP)
					{
						Deployment.Current.Dispatcher.BeginInvoke(() =>
						{
							m_tFirmwareTimeout.Stop();
							m_tFirmwareTimeout.Start(_firmwareTimeout);
						});
					}
				}
			}
		}

		private void FirmwareTimeout_Tick(object sender)
		{
			// Stopped first so the periodic timer does not fire again while this retry is handled.
			m_tFirmwareTimeout.Stop();
			if (IsUpgradingFirmware)
			{
				m_nFirmwareTries--;
				m_bFirmwareTimedOut = true;
				if (m_nFirmwareTries > 0)
				{
					m_nFirmwareMessageDelay++;
					// Once a session has begun, a timeout resends the start command, and its echo
					// reopens the session. Before any session begins a timeout fails the upgrade
					// at once with the timer error state.
					if (m_enFirmwareUpdateInProgress != enCurrentFirmwareUpdate.None)
					{
						m_enNextFirmwareMsgToSend = enFirmwareMessageID.COMMAND_READ_BOOT_INFO;
					}
					else
					{
						m_enFirmwareErrorState = enFirmwareErrorStates.eSystemTimerTimedOut;
						Error = new Exception();
						IsUpgradingFirmware = false;
						Deployment.Current.Dispatcher.BeginInvoke(() => new MessageWindow("An error has occurred whilst attempting to update the amplifier firmware.\r\nPlease ensure that the USB cable is connected and the amplifier is switched on.\r\n\r\n" + m_enFirmwareErrorState.GetDescription(), "Firmware Update Error", MessageBoxButton.OK));
						m_nFirmwareTries = App.FirmwareUpgradeTotalTries;
						m_nFirmwareMessageDelay = App.FirmwareUpgradeMessageDelayMs;

						return;
					}
					m_evFirmwareUpgrade.Set();
				}
				else
				{
					// Tries exhausted: the error is shown and the counters return to the App
					// settings. Example: with 3 tries the third timeout lands here.
					Error = new Exception();
					IsUpgradingFirmware = false;
					Deployment.Current.Dispatcher.BeginInvoke(() => new MessageWindow("An error has occurred whilst attempting to update the amplifier firmware.\r\nPlease ensure that the USB cable is connected and the amplifier is switched on.\r\n\r\n" + m_enFirmwareErrorState.GetDescription(), "Firmware Update Error", MessageBoxButton.OK));
					m_nFirmwareTries = App.FirmwareUpgradeTotalTries;
					m_nFirmwareMessageDelay = App.FirmwareUpgradeMessageDelayMs;
				}
			}
		}

		/// <summary>
		/// Sets the total to the packets of all enabled sessions and starts the micro session where
		/// the DSP session ended. Example: 40 DSP and 60 micro packets give 0 of 100 for DSP and 40
		/// of 100 for micro.
		/// </summary>
		private void SetUpProgressBar(enCurrentFirmwareUpdate enCurrentlyUpdating)
		{
			int nNumofPackets = 0;
			int nNumOfPacketsFlashed = 0;

			switch (enCurrentlyUpdating)
			{
				case enCurrentFirmwareUpdate.DSP:
					if (UpdateDSPFirmware)
					{
						nNumofPackets += DspImageConverter.GetFirmwareDataPackets().Count;
					}
					if (UpdateMicroAppFirmware)
					{
						nNumofPackets += MicroImageConverter.GetFirmwareDataPackets().Count;
					}
					break;

				case enCurrentFirmwareUpdate.Micro_App:
					if (UpdateDSPFirmware)
					{
						nNumofPackets += DspImageConverter.GetFirmwareDataPackets().Count;
						nNumOfPacketsFlashed += nNumofPackets;
					}
					if (UpdateMicroAppFirmware)
					{
						nNumofPackets += MicroImageConverter.GetFirmwareDataPackets().Count;
					}
					break;

				default:
					break;
			}

			// Integer division, e.g. 100 packets give 5.
			App.FirmwareUpgradeProgressStartVal = nNumofPackets / 20;
			_progressMax = nNumofPackets;
			OnProgressUpdated(nNumOfPacketsFlashed);
		}

		protected virtual void OnProgressUpdated(int newProgressValue)
		{
			_progressValue = newProgressValue;
			if (ProgressUpdated != null)
			{
				// Multiplies before dividing so integer division keeps whole percents, e.g. 1 of 3
				// gives 33.
				int percentage = (_progressValue * 100) / _progressMax;
				ProgressUpdated(this, new ProgressUpdateEventArgs { Value = percentage });
			}
		}

		protected virtual void OnIsUpgradingFirmwareChanged()
		{
			if(IsUpgradingFirmwareChanged != null)
			{
				IsUpgradingFirmwareChanged(this, new FlagChangedEventArgs { Value = IsUpgradingFirmware });
			}
		}
	}
}
