using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace DalraRio
{

	/// <summary>
	/// Worker-thread timer: each Interval milliseconds it raises Tick on a background thread, not
	/// the UI thread, so Tick handlers must marshal to controls themselves.
	/// </summary>
	[ToolboxItem(false)]
	public class CustomTimer : Component
	{
		private Container components;
		private Thread timerThread;
		private int m_Interval = 100;
		[Description("Enables or disables the timer.")]
		public bool Enabled
		{
			get
			{return m_Enabled;}
			set
			{SetEnabled(value);}
		}
		protected bool m_Enabled;
		private bool m_Registered = true;
        protected virtual void SetEnabled(bool value)
        {
            // Only a real change starts or stops the thread, so setting Enabled twice never spawns
            // a second worker.
            if (value != m_Enabled)
            {
				m_Enabled = value;

				if (value)
				{
					DoRegistrationCheck();
					Start();
				}
				else
					Stop();
            }
        }
		protected int Interval
		{
			get{return m_Interval;}
			set {m_Interval = value;}
		}
		protected event TickEventHandler Tick;
		protected event StoppedEventHandler Stopped;

		private void DoRegistrationCheck()
		{
			if (!m_Registered)

            MessageBox.Show("DalraRio.NET - Demo version by Pelnotix Soft (www.obrimex.example)");
		}
		private static Object synchronizeVariable = "locking variable for threads";

	    public CustomTimer()
		{
			InitializeComponent();
		}
		public CustomTimer(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}
		public CustomTimer(bool enabled,int interval)
		{
			InitializeComponent();
			// Setting the field bypasses SetEnabled, so a timer constructed enabled does not run
			// until Start is called.
			m_Enabled = enabled;
			m_Interval = interval;
		}
		public CustomTimer(bool enabled)
		{
			InitializeComponent();
			m_Enabled = enabled;
		}
		public CustomTimer(int interval)
		{
			InitializeComponent();
			m_Interval = interval;
		}
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			this.Stop();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		public void Start()
		{
			// Start always creates a new thread; a loop whose thread is no longer timerThread ends
			// after its sleep, so only one loop ticks.
			m_Enabled = true;
			try
			{
				timerThread = new Thread(new ThreadStart(ThreadJob));
				timerThread.Start();
			}
			catch
			{
			}
		}

		public void Stop()
		{
			// Clearing the flag ends the loop after its current sleep; a suspended thread is
			// resumed, even while its suspension is still pending, so it can see the flag and exit.
			m_Enabled = false;
			try
			{
				if (timerThread != null && timerThread.IsAlive && (timerThread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
					timerThread.Resume();
			}
			catch
			{
			}
		}


		public void Pause()
		{
			timerThread.Suspend();
		}

		public void Resume()
		{
			timerThread.Resume();
		}

        protected virtual void OnTick(EventArgs e)
        {
			if (Tick != null)
				Tick(this,e);
		}
        protected virtual void OnStopped(EventArgs e)
        {
			if (Stopped != null)
				Stopped(this,e);
		}

		private void ThreadJob()
		{
			// The loop re-reads m_Enabled after each sleep, so stopping takes up to one Interval
			// to take effect.
			while (this.m_Enabled && timerThread == Thread.CurrentThread)
			{
				try
				{
					Thread.Sleep(m_Interval);
					if (this.m_Enabled && timerThread == Thread.CurrentThread)
					{
						// A single static lock serialises Tick across all timer instances in the
						// process.
						lock(synchronizeVariable)
						{
							this.OnTick(new EventArgs());
						}
					}
				}
				catch
				{
				}
			}
			// Raised on the worker thread once the loop exits.
			OnStopped(new EventArgs());
		}
	}
}
