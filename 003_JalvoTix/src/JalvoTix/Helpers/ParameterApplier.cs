/*
 * Writes a list of text values into the same-named parameters of a Revit element, converting each
 * text by its declared type first. Apply walks every entry, finds the parameter by name and hands
 * the text to one typed setter. Element-id values use a "family#type" form. That form is resolved
 * either against the whole document or against the allowed values of a nested family-type
 * parameter. Every entry is tried even after a failure, and the combined result reports whether
 * all succeeded. Parameter.Set needs an open transaction on the element's document, so Apply has
 * to be called inside one.
 */
using Autodesk.Revit.DB;
using TaldaTor.Converters;
using JalvoTix.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace JalvoTix.Helpers
{
	internal class ParameterApplier
	{
		private IEnumerable<NORRIRAParameter> parameters;

		
		/// <summary>
		/// Separates the family name from the type name in element-id values, e.g. "Valve#DN20"
		/// gives family "Valve" and type "DN20".
		/// </summary>
		private static readonly char familySeparator = '#';

		public ParameterApplier(IEnumerable<NORRIRAParameter> parameters)
		{
			this.parameters = parameters;
		}

		
		/// <summary>
		/// Returns false if any entry was invalid, missing on the element, unparsable or rejected
		/// by Set; a type id the switch does not cover counts as success.
		/// </summary>
		public bool Apply(Element element)
		{
			var result = true;
			foreach (var parameter in parameters)
			{
				var revitParameter = GetRevitParameter(element, parameter);
				if (revitParameter == null)
				{
					result = false;
					continue;
				}

				var success = true;
				switch (parameter.TypeId)
				{
					case NORRIRAParameter.NORRIRAParameterType.Bool:
						success = ApplyBool(revitParameter, parameter.Value);
						break;
					case NORRIRAParameter.NORRIRAParameterType.Double:
						success = ApplyDouble(revitParameter, parameter.Value);
						break;
					case NORRIRAParameter.NORRIRAParameterType.String:
						success = ApplyString(revitParameter, parameter.Value);
						break;
					case NORRIRAParameter.NORRIRAParameterType.Integer:
						success = ApplyInt(revitParameter, parameter.Value);
						break;
					case NORRIRAParameter.NORRIRAParameterType.ElementId:
						success = ApplyElementId(revitParameter, parameter.Value);
						break;
				}

				if (!success)
				{
					result = false;
				}
			}

			return result;
		}

		
		private Parameter GetRevitParameter(Element element, NORRIRAParameter parameter)
		{
			if (!parameter.IsValid)
			{
				return null;
			}

			// LookupParameter matches by parameter name and returns null when the element has
			// none, which Apply counts as a failure.
			return element.LookupParameter(parameter.ParameterName);
		}
		
		private bool ApplyBool(Parameter parameter, string value)
		{
			var converter = new StringToBoolConverter();
			var converted = converter.Convert(value, typeof(bool), null, CultureInfo.InvariantCulture);
			if (converted == DependencyProperty.UnsetValue)
			{
				return false;
			}

			// Yes/No parameters store integers, so true is written as 1 and false as 0.
			var boolVal = (bool) converted ? 1 : 0;
			return parameter.Set(boolVal);
		}
		
		private bool ApplyInt(Parameter parameter, string value)
		{
			var result = int.TryParse(value, out var intVal);
			if (!result)
			{
				return false;
			}

			return parameter.Set(intVal);
		}
		
		private bool ApplyDouble(Parameter parameter, string value)
		{
			// Parsed with the current culture, so the decimal separator expected follows the
			// system settings.
			var doubleResult = double.TryParse(value, out var doubleVal);
			if (!doubleResult)
			{
				return false;
			}

			// The text is taken to be in the parameter's display unit and converted to Revit's
			// internal unit; for a length shown in millimetres, 1000 becomes about 3.2808 feet.
			doubleVal = UnitUtils.ConvertToInternalUnits(doubleVal, parameter.DisplayUnitType);
			return parameter.Set(doubleVal);
		}
		
		private bool ApplyString(Parameter parameter, string value)
		{
			if (value == null)
			{
				return false;
			}

			return parameter.Set(value);
		}
		
		private bool ApplyElementId(Parameter parameter, string value)
		{
			var document = parameter?.Element?.Document;
			if (document == null)
			{
				return false;
			}

			ElementId symbolId = null;
			var family = (parameter.Element as FamilyInstance)?.Symbol?.Family;

			// Elements that are not family instances take the type found by family and type name
			// anywhere in the document.
			if (family == null)
			{
				symbolId = GetSymbolId(parameter.Element.Document, value);

				if (symbolId == null)
				{
					return false;
				}

				return parameter.Set(symbolId);
			}

			// For family instances only a family-type parameter is accepted, and the id must be
			// one of the nested type references the family allows for it.
			var isFamilyType = parameter.Definition.ParameterType == ParameterType.FamilyType;
			if (!isFamilyType)
			{
				return false;
			}

			var success = GetFamilyAndSymbol(value, out var familyName, out var symbolName);
			if (!success)
			{
				return false;
			}

			symbolId = family.GetFamilyTypeParameterValues(parameter.Id).FirstOrDefault(i =>
			{
				var typeRef = document.GetElement(i) as NestedFamilyTypeReference;
				if (typeRef == null)
				{
					return false;
				}

				// Both names must match, so a type name shared by two nested families picks the
				// one from the named family.
				return typeRef.Name == symbolName && typeRef.FamilyName == familyName;
			});

			if (symbolId == null)
			{
				return false;
			}

			return parameter.Set(symbolId);
		}

		
		private bool GetFamilyAndSymbol(string familyAndSymbol, out string family, out string symbol)
		{
			// Parts after the second are ignored, so "A#B#C" gives family "A" and type "B"; text
			// without the separator fails.
			var splits = familyAndSymbol.Split(familySeparator);

			if (splits.Length < 2)
			{
				family = null;
				symbol = null;
				return false;
			}

			family = splits[0];
			symbol = splits[1];
			return true;
		}

		
		private ElementId GetSymbolId(Document document, string familyAndSymbol)
		{
			var getFamilyResult = GetFamilyAndSymbol(familyAndSymbol, out var familyName, out var symbolName);

			if (!getFamilyResult)
			{
				return null;
			}

			// A null result here, when no such type exists, makes the element-id setter fail.
			var symbol = FamilyHelper.GetSymbol(document, familyName, symbolName, null);
			return symbol?.Id;
		}
	}
}
