/*
 * Declares delegate types for a prompt that returns an int choice, for progress counts and for
 * status messages.
 */
using System.IO.Ports;
using System.Windows;


namespace BelviLia
{
    #region delegates
    public delegate int InteractionRequestCallback(string caption, string message, string[] choices, int defaultChoice);
    public delegate void ProgressReportCallback(int SoFar, int Total);
    public delegate void StatusMessageCallback(string message);
    #endregion

}
