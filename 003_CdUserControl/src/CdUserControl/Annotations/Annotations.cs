/*
 * Marker attributes that code-analysis tools read to check nullability, format strings,
 * property-change notification, localization and equality use. None of them has any behaviour
 * here. They only carry the constructor arguments in read-only properties. Every one is inherited
 * by derived members.
 */
using System;

namespace CdUserControl.Annotations {
  [AttributeUsage (AttributeTargets.Method | AttributeTargets.Property |
    AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false,
    Inherited = true)]
  public sealed class CanBeNullAttribute : Attribute {}

  [AttributeUsage (AttributeTargets.Method | AttributeTargets.Property |
    AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false,
    Inherited = true)]
  public sealed class NotNullAttribute : Attribute {}

  [AttributeUsage (AttributeTargets.Constructor | AttributeTargets.Method,
    AllowMultiple = false, Inherited = true)]
  public sealed class StringFormatMethodAttribute : Attribute {
    /// <summary>
    /// The parameter holds the name of the method's parameter that carries the format string.
    /// </summary>
    public StringFormatMethodAttribute (string formatParameterName) {
      FormatParameterName = formatParameterName;
    }

    public string FormatParameterName { get; private set; }
  }

  [AttributeUsage (AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
  public sealed class InvokerParameterNameAttribute : Attribute {}

  [AttributeUsage (AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute {
    public NotifyPropertyChangedInvocatorAttribute () {}

    /// <summary>
    /// This names the parameter that receives the changed property's name. The parameterless
    /// constructor leaves ParameterName null.
    /// </summary>
    public NotifyPropertyChangedInvocatorAttribute (string parameterName) {
      ParameterName = parameterName;
    }

    public string ParameterName { get; private set; }
  }

  [AttributeUsage (AttributeTargets.All, AllowMultiple = false, Inherited = true)]
  public sealed class LocalizationRequiredAttribute : Attribute {
    /// <summary>
    /// With no argument, the constructor defaults Required to true.
    /// </summary>
    public LocalizationRequiredAttribute () : this (true) {}

    public LocalizationRequiredAttribute (bool required) {
      Required = required;
    }

    public bool Required { get; private set; }
  }

  [AttributeUsage (AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface,
    AllowMultiple = false, Inherited = true)]
  public sealed class CannotApplyEqualityOperatorAttribute : Attribute {}

  /// <summary>
  /// This is the only attribute here that allows several uses on one target. Applying
  /// BaseTypeRequired to itself limits it to classes that derive from Attribute.
  /// </summary>
  [AttributeUsage (AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
  [BaseTypeRequired (typeof (Attribute))]
  public sealed class BaseTypeRequiredAttribute : Attribute {
    public BaseTypeRequiredAttribute ([NotNull] Type baseType) {
      BaseType = baseType;
    }

    [NotNull]
    public Type BaseType { get; private set; }
  }
};
