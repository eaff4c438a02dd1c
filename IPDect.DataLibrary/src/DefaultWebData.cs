namespace IPDect.DataLibrary
{
	using System;
	using System.Diagnostics;

	/// <summary>
	/// Default web data.
	/// </summary>
	public class DefaultWebData
	{
		/// <summary>
		/// Maximum number of channels for a base station that maintains an alarm reservation.
		/// </summary>
		private int alarmChannelOcc = int.MinValue;

		/// <summary>
		/// Time after which a base station empties its alarm reservation if the number 
		/// of busy channels exceeds Alarm channel occupation.
		/// </summary>
		private int alarmChannelOccTime = int.MinValue;

		/// <summary>
		/// Sender e-mail address.
		/// </summary>
		private string alarmEmailFrom = string.Empty;

		/// <summary>
		/// Channel reservation time.
		/// </summary>
		private int alarmReactionTime = int.MinValue;

		/// <summary>
		/// Maximum size of the database.
		/// </summary>
		private int archiveMaxSize = int.MinValue;

		/// <summary>
		/// Trigger timeout value.
		/// </summary>
		private int executionTimeOut = int.MinValue;

		/// <summary>
		/// Active days for PCR.
		/// </summary>
		private bool[] pcrDays = new bool[7];

		/// <summary>
		/// Number of PCR records to keep.
		/// </summary>
		private int pcrDaysToKeep = int.MinValue;

		/// <summary>
		/// Energy PCR monitoring interval.
		/// </summary>
		private int pcrEpmInterval = int.MinValue;
	
		/// <summary>
		/// PCR start date.
		/// </summary>
		private DateTime pcrStartDate = DateTime.MinValue;

		/// <summary>
		/// PCR stop date.
		/// </summary>
		private DateTime pcrStopDate = DateTime.MinValue;

		/// <summary>
		/// User PCR monitoring interval.
		/// </summary>
		private int pcrUpmInterval = int.MinValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="DefaultWebData"/> class.
		/// </summary>
		public DefaultWebData()
		{
		}

		/// <summary>
		/// Gets or sets the alarm channel occ.
		/// </summary>
		/// <value>The alarm channel occ.</value>
		public int AlarmChannelOcc
		{
			[DebuggerStepThrough]
			get
			{
				return this.alarmChannelOcc;
			}

			[DebuggerStepThrough]
			set
			{
				this.alarmChannelOcc = value;
			}
		}

		/// <summary>
		/// Gets or sets the alarm channel occ time.
		/// </summary>
		/// <value>The alarm channel occ time.</value>
		public int AlarmChannelOccTime
		{
			[DebuggerStepThrough]
			get
			{
				return this.alarmChannelOccTime;
			}

			[DebuggerStepThrough]
			set
			{
				this.alarmChannelOccTime = value;
			}
		}

		/// <summary>
		/// Gets or sets the alarm email from.
		/// </summary>
		/// <value>The alarm email from.</value>
		public string AlarmEmailFrom
		{
			[DebuggerStepThrough]
			get
			{
				return this.alarmEmailFrom;
			}

			[DebuggerStepThrough]
			set
			{
				this.alarmEmailFrom = value;
			}
		}

		/// <summary>
		/// Gets or sets the alarm reaction time.
		/// </summary>
		/// <value>The alarm reaction time.</value>
		public int AlarmReactionTime
		{
			[DebuggerStepThrough]
			get
			{
				return this.alarmReactionTime;
			}

			[DebuggerStepThrough]
			set
			{
				this.alarmReactionTime = value;
			}
		}

		/// <summary>
		/// Gets or sets the size of the archive max.
		/// </summary>
		/// <value>The size of the archive max.</value>
		public int ArchiveMaxSize
		{
			[DebuggerStepThrough]
			get
			{
				return this.archiveMaxSize;
			}

			[DebuggerStepThrough]
			set
			{
				this.archiveMaxSize = value;
			}
		}

		/// <summary>
		/// Gets or sets the execution time out.
		/// </summary>
		/// <value>The execution time out.</value>
		public int ExecutionTimeOut
		{
			[DebuggerStepThrough]
			get
			{
				return this.executionTimeOut;
			}

			[DebuggerStepThrough]
			set
			{
				this.executionTimeOut = value;
			}
		}

		/// <summary>
		/// Gets or sets the pcr days to keep.
		/// </summary>
		/// <value>The pcr days to keep.</value>
		public int PcrDaysToKeep
		{
			[DebuggerStepThrough]
			get
			{
				return this.pcrDaysToKeep;
			}

			[DebuggerStepThrough]
			set
			{
				this.pcrDaysToKeep = value;
			}
		}

		/// <summary>
		/// Gets or sets the pcr epm interval.
		/// </summary>
		/// <value>The pcr epm interval.</value>
		public int PcrEpmInterval
		{
			[DebuggerStepThrough]
			get
			{
				return this.pcrEpmInterval;
			}

			[DebuggerStepThrough]
			set
			{
				this.pcrEpmInterval = value;
			}
		}

		/// <summary>
		/// Gets or sets the pcr start date.
		/// </summary>
		/// <value>The pcr start date.</value>
		public DateTime PcrStartDate
		{
			[DebuggerStepThrough]
			get
			{
				return this.pcrStartDate;
			}

			[DebuggerStepThrough]
			set
			{
				this.pcrStartDate = value;
			}
		}

		/// <summary>
		/// Gets or sets the pcr stop date.
		/// </summary>
		/// <value>The pcr stop date.</value>
		public DateTime PcrStopDate
		{
			[DebuggerStepThrough]
			get
			{
				return this.pcrStopDate;
			}

			[DebuggerStepThrough]
			set
			{
				this.pcrStopDate = value;
			}
		}

		/// <summary>
		/// Gets or sets the pcr upm interval.
		/// </summary>
		/// <value>The pcr upm interval.</value>
		public int PcrUpmInterval
		{
			[DebuggerStepThrough]
			get
			{
				return this.pcrUpmInterval;
			}

			[DebuggerStepThrough]
			set
			{
				this.pcrUpmInterval = value;
			}
		}

		/// <summary>
		/// Gets the pcr days.
		/// </summary>
		/// <param name="day">The day.</param>
		/// <returns>True when set, otherwise false.</returns>
		public bool PcrDays(int day)
		{
			// The day index must be from 0 to 6, or the array access throws.
			return this.pcrDays[day];
		}
	}
}
