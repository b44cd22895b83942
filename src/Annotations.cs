using System;

namespace QUALERIO.Annotations
{
    /// <summary>
    /// Marks a member that is used without a call in code, such as an event handler named in XAML.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
