/*
 * Declares the assembly attribute the runtime reads to skip visibility checks toward a named
 * assembly.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        /// <summary>
        /// The name is not stored; the runtime reads it from attribute metadata.
        /// </summary>
        internal IgnoresAccessChecksToAttribute(string assemblyName) { }
    }
}
