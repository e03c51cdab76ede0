/*
 * Defines the handler signature and the argument object for progress reports. The constructor
 * fixes the status, texts and position out of a maximum; Cancel is the only value a listener can
 * change afterwards.
 */
using System;

namespace EvnoTia.Common
{
    /// <summary>
    /// The handler takes the arguments alone, with no sender, unlike EventHandler.
    /// </summary>
    public delegate void BLProgressEventHandler(BLProgressEventArgs e);

    /// <summary>
    /// One progress report of a long operation. A listener sets Cancel to stop the operation.
    /// </summary>
    public class BLProgressEventArgs : EventArgs
    {
        public enum enumProgressStatus { Title, Progress, Done }

        /// <summary>
        /// Note that max comes before pos in the parameter order.
        /// </summary>
        public BLProgressEventArgs(enumProgressStatus status, string caption, string progressMessage, int max, int pos)
        {
            Status = status;
            Caption = caption;
            ProgressMessage = progressMessage;
            Max = max;
            Pos = pos;
        }

        public enumProgressStatus Status { get; private set; }
        public string Caption { get; private set; }
        public string ProgressMessage { get; private set; }
        public int Max { get; private set; }
        public int Pos { get; private set; }
        public bool Cancel { get; set; }
    }
}
