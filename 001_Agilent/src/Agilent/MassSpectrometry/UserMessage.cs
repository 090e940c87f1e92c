using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Agilent.MassSpectrometry
{
    /// <summary>
    /// A message for the user: an error value whose display text, found through its
    /// DisplayTextResource attributes, is formatted with the arguments ({0}, {1}, ...).
    /// </summary>
    public class UserMessage
    {
        private readonly Enum m_error;
        private readonly object[] m_args;

        /// <param name="module">The program module the message comes from.</param>
        /// <param name="error">An error value whose enum carries DisplayTextResource attributes.</param>
        /// <param name="args">The values for the text's placeholders.</param>
        public UserMessage(ProgramModule module, Enum error, params object[] args)
        {
            m_error = error;
            m_args = args;
        }

        /// <summary>
        /// The error's text formatted with the arguments. A value without a text shows its name.
        /// </summary>
        public string Text
        {
            get
            {
                Type errorType = m_error.GetType();
                string text = null;

                DisplayTextResourceAssemblyAttribute resources = (DisplayTextResourceAssemblyAttribute)
                    Attribute.GetCustomAttribute(errorType, typeof(DisplayTextResourceAssemblyAttribute));
                FieldInfo errorField = errorType.GetField(m_error.ToString(), BindingFlags.Public | BindingFlags.Static);
                DisplayTextResourceAttribute resource = errorField == null ? null : (DisplayTextResourceAttribute)
                    Attribute.GetCustomAttribute(errorField, typeof(DisplayTextResourceAttribute));

                if (resources != null && resource != null)
                {
                    text = new ResourceManager(resources.BaseName, errorType.Assembly).GetString(resource.ResourceName);
                }

                return string.Format(CultureInfo.CurrentCulture, text ?? m_error.ToString(), m_args ?? new object[0]);
            }
        }
    }
}
