using System;

namespace AgfaSetup.Annotations
{
	/// <summary>
	/// Denotes that the attributed element may be referenced by a string value, specified in the form of this attribute
	/// e.g., <code>[ValueProvider("color")] string color; ...; SetValueForProperty("Color", color)</code>
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class ValueProviderAttribute : Attribute
	{
		/// <summary>
		/// The name is the string the element can be referenced by. NotNull is only an annotation
		/// and is not checked at runtime.
		/// </summary>
		public ValueProviderAttribute([NotNull] string name)
		{
			Name = name;
		}

		[NotNull]
		public string Name { get; }
	}
}
