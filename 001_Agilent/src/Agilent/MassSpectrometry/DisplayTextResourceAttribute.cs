using System;

namespace Agilent.MassSpectrometry
{
    /// <summary>
    /// Names the resource string that holds an enum value's display text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DisplayTextResourceAttribute : Attribute
    {
        public DisplayTextResourceAttribute(string resourceName)
        {
            ResourceName = resourceName;
        }

        public string ResourceName { get; private set; }
    }

    /// <summary>
    /// Names the resources, by base name in the enum's own assembly, that hold the display texts
    /// of the enum's values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class DisplayTextResourceAssemblyAttribute : Attribute
    {
        public DisplayTextResourceAssemblyAttribute(string baseName)
        {
            BaseName = baseName;
        }

        public string BaseName { get; private set; }
    }
}
