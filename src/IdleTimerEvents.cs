/*
 * Delegate types for the timer's events, each taking the sender and plain EventArgs.
 */
using System;

namespace DalraRio
{
	public delegate void TickEventHandler(object sender, System.EventArgs e);
	public delegate void IdleEventHandler(object sender, System.EventArgs e);
	public delegate void StoppedEventHandler(object sender, System.EventArgs e);
    public delegate void ResumeEventHandler(object sender, System.EventArgs e);
}
