/*
 * Declares marker attributes with no runtime logic of their own. They only record a flag, a
 * parameter name or a base type that reflection or tooling can read. Most are empty sealed
 * classes, and their AttributeUsage settings decide where they may be applied. Only three of them
 * keep values, each set once through a constructor.
 */
using System;

namespace ETFArbitragingWindow.Annotations
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// A bare [LocalizationRequired] chains to the bool constructor with true, so Required is
        /// true unless false is passed explicitly.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true)
        {}

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        /// <summary>
        /// The setter is private, so Required is fixed once the constructor has run.
        /// </summary>
        [UsedImplicitly]
        public bool Required { get; private set; }

        /// <summary>
        /// Two instances are equal when the other object is also a LocalizationRequiredAttribute
        /// with the same Required value. A null argument or one of another type gives false,
        /// because the as cast yields null.
        /// </summary>
        public override bool Equals(object obj)
        {
            var attribute = obj as LocalizationRequiredAttribute;
            return attribute != null && attribute.Required == Required;
        }

        /// <summary>
        /// Delegates to the base Attribute hash rather than computing one from Required.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        [UsedImplicitly]
        public string FormatParameterName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    /// <summary>
    /// AllowMultiple is true, so one class can carry several of these, each naming one base type.
    /// The attribute is applied to itself with typeof(Attribute).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        public BaseTypeRequiredAttribute(Type baseType)
        {
            // BaseTypes always holds exactly one element, the constructor argument, even when that
            // argument is null.
            BaseTypes = new[] { baseType };
        }

        public Type[] BaseTypes { get; private set; }
    }

    [MeansImplicitUse]
    public sealed class PublicAPIAttribute : Attribute
    {
        public PublicAPIAttribute()
        { }

        /// <summary>
        /// The comment argument is accepted but not stored, so it cannot be read back from the
        /// attribute.
        /// </summary>
        public PublicAPIAttribute(string comment)
        { }
    }

    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute
    {}

    /// <summary>
    /// Indicates that method does not make any observable state changes.
    /// The same as <code>System.Diagnostics.Contracts.PureAttribute</code>.
    /// </summary>
    /// <example>
    /// [Pure] int Multiply(int x, int y) { return x * y; }
    ///
    /// void M()
    /// {
    ///   Multiply(123, 42); // Waring: Return value of pure method is not used
    /// }
    /// </example>

    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute
    {}

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute
    {}

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute
    {}

    /// <summary>
    /// Unlike the neighbouring ASP.NET MVC markers, this one and AspMvcViewAttribute derive from
    /// PathReferenceAttribute instead of Attribute directly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
    {}

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute
    {}

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute
    {}

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute
    {}

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute
    {}

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute
    {}

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute
    {}
}
