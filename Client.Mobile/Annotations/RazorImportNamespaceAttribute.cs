/*
 * Assembly-level attribute, allowed several times per assembly, that records one namespace name
 * given once at construction.
 */
using System;

namespace Client.Mobile.Annotations
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class RazorImportNamespaceAttribute : Attribute
	{
		public RazorImportNamespaceAttribute([NotNull] string name)
		{
			Name = name;
		}

		[NotNull]
		public string Name { get; private set; }
	}

}
