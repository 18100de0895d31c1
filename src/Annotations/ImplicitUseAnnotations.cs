using System;

namespace ETFArbitragingWindow.Annotations
{
    /// <summary>
    /// The marked member is used through reflection or binding, so it is not reported as unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {}

    /// <summary>
    /// An attribute class marked with this makes every member it is applied to count as used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class MeansImplicitUseAttribute : Attribute
    {}

    /// <summary>
    /// The marked parameter is a path to a file or folder. Not sealed: the AspMvc view attributes
    /// derive from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class PathReferenceAttribute : Attribute
    {}

    /// <summary>
    /// The marked method raises PropertyChanged for the property named by its argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {}
}
