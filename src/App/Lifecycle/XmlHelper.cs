/*
 * Small lookups over LINQ to XML trees that match child elements by local name, whatever their
 * namespace, and read attribute values.
 */
using System.Linq;
using System.Xml.Linq;
using Configuration.Loading;
using JetBrains.Annotations;
using Strings;

namespace App.Lifecycle
{
    internal static class XmlHelper
    {
		[CanBeNull]
		public static XElement FindElement(XContainer container, string name)
		{
			if (container == null)
			{
				throw new System.ArgumentNullException(ErrorMessages.StringAt58());
			}
			// Searches only direct children, not deeper descendants, and returns null when none
			// match.
			return container.Elements().FirstOrDefault((XElement e) => e.Name.LocalName == name);
		}
		
		public static string GetAttributeValue(XElement element, string name)
		{
			if (element == null)
			{
				throw new System.ArgumentNullException(ErrorMessages.StringAt59());
			}
			XAttribute xAttribute = element.Attribute(name);
			if (xAttribute != null)
			{
				return xAttribute.Value;
			}
			// An absent attribute gives null instead of throwing.
			return null;
		}
	}
}
