/*
 * Wraps the radio collection singleton with status text and blocking operations. The constructor
 * subscribes OnChanges to row changes and deletions, and OnChanges sets an AutoResetEvent. Update
 * and Remove send their requests and then loop on WaitForChanges(5000) until the row shows the
 * wanted value. They return false after any 5-second gap with no row change. The result callbacks
 * write status text under lock(this), and GetTranslatedStatusText reads it back.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Data;

namespace FENVAVEL
{
	public class RadioManagement
	{

		private RadioCollection m_RadioCollection;
		protected string m_statusText;
		/// <summary>
		/// Each Set releases one wait and then clears itself, so one row change wakes one
		/// WaitForChanges. A Set with no waiter stays pending until the next wait.
		/// </summary>
		private AutoResetEvent m_isChanged;
		private object[] m_statusParameters;
		private bool m_rebootAllBODAPS;

		public RadioManagement()
		{
			m_RadioCollection = RadioCollection.Instance();
			m_statusText = String.Empty;
			m_statusParameters = null;

			m_isChanged = new AutoResetEvent(false);

			m_RadioCollection.NotifyMe(new DataRowChangeEventHandler(OnChanges));

			m_rebootAllBODAPS = false;
		}

		public bool RebootAllBranchOfficeDAPs
		{
			get
			{
				return m_rebootAllBODAPS;
			}
			set
			{
				m_rebootAllBODAPS = value;
			}
		}
		
		public string GetTranslatedStatusText(ResourceManager rm)
		{
			// Get status in real-time
			string rt = Data.Instance().GetStatusText();
			string txt;
			lock(this)
			{
				// A non-empty real-time text from Data takes precedence over the stored text. The
				// stored parameters are used with either text.
				if(rt.Length == 0) rt = m_statusText;
				txt = Translation.Translate(rm,rt,m_statusParameters);
			}
			return txt;
		}

		public void SetStatusText(string text, params object[] parameters)
		{
			lock(this)
			{
				// The lock keeps the text and its parameters paired for readers.
				m_statusText = text;
				m_statusParameters = parameters;
			}
		}

		public int CountTotal()
		{
			return m_RadioCollection.CountTotal();
		}

		public int CountTotal(string selectedBOText)
		{
			return m_RadioCollection.CountTotal(selectedBOText);
		}

		public int CountOperational()
		{
			return m_RadioCollection.CountOperational();
		}

		public int CountOperational(string selectedBOText)
		{
			return m_RadioCollection.CountOperational(selectedBOText);
		}

		public int CheckMaxUsed2ChannelUpgrades(int nofchannel)
		{
			return m_RadioCollection.CountUsed2ChannelUpgrades();
		}

		public int CountUsed2ChannelUpgrades()
		{
			return m_RadioCollection.CountUsed2ChannelUpgrades();
		}
		
		public void Refresh()
		{
			m_RadioCollection.Refresh();
		}

		public void OnChanges(object sender, System.Data.DataRowChangeEventArgs e)
		{
			SetChanged();
		}

		public void SetChanged()
		{
			m_isChanged.Set();
		}

		public void ResetChanged()
		{
			m_isChanged.Reset();
		}

		public AutoResetEvent GetChangesEvent()
		{
			return m_isChanged;
		}

		/// <summary>
		/// Works in order: the comment is saved at once, then the channel count changes (only when
		/// a licence is required and the count differs), then the RPN changes. A false return
		/// leaves the earlier steps applied.
		/// </summary>
		public bool Update(int oldRPN, int newRPN, string newComment, int newNofChannels)
		{
			Radio radio = m_RadioCollection.GetRadio(oldRPN);
			if(radio == null)
			{
				SetStatusText("Access Point does not exist (anymore)");
				return false;
			}

			SetStatusText(String.Empty);
			
			radio.ChangeComment(newComment);

			// The result is ignored. When the comment is unchanged nothing signals the event, so
			// this can wait the full 5 seconds.
			WaitForChanges(5000);

			if(Data.Instance().LicenseRequired && newNofChannels != radio.GetNofChannels())
			{
				//OBS: Create a Dect management but do not use plugin out status updates
				DectManagement dm = new DectManagement(false); 

				if(dm.CheckLicence())
				{
					Result.ResultDelegate myResultDelegate = new Result.ResultDelegate(OnChangeNofChannels);
					radio.ChangeNofChannels(myResultDelegate, newNofChannels);
	
					// The loop ends when Radio.OnChangeNofChannels stores the count on success. On
					// failure the count never changes, so the loop ends only on a timeout, and
					// this class's OnChangeNofChannels has already set the status text.
					while(radio.GetNofChannels() != newNofChannels)
					{
						if(!WaitForChanges(5000))
							return false;
					}
				}
				else
				{
					SetStatusText("Invalid Licence information");
					return false;
				}
			}

			if(newRPN != oldRPN)
			{
				Result.ResultDelegate myResultDelegate = new Result.ResultDelegate(OnChangeRPN);
				if(radio.IsChangingRPN())
				{
					SetStatusText("Changing RPN is not allowed while the previous change is not completed");
					return false;
				}

				radio.ChangeRPN(myResultDelegate, newRPN);
				
				// On failure, Radio.OnChangeRPN resets NewRPN and saves. The row change wakes the
				// wait, but the RPN still differs, so the loop ends only on a 5-second timeout.
				while(radio.GetRPN() != newRPN)
				{
					if(!WaitForChanges(5000))
						return false;
				}
			}

			return true;
		}

		public void OnChangeNofChannels(ProtocolMessage message)
		{
			Result.Values result = message.GetResponseData().GetResult();
			if(result != Result.Values.Success)
			{
				string[] mementoParameters = message.GetMemento().Split(",".ToCharArray());

				// The memento is parsed back, for example "1A,4" gives RPN 26 and 4 channels.
				SetStatusText("Changing number of channels for RPN {0} to {1}", Int32.Parse(mementoParameters[0], NumberStyles.HexNumber),Int32.Parse(mementoParameters[1]));
			}
		}
	
		public void OnChangeRPN(ProtocolMessage message)
		{
			Result.Values result = message.GetResponseData().GetResult();
			if(result != Result.Values.Success)
			{
				SetStatusText("Changing RPN {0} {1}", message.GetMemento(), result);
			}
		}
		
		public bool Reboot(int RPN)
		{
			Radio radio = m_RadioCollection.GetRadio(RPN);
			if(radio == null)
			{
				SetStatusText("Access Point does not exist (anymore)");
				return false;
			}

			// The flag only chooses the status text; one radio is rebooted either way.
			if(!this.RebootAllBranchOfficeDAPs)
				SetStatusText("Rebooting {0}...", RPN.ToString("X03", CultureInfo.InvariantCulture));
			else
				SetStatusText("Rebooting all...");

			Result.ResultDelegate myResultDelegate = new Result.ResultDelegate(OnReboot);
			radio.Reboot(myResultDelegate);

			return true;
		}

		public void OnReboot(ProtocolMessage message)
		{
			if(!this.RebootAllBranchOfficeDAPs)
				SetStatusText("Rebooting {0} {1}", message.GetMemento(), Result.GetResultText(message.GetResponseData().GetResult()));
			else
				SetStatusText("Rebooting all {0}",  Result.GetResultText(message.GetResponseData().GetResult()));

		}

		public void RebootAll()
		{
			SetStatusText("Rebooting all...");

			Result.ResultDelegate myResultDelegate = new Result.ResultDelegate(OnReboot);
			m_RadioCollection.RebootAll(myResultDelegate);
		}

		public void ImportRPNs()
		{
			SetStatusText("Importing file with RPNs...");

			Result.ResultDelegate myResultDelegate = new Result.ResultDelegate(OnImport);
			m_RadioCollection.ImportRPNs(myResultDelegate);
		}

		public void OnImport(ProtocolMessage message)
		{
			SetStatusText("Importing the RPNs {0}", Result.GetResultText(message.GetResponseData().GetResult()));
			Refresh();
		}
		
		public void OnRebootAll(ProtocolMessage message)
		{
			SetStatusText("Rebooting all {0}", Result.GetResultText(message.GetResponseData().GetResult()));
		}

		public bool Remove(int RPN)
		{
			Radio radio = m_RadioCollection.GetRadio(RPN);
			if(radio == null)
			{
				SetStatusText("Access Point does not exist (anymore)");
				return false;
			}

			SetStatusText(String.Empty);
			
			Result.ResultDelegate myResultDelegate = new Result.ResultDelegate(OnRemove);
			radio.Remove(myResultDelegate);

			// Each pass waits 100 ms, requests a fresh board, and then waits for a row change.
			// RadioCollection.OnRefresh deletes the row once its required bit reads as clear.
			while(m_RadioCollection.GetRadio(RPN) != null)
			{
				Thread.Sleep(100); 
				Refresh();
				if(!WaitForChanges(5000))
					return false;
			}

			return true;
		}

		public void OnRemove(ProtocolMessage message)
		{
		}

		/// <summary>
		/// Returns true when the event is signalled within the given time, which consumes the
		/// signal, and false on a timeout.
		/// </summary>
		public bool WaitForChanges(int milliSeconds)
		{
			WaitHandle[] handles = new WaitHandle[1];
			handles[0] = GetChangesEvent();

			int ret = WaitHandle.WaitAny(handles, milliSeconds, false);
			if(ret == WaitHandle.WaitTimeout)
				return false;
			
			return true;
		}

	}
}
