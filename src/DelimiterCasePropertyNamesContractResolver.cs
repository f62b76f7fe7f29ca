/*
 * Maps property names to JSON names by lowering each uppercase letter and putting a
 * subclass-chosen delimiter before it, except at the very start of the name.
 */
using System;
using Newtonsoft.Json.Serialization;

namespace StarTaker.Utility
{
    public abstract class DelimiterCasePropertyNamesContractResolver : DefaultContractResolver
    {
        protected override string ResolvePropertyName(string propertyName)
        {
            // Null or empty names come back unchanged.
            if (propertyName.IsNullOrEmpty())
            {
                return propertyName;
            }

            var resolved = string.Empty;
            var original = propertyName.ToCharArray();
            var delimiter = GetDelimiterCore();

            for (int index = 0; index < original.Length; ++index)
            {
                if (Char.IsUpper(original[index]))
                {
                    // Skipping the delimiter at index 0 keeps names from starting with it: with
                    // '-', "MaxHP" becomes "max-h-p", since every uppercase letter gets its own
                    // delimiter.
                    if (index > 0)
                    {
                        resolved = resolved + delimiter;
                    }

                    resolved = resolved + Char.ToLower(original[index]);
                }
                else
                {
                    resolved = resolved + original[index];
                }
            }

            return resolved;
        }

        protected abstract char GetDelimiterCore();
    }
}
