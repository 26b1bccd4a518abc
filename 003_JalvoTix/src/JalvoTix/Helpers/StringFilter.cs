/*
 * Matches catalogue items against search text, ignoring case. An item passes if its description
 * contains the text or any of its symbols passes. A symbol passes if a part number longer than one
 * character contains it.
 */
using JalvoTix.Models;

namespace JalvoTix.Helpers
{
	internal class StringFilter
	{
		private string filter;

		public StringFilter(string filter)
		{
			this.filter = filter;

		}

		
		public bool IsPassing(NORRIRAItem item)
		{
			if (item == null)
			{
				return false;
			}

			if (string.IsNullOrEmpty(filter))
			{
				return true;
			}

			if (item.Description.ToLower().Contains(filter.ToLower()))
			{
				return true;
			}
				
			foreach (var symbol in item.Symbols)
			{
				if (IsPassing(symbol))
				{
					return true;
				}
			}

			return false;
		}
		
		public bool IsPassing(NORRIRAFamilySymbol symbol)
		{
			if (symbol == null)
			{
				return false;
			}

			if (string.IsNullOrEmpty(filter))
			{
				return true;
			}

			var filterText = filter.ToLower();

			foreach (var partNumber in symbol.PartNumbers)
			{
				if (string.IsNullOrEmpty(partNumber))
				{
					continue;
				}			

				// Example: with filter "a", part number "A" is skipped while "AB-1" matches.
				if (partNumber.Length <= 1)
				{
					continue;
				}

				if (partNumber.ToLower().Contains(filterText))
				{
					return true;
				}
			}
			return false;
		}
	}
}
