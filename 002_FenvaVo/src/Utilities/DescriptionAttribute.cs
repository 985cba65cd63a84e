/*
 * Attaches a display text to an enum, a field, a class or a struct; Enumeration reads the text
 * back through reflection.
 */
using System;

namespace FenvaVo.Utilities
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Field)]
    public class DescriptionAttribute : Attribute
    {
        public string Description;

        public DescriptionAttribute(string description)
        {
            this.Description = description;
        }
    }
}
