using System;

namespace Agilent.MassSpectrometry
{
    /// <summary>
    /// An application error whose Message is the text of a user message.
    /// </summary>
    public class MSDAApplicationException : ApplicationException
    {
        public MSDAApplicationException(UserMessage message)
            : this(message, null)
        {
        }

        public MSDAApplicationException(UserMessage message, Exception innerException)
            : base(message.Text, innerException)
        {
        }
    }
}
