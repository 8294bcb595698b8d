/*
 * Declares the attribute the C# compiler applies to extension methods.
 */
using System;

namespace System.Runtime.CompilerServices {
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Method | AttributeTargets.Class)]
	public sealed class ExtensionAttribute : Attribute {}
}
