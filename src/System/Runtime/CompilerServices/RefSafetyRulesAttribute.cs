using System;
using System.CodeDom.Compiler;

using System.Runtime.CompilerServices;

#pragma warning disable 1591

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Module, Inherited = false, AllowMultiple = false)]
	[GeneratedCode("Microsoft.CodeAnalysis.ExpressionEvaluator.RefSafetyRulesAttributeGenerator", "4.0.0.1")]
	[Microsoft.CodeAnalysis.Embedded]
	[CompilerGenerated]
	internal sealed class RefSafetyRulesAttribute : Attribute
	{
		public readonly int Version;

		public RefSafetyRulesAttribute(int version)
		{
			Version = version;
		}
	}
}
