/*
 * Marker attribute for fields that carries no data.
 */
using System;

namespace CoreFoundation
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public sealed class OriginalDrawer : Attribute
    {
        public OriginalDrawer()
        {
        }
    }
}
