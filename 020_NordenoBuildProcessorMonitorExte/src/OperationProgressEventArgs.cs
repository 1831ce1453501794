using System;

namespace Nordeno.BuildProcessor.Monitor.Extensibility
{
    /// <summary>
    /// Provides customized event data to use with the 
    /// <see cref="IJobOperation.ExecuteProgress"/> event only.
    /// </summary>
    public class OperationProgressEventArgs : EventArgs
    {
        /// <summary>
        /// These are set only after every check passes, so an instance always holds 0 &lt;= Current
        /// &lt;= UpperBound and a non-null Message.
        /// </summary>
        readonly int _current;
        readonly int _upperBound;
        readonly string _message;

        /// <summary>
        /// Initializes a new <see cref="OperationProgressEventArgs"/>, using 
        /// the specified values for the ongoing operation.
        /// </summary>
        /// <param name="current">The current progress value of the ongoing operation</param>
        /// <param name="upperBound">The upper bound of the progress value of the ongoing operation.</param>
        /// <param name="message">The message associated with the current progress status.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="upperBound"/> is less than zero</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="current"/> is less than zero or greater than the value of <paramref name="upperBound"/> parameter.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="message"/> is <see langword="null"/></exception>
        public OperationProgressEventArgs(int current, int upperBound, string message)
        {
            // The bound is checked first so the range check on current runs against a non-negative
            // limit; an upperBound of zero allows only current zero.
            if (upperBound < 0)
                throw new ArgumentOutOfRangeException("upperBound");
            // The range is inclusive at both ends: with upperBound 10, current 0 through 10 is
            // accepted and 11 throws, so Current equal to UpperBound can report completion.
            if (current < 0 || current > upperBound)
                throw new ArgumentOutOfRangeException("current");
            // Only null is rejected; an empty message is accepted.
            if (message == null)
                throw new ArgumentNullException("message");

            _current = current;
            _upperBound = upperBound;
            _message = message;
        }

        /// <summary>
        /// Gets the current progress value of the ongoing operation.
        /// </summary>
        public int Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Gets the upper bound of the progress value of the ongoing operation.
        /// </summary>
        public int UpperBound
        {
            get { return _upperBound; }
        }

        /// <summary>
        /// Gets the message accompanying the current progress status.
        /// </summary>
        public string Message
        {
            get { return _message; }
        }
    }
}
