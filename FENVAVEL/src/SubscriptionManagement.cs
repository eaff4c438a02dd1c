/* SubscriptionManagement.cs
 *
 * Subscription Management can Allocate, Remove, Disable and Enable dect subscriptions.
 * At the same time Subscription Management remains up-to-date with the current state of the 
 * Dect Subscriptions.  
 * By design, each state change is made persistent immediately. 
*/
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Text;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Resources;
using System.Data;


namespace FENVAVEL
{
	/// <summary>
	/// Drives DECT subscriptions through allocate, enable, disable, remove, import and export. Most
	/// operations send a request to a Subscription and then block on the shared change event until
	/// the observed status reaches the target or a 5-second wait passes without any change. Whether
	/// prepare mode is on decides the DECT system id, the limits and how new numbers are created.
	/// </summary>
	public class SubscriptionManagement : IDisposable
	{
		public const string DefaultPrefixPrepareNumber = "#*#";

		/// <summary>
		/// Highest sequence number handed out for prepare numbers. The counter wraps to 0 after it,
		/// and the duplicate search gives up after this many retries.
		/// </summary>
		private const int LastSequenceNumberPrepareSubscription = 9999999;
		/// <summary>
		/// Maximum accepted length of the configured prepare prefix.
		/// </summary>
		private const int LengthPrefixPrepareNumber = 3;
		/// <summary>
		/// Maximum digit count ParseNumber accepts. It also serves as the radix passed to
		/// Convert.ToInt64, which is therefore base 10.
		/// </summary>
		private const int MaxLengthSubscription = 10;
		/// <summary>
		/// Subscription cap per DECT system. It also stands in for the licence counts while in
		/// prepare mode.
		/// </summary>
		private const int MaxSubsPerDectSystem = 6000;

		#region  Attribute declaration
		/// <summary>
		/// Subscriptions chosen by SetExportSubscriptions for ExportSubsFile. Entries can be null
		/// when a number was not found.
		/// </summary>
		ArrayList exportSubscriptions = new ArrayList();

		private Diag diag;
		/// <summary>
		/// Set by OnChanges whenever the collection reports a row change. WaitForChanges blocks on
		/// it, and as an auto-reset event each signal releases one wait.
		/// </summary>
		private AutoResetEvent isChanged;
		private bool isInPrepareMode = false;

		private string prefixPrepareSubscription = null;

		/// <summary>
		/// Next sequence number for generated prepare numbers, advanced by
		/// GetSequenceNumberPrepareSubscription.
		/// </summary>
		private int sequenceNumberPrepareSubscription = 0;

		/// <summary>
		/// Format arguments paired with statusText. Both are written together under lock(this).
		/// </summary>
		private object[] statusParameters;
		private string statusText;
		private SubscriptionCollection subscriptionCollection;
		#endregion

		#region  Constructor(s)
		public SubscriptionManagement()
		{
			// Diag is taken first so the constructor trace can be written.
			diag = Global.GetDiag();
			diag.Trace(1, "SubscriptionManagement.SubscriptionManagement");
			subscriptionCollection = SubscriptionCollection.Instance();

			statusText = String.Empty;
			// Starts unsignaled, so the first WaitForChanges only returns early after a real
			// change arrives.
			isChanged = new AutoResetEvent(false);
			// Subscribes to collection changes. Without this, every wait loop in the class would
			// run into its 5-second timeout.
			subscriptionCollection.NotifyMe(OnChanges);
		}
		#endregion

		#region  Property(ies)

		public AutoResetEvent GetChangesEvent
		{
			get { return isChanged; }
		}

		/// <summary>
		/// Returns 1 in normal mode and 2 in prepare mode. Counts, creation and limits are all
		/// scoped by this id.
		/// </summary>
		public int GetCurrentDectSystemId
		{
			get
			{
				if(isInPrepareMode == false)
				{
					return 1;
				}
				return 2; //ids are unique so in this context index = id
			}
		}

		public string GetPark
		{
			get
			{
				// A new DectManagement is built on every read, so the park reflects the system
				// selected by the current mode.
				DectManagement dm = new DectManagement(false);
				return dm.GetPark(GetCurrentDectSystemId);
			}
		}
		#endregion

		#region  Public Methods

		/// <summary>
		/// Builds a DataView RowFilter over the Number column. Quotes are doubled so the input
		/// cannot end the literal. With no numfrom and no numto the result is empty, meaning no
		/// filter.
		/// </summary>
		public static string GetSubscriptionViewFilter(string numfrom, string numto, int filterOption)
		{
			if(String.IsNullOrEmpty(numfrom) && String.IsNullOrEmpty(numto))
				return String.Empty;

			string viewFilter = String.Empty;
			string prefixFrom, prefixTo, postfixFrom, postfixTo;
			int widthFrom;
			int widthTo;
			long numberFrom;
			long numberTo;

			// A single value gives an exact match (option 0) or a prefix match (option 1). For
			// example, option 1 with "12" gives "Number LIKE '12%'". Any other option returns an
			// empty filter.
			if(numto.Length == 0)
			{
				switch(filterOption)
				{
					case 0:
						viewFilter = "Number ='" + numfrom.Replace("'", "''") + "'";
						break;

					case 1:
						// In a LIKE pattern '*' is a wildcard, so it is bracketed to match a
						// literal star.
						viewFilter = "Number LIKE '" + numfrom.Replace("'", "''").Replace("*", "[*]") + "%'";
						break;
				}
				return viewFilter;
			}
			else
			{
				numberTo = SubscriptionManagement.ParseNumber(numto, out prefixTo, out postfixTo, out widthTo);
				numberFrom = SubscriptionManagement.ParseNumber(numfrom, out prefixFrom, out postfixFrom, out widthFrom);
				// Both ends must share prefix, postfix and digit width, and the start must be
				// nonzero and not above the end. For example, "A10" to "B20" throws.
				if(prefixFrom.Equals(prefixTo, StringComparison.InvariantCulture) == false
					|| postfixFrom.Equals(postfixTo, StringComparison.InvariantCulture) == false
					|| widthTo != widthFrom || numberFrom == 0 || numberFrom > numberTo)
				{
					throw new ArgumentException("Please specify a valid number range");
				}
				else
				{
					// String comparison plus an equal length behaves like a numeric range. For
					// example, "100" to "199" gives Number >='100' and Number <= '199' AND
					// LEN(Number) = '3', which excludes "1000".
					viewFilter = "Number >='" + numfrom.Replace("'", "''") + "' and Number <= '" + numto.Replace("'", "''") + "' AND LEN(Number) = '" + numfrom.Length + "'";
				}
			}
			return viewFilter;
		}

		public static void RetrieveSubscriptionsPerfData()
		{
			// Performance data is always read from DECT system 1, whatever the mode.
			IPEndPoint dectIPEndPoint = DectSystemCollection.Instance().GetDectSystem(1).GetIPEndPoint();
			SubscriptionPerfData spd = new SubscriptionPerfData();
			spd.Retrieve(dectIPEndPoint);
		}

		/// <summary>
		/// Two passes. The first creates any missing numbers without saving each one and then saves
		/// once. The second looks each number up again and sets its name only when the name is not
		/// empty. Errors from AllocateRange, such as an invalid number or reaching capacity,
		/// propagate to the caller.
		/// </summary>
		public void AddNumberNameFromList(Dictionary<string, string> data)
		{
			if(data.Count > 0)
			{
				string name = string.Empty;
				Subscription subscription = null;
				foreach(string number in data.Keys)
				{
					if(subscriptionCollection.GetSubscription(number) == null)
					{
						AllocateRange(number, number, false);
					}
				}
				Data.Instance().Save();

				foreach(string number in data.Keys)
				{
					subscription = subscriptionCollection.GetSubscription(number);
					if(subscription != null)
					{
						name = data[number];
						if(String.IsNullOrEmpty(name) == false)
							subscription.Update(number, name, false);
					}
				}
				Data.Instance().Save();
			}
		}

		/// <summary>
		/// Public overload that always saves once the range has been created.
		/// </summary>
		public long AllocateRange(string from, string to)
		{
			return AllocateRange(from, to, true);
		}

		/// <summary>
		/// Clear requests are sent without waiting for their results. A single save follows.
		/// Returns true if at least one prepared subscription was found.
		/// </summary>
		public bool ClearAllPreparedSubscriptions()
		{
			bool foundSomething = false;

			ArrayList preparedSubscriptions = subscriptionCollection.GetPreparedSubscriptions();

			Result.ResultDelegate resultHandler;
			foreach(Subscription preparedSubscription in preparedSubscriptions)
			{
				resultHandler = OnClear;
				preparedSubscription.Clear(resultHandler);
				foundSomething = true;
			}
			Data.Instance().Save();
			return foundSomething;
		}

		public int CountMaxLicences()
		{
			// In prepare mode no DECT licence applies, so the internal capacity is reported
			// instead.
			if(isInPrepareMode == true)
			{
				return MaxSubsPerDectSystem; // set it to maximum of internal database
			}

			DectManagement dm = new DectManagement(false);
			return dm.GetNumLicences();
		}

		public int CountMaxMultiSite()
		{
			if(isInPrepareMode == true)
			{
				return MaxSubsPerDectSystem;  // set it to maximum of internal database
			}

			DectManagement dm = new DectManagement(false);
			return dm.GetNumMultiSiteLicences();
		}

		public int CountStatus(Subscription.Status status)
		{
			return subscriptionCollection.CountStatus(status, GetCurrentDectSystemId);
		}

		public int CountTotal()
		{
			return subscriptionCollection.CountTotal(GetCurrentDectSystemId);
		}

		public int CountUsedLicences()
		{
			return subscriptionCollection.CountUsedLicences(GetCurrentDectSystemId);
		}

		public int CountUsedMultiSiteLicences()
		{
			return subscriptionCollection.CountUsedMultiSiteLicences(GetCurrentDectSystemId);
		}

		/// <summary>
		/// Deletes subscription from DB
		/// </summary>
		public bool DeleteNumber(string number, bool save)
		{
			Subscription subscription = subscriptionCollection.GetSubscription(number);
			if(subscription == null)
			{
				SetStatusText("Number does not exist (anymore)");
				return false;
			}

			if(subscription.IsFree() == false)
			{
				SetStatusText("Only Free numbers can be Deleted");
				return false;
			}

			SetStatusText(String.Empty);

			subscription.Delete();

			if(save)
			{
				Data.Instance().Save();	// make persistent immediately
			}

			WaitForChanges(5000);	// wait until data is flushed from observer
			return true;
		}

		/// <summary>
		/// Accepts only Subscribed numbers. Success is judged by the subscription becoming Free,
		/// not by the Disable reply. A 5-second gap with no change returns false without setting a
		/// status text.
		/// </summary>
		public bool Disable(string number)
		{
			Subscription subscription = subscriptionCollection.GetSubscription(number);
			if(subscription == null)
			{
				SetStatusText("Number does not exist (anymore)");
				return false;
			}

			if(subscription.IsSubscribed() == false)
			{
				SetStatusText("Only Subscribed numbers can be Disabled");
				return false;
			}

			SetStatusText(String.Empty);

			Result.ResultDelegate resultHandler = OnDisable;
			subscription.Disable(resultHandler);

			// Each change signal releases one pass, after which the status is checked again,
			// because the event can fire for unrelated rows.
			do
			{
				if(WaitForChanges(5000) == false)
				{
					return false; // wait until disabled or for a timeout event
				}

			} while(subscription.IsFree() == false);
			return true;
		}


		#region IDisposable Members

		/// <summary>
		/// Only suppresses finalization. No resources are released here.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// A Free number is first allocated. When an observed change shows it allocated with
		/// required status ENABLED, Enable is sent. The loop ends once the subscription reports
		/// enabled, or returns false after a 5-second gap with no change.
		/// </summary>
		public bool Enable(string number)
		{
			Subscription subscription = subscriptionCollection.GetSubscription(number);
			if(subscription == null)
			{
				SetStatusText("Number does not exist (anymore)");
				return false;
			}

			if(subscription.IsFree() == false)
			{
				SetStatusText("Only Free numbers can be Enabled");
				return false;
			}

			// AreAllLicencesUsed sets its own status text, so none is set here.
			if(AreAllLicencesUsed() == true)
			{
				return false;
			}

			SetStatusText(String.Empty);

			Result.ResultDelegate resultHandler = OnAllocate;
			subscription.Allocate(resultHandler, isInPrepareMode);

			do
			{
				if(WaitForChanges(5000) == false)
				{
					return false; // wait until enabled or for a timeout event
				}

				// Checked on every change notification, so the enable request follows allocation
				// as soon as the observer reports it.
				if(subscription.IsAllocated() == true
					&& subscription.GetRequiredStatus() == Subscription.Status.ENABLED)
				{
					resultHandler = OnEnable;
					subscription.Enable(resultHandler);
				}

			} while(subscription.IsEnabled() == false);

			return true;
		}

		/// <summary>
		/// Same flow as Enable, but the single-site and multi-site licence checks must both pass,
		/// and EnableMultiSite is sent once allocation completes.
		/// </summary>
		public bool EnableMultiSite(string number)
		{
			Subscription subscription = subscriptionCollection.GetSubscription(number);
			if(subscription == null)
			{
				SetStatusText("Number does not exist (anymore)");
				return false;
			}

			if(subscription.IsFree() == false)
			{
				SetStatusText("Only Free numbers can be Enabled");
				return false;
			}

			if(AreAllLicencesUsed() == true)
			{
				return false;
			}

			if(AreAllMultiSiteLicencesUsed() == true)
			{
				return false;
			}

			SetStatusText(String.Empty);

			Result.ResultDelegate resultHandler = OnAllocate;
			subscription.Allocate(resultHandler, isInPrepareMode);

			do
			{
				if(WaitForChanges(5000) == false)
				{
					return false; // wait until enabled or for a timeout event
				}

				if(subscription.IsAllocated() == true
					&& subscription.GetRequiredStatus() == Subscription.Status.ENABLED)
				{
					resultHandler = OnEnable;
					subscription.EnableMultiSite(resultHandler);
				}

			} while(subscription.IsEnabled() == false);

			return true;
		}

		/// <summary>
		/// Writes the Subscribed prepared subscriptions, using their prepare numbers, to an export
		/// file. Board and circuit positions come from appSettings, defaulting to board 1 and 32
		/// circuits per board.
		/// </summary>
		public void Export(string fileName)
		{
			diag.Trace(1, "SubscriptionManagement.Export");

			string tempString = ConfigurationManager.AppSettings["exportFirstBoard"];
			int exportBoard = (tempString == null) ? 1 : Convert.ToInt32(tempString, CultureInfo.InvariantCulture);

			int decrement = 1;

			tempString = ConfigurationManager.AppSettings["exportCircuitsPerBoard"];
			int exportCircuitsPerBoard = (tempString == null) ? 32 : Convert.ToInt32(tempString, CultureInfo.InvariantCulture);

			ExportFile exportFile = new ExportFile();
			ArrayList subscriptions = subscriptionCollection.GetPreparedSubscriptions();
			String park;
			foreach(Subscription subscription in subscriptions)
			{
				if(subscription.IsSubscribed())
				{
					park = subscription.GetPark().ToUpper(CultureInfo.InvariantCulture);
					if(park.Length == 0)
					{
						// An empty park falls back to the DECT system PARI in upper-case hex.
						park = Convert.ToString((long)subscription.GetDectSystem().GetPari(), 16).ToUpper(CultureInfo.InvariantCulture);
					}
					exportFile.AddSubscription(subscription.GetPrepNumber(),
						GeneralFunctions.CalcIPUI(subscription.GetPrepNumber(), subscription.GetDectSystem().GetPari()),
						park,
						subscription.GetUak(), exportBoard,
						decrement);

				}
				// The position advances for every prepared subscription, subscribed or not, so
				// each entry's slot is fixed by list order. With 32 circuits per board, the 33rd
				// entry lands on the next board, circuit 1.
				decrement++;
				if(decrement > exportCircuitsPerBoard)
				{
					decrement = 1;
					exportBoard++;
				}
			}

			exportFile.Save(fileName);
		}

		/// <summary>
		/// Like Export, but iterates the list chosen by SetExportSubscriptions and uses real
		/// numbers. When remove is true, a Remove request is sent right after each entry is added,
		/// without waiting for its result.
		/// </summary>
		public void ExportSubsFile(string fileName, bool remove)
		{
			diag.Trace(1, "SubscriptionManagement.ExportSubsFile");

			string tempString = ConfigurationManager.AppSettings["exportFirstBoard"];
			int exportBoard = (tempString == null) ? 1 : Convert.ToInt32(tempString, CultureInfo.InvariantCulture);

			int decrement = 1;

			tempString = ConfigurationManager.AppSettings["exportCircuitsPerBoard"];
			int exportCircuitsPerBoard = (tempString == null) ? 32 : Convert.ToInt32(tempString, CultureInfo.InvariantCulture);

			ExportFile exportFile = new ExportFile();

			foreach(Subscription subscription in exportSubscriptions)
			{
				if(subscription != null && subscription.IsSubscribed())
				{
					string park = subscription.GetPark().ToUpper(CultureInfo.InvariantCulture);
					if(park.Length == 0)
					{
						park = Convert.ToString((long)subscription.GetDectSystem().GetPari(), 16)
							.ToUpper(CultureInfo.InvariantCulture);
					}

					exportFile.AddSubscription(subscription.GetNumber(),
						GeneralFunctions.CalcIPUI(subscription.GetNumber(), subscription.GetDectSystem().GetPari()),
						park,
						subscription.GetUak(), exportBoard,
						decrement);

					if(remove)
					{
						Result.ResultDelegate resultHandler = OnRemove;
						subscription.Remove(resultHandler);
					}
				}
				// Null or non-subscribed entries still take a circuit slot, as in Export.
				decrement++;
				if(decrement > exportCircuitsPerBoard)
				{
					decrement = 1;
					exportBoard++;
				}
			}
			exportFile.Save(fileName);
		}

		/// <summary>
		/// Reads the stored park as hex. Any failure, such as an unknown number, an empty park or
		/// non-hex text, yields 0.
		/// </summary>
		public uint GetParkFromSubscription(string number)
		{
			try
			{
				// for prepared subscription: imported from file
				return Convert.ToUInt32(subscriptionCollection.GetSubscription(number).GetPark(), 16);
			}
			catch
			{
				return 0;
			}
		}

		public Subscription GetSubscription(string number)
		{
			return subscriptionCollection.GetSubscription(number);
		}

		public string GetTranslatedStatusText(ResourceManager rm)
		{
			// A status text held by Data takes precedence. The local text and its parameters are
			// used only when that one is empty.
			var strStatusText = Data.Instance().GetStatusText();
			lock(this)
			{
				if(strStatusText.Length == 0)
					strStatusText = statusText;
				var sStatusText = Translation.Translate(rm, strStatusText, statusParameters);
				return sStatusText;
			}
		}

		/// <summary>
		/// Picks the licence check from how park and IPUI relate to the system PARI, then allocates
		/// and copies the imported subscription. Licence and validity failures throw before the
		/// try. Failures during allocation are only logged, and a 5-second gap without change
		/// returns silently.
		/// </summary>
		public void Import(string number)
		{
			// Note: Data.Instance().LicenseRequired == false should suspend all user interface checks
			Subscription subscription = subscriptionCollection.GetSubscription(number);
			if(subscription == null)
			{
				throw new ArgumentException("Number does not exist (anymore)");
			}
			// Park equal to the PARI and an IPUI derived from that PARI counts as primary and
			// needs one single-site licence. An equal park with any other IPUI is rejected.
			if(subscription.GetPark().Equals(Convert.ToString(subscription.GetDectSystem().GetPari(), 16),
				StringComparison.InvariantCultureIgnoreCase))
			{
				if(subscription.GetIpui().Equals(GeneralFunctions.CalcIPUI(subscription.GetNumber(), subscription.GetDectSystem().GetPari()),
					StringComparison.InvariantCultureIgnoreCase))//primary standard
				{
					if(AreAllLicencesUsed() == true)
					{
						throw new ArgumentException("All available licences are already occupied");
					}
				}
				else
				{
					throw new ArgumentException("INVALID DECT system for import");
				}
			}
			else if(subscription.GetIpui().Equals(GeneralFunctions.CalcIPUI(subscription.GetNumber(), subscription.GetDectSystem().GetPari()),
				StringComparison.InvariantCultureIgnoreCase))//secondary standard (not possible for multisite)
			{
				if(AreAllLicencesUsed() == true || AreAllMultiSiteLicencesUsed() == true)
				{
					throw new ArgumentException("All available licences (single site and/or multi site) are already occupied");
				}
			}
			else//any multisite licence
			{
				if(AreAllMultiSiteLicencesUsed() == true)
				{
					throw new ArgumentException("All available multi site licences are already occupied");
				}
			}

			SetStatusText(String.Empty);

			try
			{
				Result.ResultDelegate resultHandler = OnAllocate;
				subscription.AllocateImportedSubscription(resultHandler);

				do
				{
					if(WaitForChanges(5000) == false)
					{
						return; // wait until subscribed or a timeout event
					}

					// Once allocation is observed and the import status is still required, Copy is
					// sent. The loop then waits for Subscribed.
					if(subscription.IsAllocated() == true
						&& subscription.GetRequiredStatus() == Subscription.Status.SUBSCRIBED_BY_IMPORT)
					{
						resultHandler = OnSubscribe;
						subscription.Copy(resultHandler);
					}

				} while(subscription.IsSubscribed() == false);
			}
			catch(Exception ex)
			{
				diag.Exception(ex);
			}
		}

		/// <summary>
		/// Every row's column 2 must parse as hex and equal system 1's PARI or SARI. A mismatch
		/// throws and stops the rest of the file, leaving earlier rows already imported. Each row
		/// is created, filled, saved and then imported.
		/// </summary>
		public void ImportFile(String fileName)
		{
			String number = string.Empty;
			DataSet data;

			diag.Trace(1, "SubscriptionManagement.Import");

			ExportFile exportFile = new ExportFile();

			exportFile.Load(fileName);

			data = exportFile.GetData();

			uint pari = DectSystemCollection.Instance().GetDectSystem(1).GetPari();
			uint sari = DectSystemCollection.Instance().GetDectSystem(1).GetSari();

			foreach(DataRow subscription in data.Tables["Subs"].Rows)
			{
				uint ipuiPari = Convert.ToUInt32((string)subscription[2], 16);//since IPUI may have PARI or SARI, we have to check both
				if(ipuiPari != pari && ipuiPari != sari)
				{
					throw new ArgumentException("PARI in import file does not match the PARI or SARI of the current Dect System.");
				}
				number = subscription[0].ToString();
				//allocate the numbers first
				AllocateRange(number, number);
				try
				{
					// Columns in use are: 0 number, 1 IPUI, 2 park, 4 IPEI, 5 UAK and 9 PP type.
					SetSubscription(number, string.Empty, subscription[5].ToString(), subscription[4].ToString(), subscription[1].ToString(),
						subscription[2].ToString(), Convert.ToInt32(subscription[9], CultureInfo.InvariantCulture),
						Subscription.Status.SUBSCRIBED_BY_IMPORT);
					//updates the subscription list..
					Data.Instance().Save();
					Import(number);
				}
				catch(InvalidOperationException ex)
				{
					diag.Event(String.Format(CultureInfo.InvariantCulture, "{0} dnr = {1}", ex.Message, number));
				}
			}
		}

		/// <summary>
		/// Registered with the collection in the constructor. Every row change wakes one pending
		/// WaitForChanges.
		/// </summary>
		public void OnChanges(object sender, DataRowChangeEventArgs e)
		{
			SetChanged();
		}

		public void Refresh()
		{
			subscriptionCollection.Refresh();
		}

		public void RefreshSubscribed()
		{
			subscriptionCollection.RefreshSubscribed();
		}

		/// <summary>
		/// Sends Remove whatever the current state, and succeeds when the subscription becomes
		/// Free.
		/// </summary>
		public bool Remove(string number)
		{
			Subscription subscription = subscriptionCollection.GetSubscription(number);
			if(subscription == null)
			{
				SetStatusText("Number does not exist (anymore)");
				return false;
			}

			SetStatusText(String.Empty);

			Result.ResultDelegate resultHandler = OnRemove;
			subscription.Remove(resultHandler);

			do
			{
				if(WaitForChanges(5000) == false)
				{
					return false; // wait until free or for a timeout event
				}
			} while(subscription.IsFree() == false);
			return true;
		}

		public void ResetChanged()
		{
			isChanged.Reset();
		}

		public void SetChanged()
		{
			isChanged.Set();
		}

		/// <summary>
		/// Replaces the export selection. Numbers not found are added as null and skipped later by
		/// ExportSubsFile.
		/// </summary>
		public void SetExportSubscriptions(Array subList)
		{
			exportSubscriptions.Clear();
			foreach(string number in subList)
			{
				exportSubscriptions.Add(GetSubscription(number));
			}
		}


		/// <summary>
		/// Changes which DECT system id is used, whether new numbers get prepare numbers, the
		/// reported licence maxima and whether licence checks run.
		/// </summary>
		public void SetPrepareMode(bool prepareMode)
		{
			isInPrepareMode = prepareMode;
		}

		/// <summary>
		/// Locked so that text and parameters are always read as a matching pair by
		/// GetTranslatedStatusText.
		/// </summary>
		public void SetStatusText(string text, params object[] parameters)
		{
			lock(this)
			{
				statusText = text;
				statusParameters = parameters;
			}
		}

		/// <summary>
		/// Throws for numbers with characters other than digits, '*' or '#', or for unknown
		/// numbers.
		/// </summary>
		public void SetSubscriptionAfterSynchronize(string number)
		{
			if(SubscriptionManagement.ValidateNumber(number) == false)
			{
				throw new ArgumentException("Please specify a valid number");
			}

			Subscription subscription = subscriptionCollection.GetSubscription(number);
			if(subscription == null)
			{
				throw new ArgumentException("Number does not exist (anymore)");
			}
			else
			{
				subscription.SetAfterSynchronize();
			}
		}

		/// <summary>
		/// Validates first, then updates number and comment, then applies an RPN change and a PIN
		/// change in turn, waiting for each to be observed. Empty values pass every validator
		/// because their loops see no characters. Any exception becomes the status text and returns
		/// false.
		/// </summary>
		public bool Update(string number, string newNumber, string newComment, string oldRpn, string newRpn, string oldPin, string newPin)
		{
			try
			{
				if(SubscriptionManagement.ValidateNumber(newNumber) == false)
				{
					SetStatusText("Please specify a valid number");
					return false;
				}
				if(SubscriptionManagement.ValidateRpn(newRpn) == false)
				{
					SetStatusText("Please specify a valid RPN");
					return false;
				}
				if(SubscriptionManagement.ValidatePin(newPin) == false)
				{
					SetStatusText("Please specify a valid PIN");
					return false;
				}

				SetStatusText(String.Empty);



				Subscription subscription = subscriptionCollection.GetSubscription(number);
				if(subscription == null)
				{
					SetStatusText("Number does not exist (anymore)");
					return false;
				}

				bool ok = true;
				if(isInPrepareMode)
				{
					// In prepare mode a prepare number may be reused only when no subscription has
					// it or it is this subscription's own.
					if(subscriptionCollection.CountPrepNumber(newNumber) == 0
						|| subscription.GetPrepNumber().Equals(newNumber, StringComparison.InvariantCulture))
					{
						ok = subscription.UpdatePrepNumber(newNumber, newComment);
					}
					else
					{
						SetStatusText("Number already exists");
						ok = false;
					}
				}
				else
				{
					ok = subscription.Update(newNumber, newComment);
				}



				// - RPN change
				Result.ResultDelegate resultHandler;
				// The RPN change is refused while an earlier change is still pending. Otherwise
				// the loop waits until the observed RPN equals the new one.
				if(newRpn != oldRpn)
				{
					diag.Trace(1, " SubscriptionManagement.Update oldRPN: " + oldRpn + " newRPN: " + newRpn);
					resultHandler = OnChangeSubsRpn;
					if(subscription.IsChangingSubsRPN() == true)
					{
						SetStatusText("Changing subscription's RPN is not allowed while the previous change is not completed");
						return false;
					}
					else
					{
						subscription.ChangeSubsRPN(resultHandler, newRpn);
						while(subscription.GetSubsRPN() != newRpn)
						{
							if(WaitForChanges(5000) == false)
							{
								return false; // wait until updated or for a timeout event
							}
						}
					}
				}

				// - PIN change
				if(newPin.Equals(oldPin, StringComparison.InvariantCulture) == false)
				{
					diag.Trace(1, " SubscriptionManagement.Update PIN changed");
					resultHandler = OnChangePIN;
					if(subscription.IsChangingPIN() == true)
					{
						SetStatusText("Changing subscription's PIN is not allowed while the previous change is not completed");
						return false;
					}
					else
					{
						subscription.ChangePIN(resultHandler, newPin);
						while(subscription.GetPIN().Equals(newPin, StringComparison.InvariantCulture) == false)
						{
							if(WaitForChanges(5000) == false)
							{
								return false; // wait until updated or for a timeout event
							}
						}
					}
				}

				// The number update's result is returned only if the RPN and PIN steps did not
				// return early.
				WaitForChanges(5000);		// wait until data is flushed from observer
				return ok;
			}
			catch(Exception ex)
			{
				diag.Exception(ex);
				SetStatusText(ex.Message);
				return false;
			}
		}
		#endregion Public Methods

		/// <summary>
		/// Expands a range into individual numbers. For example, "A010" to "A012" parses to prefix
		/// "A", width 3 and values 10..12, and creates A010, A011 and A012, returning 3. An empty
		/// end means a single number.
		/// </summary>
		private long AllocateRange(string numfrom, string numto, bool save)
		{
			if(numto.Length == 0)
			{
				numto = numfrom;
			}

			string prefixFrom, prefixTo, postfixFrom, postfixTo;
			int widthFrom;
			int widthTo;
			long numberFrom;
			long numberTo;

			numberTo = SubscriptionManagement.ParseNumber(numto, out prefixTo, out postfixTo, out widthTo);
			numberFrom = SubscriptionManagement.ParseNumber(numfrom, out prefixFrom, out postfixFrom, out widthFrom);
			if(prefixFrom.Equals(prefixTo, StringComparison.InvariantCulture) == false
				|| postfixFrom.Equals(postfixTo, StringComparison.InvariantCulture) == false
				|| widthTo != widthFrom || numberFrom == 0 || numberFrom > numberTo)
			{
				throw new ArgumentException("Please specify a valid number range");
			}

			// Requests larger than 1000 numbers return -1 before anything is created.
			if(numberTo - numberFrom + 1 > 1000)
			{
				// --- Too many subscriptions requested
				return -1;
			}

			string format = new string('0', widthFrom);
			string eNumber = string.Empty;
			for(long aNumber = numberFrom; aNumber <= numberTo; aNumber++)
			{
				// Checked before each number, so hitting the 6000 cap saves the numbers already
				// created and then throws.
				if(IsMaxCapacityUsed())
				{
					Data.Instance().Save();
					throw new ArgumentException("Not all numbers were added to the list, because the maximum capacity has been reached");
				}
				eNumber = prefixFrom + aNumber.ToString(format, CultureInfo.InvariantCulture) + postfixFrom;

				// In prepare mode the number is stored next to a generated prepare number under
				// system id 2.
				if(isInPrepareMode)
				{
					string prepNumber = GetNumberForPrepSubscription();
					subscriptionCollection.CreatePrepareSubscription(prepNumber, eNumber, GetCurrentDectSystemId);
				}
				else
				{
					subscriptionCollection.CreateSubscription(eNumber, GetCurrentDectSystemId);
				}
			}

			if(save)
			{
				Data.Instance().Save();	// make persistent immediately
			}

			return numberTo - numberFrom + 1;
		}

		/// <summary>
		/// Splits input into a leading non-digit prefix, the first run of digits, and a postfix
		/// that takes everything after it, digits included. For example, "A12B3" gives prefix "A",
		/// value 12, width 2 and postfix "B3". No digits, or more than 10, returns 0, which callers
		/// treat as invalid.
		/// </summary>
		private static long ParseNumber(string input, out string prefix, out string postfix, out int width)
		{
			StringBuilder numberBuilder = new StringBuilder();
			StringBuilder postfixBuilder = new StringBuilder();
			StringBuilder prefixBuilder = new StringBuilder();

			foreach(char c in input)
			{
				if(c < '0' || c > '9')
				{
					if(numberBuilder.Length == 0)
					{
						prefixBuilder.Append(c);
					}
					else
					{
						postfixBuilder.Append(c);
					}
				}
				else
				{
					if(postfixBuilder.Length == 0)
					{
						numberBuilder.Append(c);
					}
					else
					{
						postfixBuilder.Append(c);
					}
				}
			}
			prefix = prefixBuilder.ToString();
			postfix = postfixBuilder.ToString();
			width = numberBuilder.Length;
			if(width > 0 && width <= MaxLengthSubscription)
			{
				return Convert.ToInt64(numberBuilder.ToString(), MaxLengthSubscription);
			}
			else
				return 0;
		}

		/// <summary>
		/// Allows digits, '*' and '#'. An empty string passes.
		/// </summary>
		private static bool ValidateNumber(string number)
		{
			foreach(char c in number)
			{
				if((c < '0' || c > '9') && c != '*' && c != '#')
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Digits only. An empty string passes.
		/// </summary>
		private static bool ValidatePin(string pinCode)
		{
			foreach(char c in pinCode)
			{
				if(c < '0' || c > '9')
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Hex digits only, in either case. An empty string passes.
		/// </summary>
		private static bool ValidateRpn(string rpn)
		{
			foreach(char c in rpn)
			{
				if((c < '0' || c > '9')
					&& (c < 'a' || c > 'f')
					&& (c < 'A' || c > 'F'))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true, with a status text, when the licence is invalid or the used count has
		/// reached the licensed count. Without a licence requirement, or in prepare mode, it
		/// returns false.
		/// </summary>
		private bool AreAllLicencesUsed()
		{
			if(Data.Instance().LicenseRequired == true)
			{
				if(isInPrepareMode == true)
				{
					return false; // license check is done again in Enable method
				}

				DectManagement dm = new DectManagement(false);
				if(dm.CheckLicence() == false)
				{
					SetStatusText("Invalid Licence information");
					return true;
				}

				if(CountUsedLicences() >= dm.GetNumLicences())
				{
					SetStatusText("All available licences are already occupied");
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same as AreAllLicencesUsed, but against the multi-site licence count.
		/// </summary>
		private bool AreAllMultiSiteLicencesUsed()
		{
			if(Data.Instance().LicenseRequired == true)
			{
				if(isInPrepareMode == true)
				{
					return false; // license check is done again in Enable method
				}

				DectManagement dm = new DectManagement(false);
				if(dm.CheckLicence() == false)
				{
					SetStatusText("Invalid Licence information");
					return true;
				}

				if(CountUsedMultiSiteLicences() >= dm.GetNumMultiSiteLicences())
				{
					SetStatusText("All available multi-site licences are already occupied");
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds prefix plus a sequence number padded to at least five digits. For example, "#*#"
		/// and 42 give "#*#00042". Taken numbers are skipped, and more than 9999999 retries throws.
		/// </summary>
		private string GetNumberForPrepSubscription()
		{
			string numberForPrepareSubscription;
			int iteration = 0;
			numberForPrepareSubscription = GetPrefixPrepareSubscription()
				+ this.GetSequenceNumberPrepareSubscription().ToString("D5", CultureInfo.InvariantCulture);

			// ensure there are no duplicates
			while(subscriptionCollection.GetSubscription(numberForPrepareSubscription) != null)
			{
				iteration++;
				if(iteration > LastSequenceNumberPrepareSubscription)
				{
					throw new ArgumentException("No free number available for prepare subscription");
				}
				numberForPrepareSubscription = GetPrefixPrepareSubscription()
					+ this.GetSequenceNumberPrepareSubscription().ToString("D5", CultureInfo.InvariantCulture);
			}

			return numberForPrepareSubscription;
		}

		/// <summary>
		/// A value that is empty, longer than 3 characters or holds characters other than digits,
		/// '*' or '#' is logged and returned as empty.
		/// </summary>
		private string GetPrefixForPrepareSubscriptionFromAppSettings()
		{
			string item = ConfigurationManager.AppSettings["preparePrefix"];

			if(String.IsNullOrEmpty(item) || item.Length > LengthPrefixPrepareNumber
				|| SubscriptionManagement.ValidateNumber(item) == false)
			{
				diag.Exception("web.config contains invalid value for preparePrefix:" + item);
				return string.Empty;
			}

			return item;
		}

		/// <summary>
		/// The first result, even an empty one, is cached, so the setting is read and logged only
		/// once per instance.
		/// </summary>
		private string GetPrefixPrepareSubscription()
		{
			if(prefixPrepareSubscription == null)
			{
				this.prefixPrepareSubscription = this.GetPrefixForPrepareSubscriptionFromAppSettings();
			}

			// use default '#*#' (reserved prefix) if there is no valid value configured in web.config
			return (prefixPrepareSubscription.Length <= 0) ? DefaultPrefixPrepareNumber : prefixPrepareSubscription;
		}

		/// <summary>
		/// Returns the current value, then advances it, wrapping from 9999999 back to 0.
		/// </summary>
		private int GetSequenceNumberPrepareSubscription()
		{
			int tempSeqNumber = this.sequenceNumberPrepareSubscription;
			if(sequenceNumberPrepareSubscription < LastSequenceNumberPrepareSubscription)
			{
				this.sequenceNumberPrepareSubscription++;
			}
			else
			{
				this.sequenceNumberPrepareSubscription = 0;
			}

			return tempSeqNumber;
		}

		/// <summary>
		/// Counts only the current mode's DECT system.
		/// </summary>
		private bool IsMaxCapacityUsed()
		{
			return CountTotal() >= SubscriptionManagement.MaxSubsPerDectSystem;
		}

		/// <summary>
		/// Only a DENIED reply sets a status text. Waiting callers still end on status changes or
		/// timeout.
		/// </summary>
		private void OnAllocate(ProtocolMessage message)
		{
			if(message.GetResponseData().GetResult() == Result.Values.DENIED)
			{
				SetStatusText("Allocate failed ");
			}
		}

		private void OnChangePIN(ProtocolMessage message)
		{
		}

		/// <summary>
		/// Any result other than OK is reported with the message memento and the result code.
		/// </summary>
		private void OnChangeSubsRpn(ProtocolMessage message)
		{
			Result.Values rc = message.GetResponseData().GetResult();
			if(rc != Result.Values.OK)
			{
				SetStatusText("Changing subscription's RPN {0} {1}", message.GetMemento(), rc);
			}
			diag.Trace(1, " SubscriptionManagement.OnChangeSubsRPN Result" + rc.ToString());
		}

		private void OnClear(ProtocolMessage message)
		{
		}

		private void OnDisable(ProtocolMessage message)
		{
		}

		private void OnEnable(ProtocolMessage message)
		{
		}

		private void OnRemove(ProtocolMessage message)
		{
		}

		private void OnSubscribe(ProtocolMessage message)
		{
		}

		/// <summary>
		/// Fills device data into an existing Unknown or Free subscription. The not-Free case
		/// throws InvalidOperationException, unlike the argument errors, so ImportFile can skip
		/// just that row.
		/// </summary>
		private void SetSubscription(string number, string comment, string uak, string ipei, string ipui, string park, int ppType,
			Subscription.Status status)
		{
			if(SubscriptionManagement.ValidateNumber(number) == false)
			{
				throw new ArgumentException("Please specify a valid number");
			}

			Subscription subscription = subscriptionCollection.GetSubscription(number);
			if(subscription == null)
			{
				throw new ArgumentException("Number does not exist (anymore)");
			}

			if(subscription.IsUnknown() == false && subscription.IsFree() == false)
			{
				throw new InvalidOperationException("Only Free numbers can be Set");
			}

			subscription.Set(uak, ipei, ipui, park, ppType, status, comment);

			WaitForChanges(5000);	// wait until status change is flushed from observer
		}

		/// <summary>
		/// True when a change was signalled within the time limit, false on timeout. Each
		/// successful wait consumes one signal.
		/// </summary>
		private bool WaitForChanges(int milliSeconds)
		{
			WaitHandle[] waitHandles = new WaitHandle[] { GetChangesEvent };
			return (WaitHandle.WaitAny(waitHandles, milliSeconds, false) != WaitHandle.WaitTimeout);
		}
	}
}
