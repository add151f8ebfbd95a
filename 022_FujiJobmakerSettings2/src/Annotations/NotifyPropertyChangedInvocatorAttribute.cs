using System;

namespace BackPrint2.Annotations
{
    /// <summary>
    /// JetBrains annotation: marks a method that raises property-changed, optionally naming the
    /// property by parameterName. It only informs code analysis.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute() { }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
