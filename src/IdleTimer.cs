/*
 * Watches system-wide user inactivity by polling on the base timer's worker thread. Each tick
 * takes idle time as the smaller of the OS last-input age and the time since the last reset. It
 * raises SystemIdle once when that reaches SystemInterval, then SystemResume on the first later
 * tick below it. Enabling the timer or changing SystemInterval resets the start time, so earlier
 * inactivity is not counted.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DalraRio
{
	[ToolboxItem(true)]
	public class IdleTimer : CustomTimer
	{
		#region Native methods
		[StructLayout(LayoutKind.Sequential)]
		struct LastInputInfo
		{
			[MarshalAs(UnmanagedType.U4)]
			public Int32 cbSize;
			[MarshalAs(UnmanagedType.U4)]
			public Int32 dwTime;

			/// <summary>
			/// Computed once; cbSize must hold this value before GetLastInputInfo is called.
			/// </summary>
			public static readonly Int32 SizeOf = Marshal.SizeOf(typeof(LastInputInfo));
		}

		[DllImport("user32.dll", SetLastError=true)]
		static extern bool GetLastInputInfo(ref LastInputInfo plii);

		[DllImport("kernel32.dll",SetLastError=true)]
		static extern Int32 GetTickCount();
		#endregion

		#region Granularity member
		/// <summary>
		/// Tick period in milliseconds.
		/// </summary>
		int Precision = 10; 

		#endregion

		#region Idle interval
		volatile bool m_SystemIdleWasFired = false;
		int m_SystemInterval = 5000;
		[Description("The time interval of system-wide idle in milliseconds. When this interval of idle is expired then the OnSystemIdle event is fired.")]
		public int SystemInterval
		{
			get
			{return m_SystemInterval;}
			set
			{
				if (value != m_SystemInterval)
				{
					m_SystemInterval = value;
					// Restarting the measurement makes the new threshold count from now and lets
					// SystemIdle fire again.
					ResetSystemIdleTime();
				}
			}
		}
		

		

		DateTime m_SystemIdleStartDateTime = DateTime.Now;
		#endregion

		#region Constructors
		public IdleTimer()
		{
			
			// The base loop sleeps Interval milliseconds between ticks, so idle checks run about
			// every 10 ms.
			Interval = Precision;
		}
		public IdleTimer(int systemInterval)
		{
			
			m_SystemInterval = systemInterval;
			Interval = Precision;
		}
		public IdleTimer(System.ComponentModel.IContainer container):base(container)
		{
			Interval = Precision;
		}
				
		#endregion

		#region Set "Enabled" method
		protected override void SetEnabled(bool value)
		{
			// Only the off-to-on change resets, so setting Enabled to true while already running
			// keeps the current measurement.
			if (value && value != m_Enabled)
			{
				ResetSystemIdleTime();
			}
			
			base.SetEnabled(value);
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Both values are millisecond tick counts; in C#'s default unchecked context the
		/// subtraction stays right across wraparound, e.g. 10000 minus 7000 gives 3000 ms idle.
		/// </summary>
		public static int GetSystemIdleTime()
		{
			LastInputInfo lii;
			lii.cbSize = LastInputInfo.SizeOf;
			lii.dwTime = 0;
			
			//Get last input info
			IdleTimer.GetLastInputInfo(ref lii);
			
			//Return tick count - last input tick count
			return GetTickCount() - lii.dwTime;
		}

		public int GetRelativeSystemIdleTime()
		{
			TimeSpan deltaSystemIdleTime = DateTime.Now.Subtract(m_SystemIdleStartDateTime);
			// Example: the OS reports 8000 ms idle but the reset was 2000 ms ago, so 2000 is
			// returned.
			return Math.Min(GetSystemIdleTime(), (int)deltaSystemIdleTime.TotalMilliseconds);
		}

		public void ResetSystemIdleTime()
		{
			m_SystemIdleWasFired = false;
			m_SystemIdleStartDateTime = DateTime.Now;
		}
		#endregion 

		#region Events
        [Description("Occures when SystemInterval is expired.")]
        public event IdleEventHandler SystemIdle;
        [Description("Occures after the idle time interval is expired and the idle time counter is reset due to user intervention.")]
        public event ResumeEventHandler SystemResume;

        protected virtual void OnSystemIdle(EventArgs e)
        {
			if (SystemIdle != null)
				SystemIdle(this,e);
		}
        protected virtual void OnSystemResume(EventArgs e)
        {
			if (SystemResume != null)
				SystemResume(this,e);
		}

		#endregion 

		#region Called events

        /// <summary>
        /// Runs on the base timer's worker thread inside its lock, so both events are raised there,
        /// not on the UI thread.
        /// </summary>
        protected override void OnTick(EventArgs e)
        {
			int relSystemIdleTime = GetRelativeSystemIdleTime();

			//Check system idle time conditions
			if (m_SystemInterval > 0 &&
				m_SystemInterval <= relSystemIdleTime )
			{
				// Fires on the first tick past the threshold, however late, so it fires once per
				// idle period.
				if (!m_SystemIdleWasFired)
				{
					OnSystemIdle(e);

					m_SystemIdleWasFired = true;
				}
			}
			else if (m_SystemIdleWasFired)
			{
				m_SystemIdleWasFired = false;
				OnSystemResume(e);
			}
		}
        protected override void OnStopped(EventArgs e)
        {
            // Clearing the flag means a later enable starts without a pending SystemResume.
            this.m_SystemIdleWasFired = false;
        }

		#endregion 
	}
}
