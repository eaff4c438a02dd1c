/*
 * Wraps one row of the radio table and keeps it in step with the DECT system that the row points
 * to. The read accessors return row fields, and a null channel count reads as 0. Each request
 * method builds a ProtocolMessage aimed at the system's IP end point and hands it a result
 * delegate. The On... handlers take the response, copy any differing values into the row and call
 * Data.Instance().Save() only when something changed. The branch office address is derived from
 * the IP address by matching it against the configured subnets.
 */
using System;
using System.Data;
using System.Collections;
using System.Net;

// Class Radio gives handle to a radio in Data.
namespace FENVAVEL
{
	public class Radio
	{
		/// <summary>
		/// The row is held by reference, so writes land in the shared data set and every Radio
		/// built over the same row sees them.
		/// </summary>
		private DectDataSet.RadioRow radioRow;
		private Diag m_Diag;
		
		public Radio(DectDataSet.RadioRow radioRow)
		{
			this.radioRow=radioRow;
			m_Diag = Global.GetDiag();

		}

		/// <summary>
		/// After a successful OnChangeRPN this returns the new RPN; RadioManagement.Update polls it
		/// to detect that the change is complete.
		/// </summary>
		public int GetRPN()
		{
			return radioRow.RPN;
		}

		public int GetNofChannels()
		{
			// A null count is reported as 0, so callers can compare it with a wanted count without
			// a null check.
			if(this.radioRow.IsNofChannelsNull())
			{
				return 0;
			}
			else
			{
				return this.radioRow.NofChannels;
			}
		}
		
		public bool GetRequiredStatus()
		{
			return this.radioRow.RequiredStatus;
		}

		public bool GetStatus()
		{
			return this.radioRow.Status;
		}

		public DectSystem GetDectSystem()
		{
			return DectSystemCollection.Instance().GetDectSystem(radioRow.DectSystemID);
		}

		public string Comment 
		{
			get {return radioRow.Comment;}
		}

		public string IPAddressAsString
		{
			get {return radioRow.IPAddress;}
		}
		
		/// <summary>
		/// Each field is written only when it differs, so a poll where nothing changed writes
		/// nothing and logs nothing.
		/// </summary>
		public void UpdateStatus(bool requiredStatus, bool actualStatus)
		{
			if(this.radioRow.RequiredStatus != requiredStatus)
			{
				this.radioRow.RequiredStatus = requiredStatus;
			}

			if(this.radioRow.Status != actualStatus)
			{
				// Changed into a Trace for PDT log: No need to contaminate FENVAVEL.log with
				// this normal, rather uninteresting event. 
				m_Diag.Trace(0, "Radio.UpdateStatus, RPN:" + this.radioRow.RPN + ", From:" + this.radioRow.Status  + ", To:" + actualStatus);
				this.radioRow.Status = actualStatus;
			}
		}

		public void Refresh()
		{
			// OnRefresh is passed to the message as its result delegate and does the actual row
			// update from the reply.
			Result.ResultDelegate resultDelegate = new Result.ResultDelegate(OnRefresh);
			
			ProtocolMessage message = new ProtocolMessage(resultDelegate, this.GetDectSystem().GetIPEndPoint());
			message.GetRadio(this.GetRPN());
		}

		public void OnRefresh(ProtocolMessage message)
		{
			try
			{
				// Any result other than Success leaves the row untouched. The outer try sends any
				// exception to diagnostics, and in that case nothing is saved.
				if(message.GetResponseData().GetResult() == Result.Values.Success)
				{
					bool dataChanged = false;

					// A null stored IP always counts as a change; otherwise the comparison ignores
					// case.
					if(this.radioRow.IsIPAddressNull() || !this.radioRow.IPAddress.Equals(message.GetResponseData().GetIPAddress(), StringComparison.InvariantCultureIgnoreCase))
					{
						// The IP is written before it is parsed. If parsing it or a subnet throws,
						// the new IP stays in the row but dataChanged is not set, so it is saved
						// only if a later field also changes.
						try
						{
							this.radioRow.IPAddress = message.GetResponseData().GetIPAddress();

							// Update BO Address
							ArrayList subnets = BOAdm.Instance().GetSubnets;

							System.Net.IPAddress radioAddress = System.Net.IPAddress.Parse(this.radioRow.IPAddress);
							
							// The first matching subnet wins. If it already equals BOAddress the
							// loop stops without a write, and if no subnet matches, the old
							// BOAddress is kept.
							foreach(Subnet subnet in subnets)
							{
								if(IsAddressOnBranchOffice(radioAddress, System.Net.IPAddress.Parse(subnet.SubnetIP),System.Net.IPAddress.Parse(subnet.SubnetMask)))
								{
									if(!this.radioRow.IsBOAddressNull() && this.radioRow.BOAddress.Equals(subnet.SubnetIP, StringComparison.InvariantCultureIgnoreCase))
										break;

									this.radioRow.BOAddress = subnet.SubnetIP;

									break;
								}
							}

							// Reached whenever the IP changed, whether or not the branch office
							// address changed.
							dataChanged = true;
						}
						catch(Exception exc) {m_Diag.Exception(exc);}
					}

					if(!this.radioRow.MACAddress.Equals(message.GetResponseData().GetMACAddress(), StringComparison.InvariantCultureIgnoreCase))
					{
						this.radioRow.MACAddress = message.GetResponseData().GetMACAddress();
						dataChanged = true;
					}

					if(!this.radioRow.PackageID.Equals(message.GetResponseData().GetRadioPackageId(), StringComparison.InvariantCultureIgnoreCase))
					{
						this.radioRow.PackageID = message.GetResponseData().GetRadioPackageId();
						dataChanged = true;
					}

					// A null count always counts as a change, so the first successful reply fills
					// it in.
					if(this.radioRow.IsNofChannelsNull() || this.radioRow.NofChannels != message.GetResponseData().GetRadioLinePartChannels())
					{
						this.radioRow.NofChannels = message.GetResponseData().GetRadioLinePartChannels();
						dataChanged = true;
					}

					if(this.radioRow.IsNofHandsetsNull() || this.radioRow.NofHandsets != message.GetResponseData().GetRadioSubscriptions())
					{
						this.radioRow.NofHandsets = message.GetResponseData().GetRadioSubscriptions();
						dataChanged = true;
					}
					
					if(dataChanged)
					{
						// Changed into Trace for PDT log: No need to contaminate FENVAVEL.log with
						// this normal, rather uninteresting event. 
						m_Diag.Trace(0, "Radio.OnRefresh, data changed, RPN:" + this.radioRow.RPN +
							", Result:" + message.GetResponseData().GetResult() +
							", IPAddress:" + message.GetResponseData().GetIPAddress() +
							", MACAddress:" + message.GetResponseData().GetMACAddress()+
							", NofChannels:" + message.GetResponseData().GetRadioLinePartChannels()+
							", NofHandsets:" + message.GetResponseData().GetRadioSubscriptions()+
							", PackageID:" + message.GetResponseData().GetRadioPackageId());
	
						// One save covers all of the fields changed above.
						Data.Instance().Save();
					}

				}

			}
			catch(Exception exc) {m_Diag.Exception(exc);}

		}

		public static bool IsAddressOnBranchOffice(System.Net.IPAddress address, System.Net.IPAddress boAddress, System.Net.IPAddress boNetMask)
		{
			byte[] radioAddress = address.GetAddressBytes(); 
			byte[] boNetworkMask =  boNetMask.GetAddressBytes();
			byte[] result = new byte[radioAddress.Length];

			for(int i = 0 ; i<result.Length; i++)
			{
				result[i]= (byte)(radioAddress[i] & boNetworkMask[i]);
			}

			string sAdr = String.Empty;

			for(int i=0;i<result.Length;i++)
			{
				sAdr += result[i] + ".";
			}

			// The substring drops the trailing dot left by the loop.
			System.Net.IPAddress shouldBeTheBoAddress = System.Net.IPAddress.Parse(sAdr.Substring(0,sAdr.Length-1));

			return boAddress.Equals(shouldBeTheBoAddress);
		}


		/// <summary>
		/// Uses the same subnet match as OnRefresh, but only for a non-empty stored IP. Here
		/// dataChanged is set only when BOAddress is actually rewritten, and any parse exception is
		/// logged with nothing saved.
		/// </summary>
		public void RefreshBOAddress()
		{
			ArrayList subnets = BOAdm.Instance().GetSubnets;

			bool dataChanged = false;

			if(!this.radioRow.IsIPAddressNull() && this.radioRow.IPAddress.Length > 0)
			{
				try
				{

					System.Net.IPAddress radioAddress = System.Net.IPAddress.Parse(this.radioRow.IPAddress);

					// Update BO Address
					foreach(Subnet subnet in subnets)
					{
						if(IsAddressOnBranchOffice(radioAddress, System.Net.IPAddress.Parse(subnet.SubnetIP),System.Net.IPAddress.Parse(subnet.SubnetMask)))
						{
							if(!this.radioRow.IsBOAddressNull() && this.radioRow.BOAddress.Equals(subnet.SubnetIP, StringComparison.InvariantCultureIgnoreCase))
								break;

							this.radioRow.BOAddress = subnet.SubnetIP;
							dataChanged = true;

							break;
						}
					}

					if(dataChanged)
					{
						// Changed into a Trace for PDT log: No need to contaminate FENVAVEL.log with
						// this normal, rather uninteresting event. 
						m_Diag.Trace(0, "Radio.RefreshBOAddress, data changed, RPN:" + this.radioRow.RPN +
							", IPAddress: " + this.radioRow.IPAddress + ", BOAddress: " + this.radioRow.BOAddress);	

						Data.Instance().Save();
					}
				}
				catch(Exception exc) {m_Diag.Exception(exc);}
			}
		}
		
		/// <summary>
		/// The string != compares values, so an identical comment causes no write and no save. The
		/// method always returns true.
		/// </summary>
		public bool ChangeComment(string newComment)
		{
			if(this.radioRow.Comment != newComment)
			{
				this.radioRow.Comment = newComment;
				Data.Instance().Save();
			}

			return true;
		}

		public bool ChangeNofChannels(Result.ResultDelegate resultDelegate, int newNofChannels)
		{
			// Combining delegates keeps their order, so the caller's handler runs before
			// OnChangeNofChannels updates the row.
			resultDelegate += new Result.ResultDelegate(OnChangeNofChannels);
			
			ProtocolMessage message = new ProtocolMessage(resultDelegate, this.GetDectSystem().GetIPEndPoint());
			// The memento is the RPN as two hex digits, a comma, then the count; for example, RPN
			// 26 with 4 channels gives "1A,4".
			message.SetMemento(this.GetRPN().ToString("X2") + "," + newNofChannels.ToString());
			message.ChangeNofChannels(this.GetRPN(), newNofChannels);

			return true;
		}

		public void OnChangeNofChannels(ProtocolMessage message)
		{
			string[] mementoParameters = message.GetMemento().Split(",".ToCharArray());

			// Changed into Trace for PDT log: No need to contaminate FENVAVEL.log with
			// this normal, rather uninteresting event. 
			m_Diag.Trace(0, "Radio.OnChangeNofChannels, result:" + message.GetResponseData().GetResult() +
				", RPN:" + mementoParameters[0] + ", newNofChannels:" + mementoParameters[1]);

			// The count is stored only on success, so on failure GetNofChannels keeps the old
			// value.
			if(message.GetResponseData().GetResult() == Result.Values.Success)
			{
				this.radioRow.NofChannels = Int32.Parse(mementoParameters[1]);

				Data.Instance().Save();
			}
		}
	
		/// <summary>
		/// NewRPN is seeded equal to RPN by RadioCollection. ChangeRPN sets it to the target, and
		/// OnChangeRPN either commits it or resets it, so a difference means a change is still
		/// pending.
		/// </summary>
		public bool IsChangingRPN()
		{
			return this.radioRow.NewRPN != this.GetRPN();
		}

		public bool ChangeRPN(Result.ResultDelegate resultDelegate, int newRPN)
		{
			// The target is stored before sending, so the pending state is visible at once and
			// OnChangeRPN can read the target from the row.
			this.radioRow.NewRPN = newRPN;

			resultDelegate += new Result.ResultDelegate(OnChangeRPN);
			
			ProtocolMessage message = new ProtocolMessage(resultDelegate, this.GetDectSystem().GetIPEndPoint());
			// The memento is the old RPN as three hex digits, for example 26 gives "01A".
			message.SetMemento(this.GetRPN().ToString("X3"));
			message.ChangeRPN(this.GetRPN(), newRPN);

			return true;
		}

		public void OnChangeRPN(ProtocolMessage message)
		{
			int newRPN = this.radioRow.NewRPN;

			// Changed into Trace for PDT log: No need to contaminate FENVAVEL.log with
			// this normal, rather uninteresting event. 
			m_Diag.Trace(0, "Radio.OnChangeRPN, result:" + message.GetResponseData().GetResult() +
				", oldRPN:" + this.GetRPN().ToString("X3") + ", newRPN:" + this.radioRow.NewRPN.ToString("X3"));

			if (message.GetResponseData().GetResult() == Result.Values.Success)
			{
				DectDataSet.RadioDataTable radios = Data.Instance().GetRadios();
				// FindByRPN treats RPN as the key, so another row that already holds the target
				// RPN is removed before this row takes it.
				DectDataSet.RadioRow radioRow = radios.FindByRPN(this.radioRow.NewRPN);
				if (radioRow != null)
				{
					m_Diag.Trace(0, "Preparing to delete the existing radio with RPN=" + this.radioRow.NewRPN.ToString());
					radios.RemoveRadioRow(radioRow);
					m_Diag.Trace(0, "Deleted the existing radio with RPN=" + this.radioRow.NewRPN.ToString());
				}

				m_Diag.Trace(0, "Updating existing radio: oldRPN=" + this.radioRow.RPN.ToString() + ", newRPN=" + this.radioRow.NewRPN.ToString());

				this.radioRow.RPN = this.radioRow.NewRPN;

				m_Diag.Trace(0, "Update succcesfull");
			}
			else
			{
				// On failure NewRPN is reset, which ends the pending state so IsChangingRPN is
				// false and another change can be tried.
				this.radioRow.NewRPN = this.GetRPN();
			}

			// The save runs on both paths, so either the new RPN or the reset NewRPN is stored.
			Data.Instance().Save();
		}

		public void Reboot(Result.ResultDelegate resultDelegate)
		{
			ProtocolMessage message = new ProtocolMessage(resultDelegate, this.GetDectSystem().GetIPEndPoint());
			// The memento carries the RPN as three hex digits for the caller's status text.
			message.SetMemento(this.GetRPN().ToString("X3"));
			message.RebootRadio(this.GetRPN());
		}

		public void Remove(Result.ResultDelegate resultDelegate)
		{
			// Only RequiredStatus is cleared here, and it is not saved. The row itself is deleted
			// later by RadioCollection.OnRefresh once the board reports the radio's required bit
			// as clear.
			this.radioRow.RequiredStatus = false;

			ProtocolMessage message = new ProtocolMessage(resultDelegate, this.GetDectSystem().GetIPEndPoint());
			message.SetMemento(this.GetRPN().ToString("X3"));
			message.RemoveRadio(this.GetRPN());
		}
	}
}
