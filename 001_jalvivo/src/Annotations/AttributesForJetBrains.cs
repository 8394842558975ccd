using System;

// ReSharper disable JetBrainsAnnotationInspectorization

namespace jalvivo.Annotations
{
	/// <summary>
	/// Indicates that the marked symbol could be <see langword="null"/>. 
	/// </summary>
	/// <remarks>
	/// In the following case:
	/// <code>
	/// string str = GetName();
	/// string msg = "Hi, " + str;
	/// </code>
	/// ReSharper warns about non-null string concatenation.
	/// Annotation helps avoid it.
	/// </remarks>
	[AttributeUsage(
	    AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Event |
	    AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Interface | AttributeTargets.Method |
	    AttributeTargets.Parameter | AttributeTargets.Property)]
	public sealed class CanBeNullAttribute : Attribute { }

	/// <summary>
	/// Indicates that the marked symbol could not be <see langword="null"/>. 
	/// </summary>
	[AttributeUsage(
	    AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Event |
	    AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Interface | AttributeTargets.Method |
	    AttributeTargets.Parameter | AttributeTargets.Property)]
	public sealed class NotNullAttribute : Attribute { }

	/// <summary>
	/// Indicates that the value of collection item could not be <see langword="null"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Method |
	                AttributeTargets.Parameter | AttributeTargets.Property)]
	public sealed class ItemNotNullAttribute : Attribute { }

	/// <summary>
	/// Indicates that the method raises property change notification for the property named by
	/// its caller-supplied name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute { }
}
