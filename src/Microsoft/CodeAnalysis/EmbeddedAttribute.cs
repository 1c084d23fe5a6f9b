using System;
using System.CodeDom.Compiler;

using System.Runtime.CompilerServices;

#pragma warning disable 1591

namespace Microsoft.CodeAnalysis
{
	[CompilerGenerated]
	[Embedded]
	[GeneratedCode("Microsoft.CodeAnalysis.ExpressionEvaluator.EmbeddedAttributeGenerator", "4.0.0.1")]
	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}
