using System;

namespace Tools.Windows.Forms
{
    public class ProgressCloseException : Exception
    {
        public ProgressCloseException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Povodny nazov triedy InnerProgress, pod ktorym ju volaju starsie moduly.
    /// </summary>
    public class Progress : InnerProgress
    {
    }
}
