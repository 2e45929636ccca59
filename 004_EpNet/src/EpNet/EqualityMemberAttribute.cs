using System;

namespace EpNet
{
    /// <summary>
    /// Marks a member that takes part in the equality of its type. Nothing reads it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class EqualityMemberAttribute : Attribute
    {
    }
}
