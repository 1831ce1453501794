using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Print3dViewModel
{
	public class UniqueNameGenerator
	{
		public void AddExistingNames( IEnumerable<string> existingNames )
		{
			foreach ( var existingName in existingNames )
				_existingNames.Add( existingName );
		}

		/// <summary>
		/// Returns the name unchanged if unused, otherwise appends "(n)" counting from 2. With
		/// "moto" and "moto (2)" taken, "moto" becomes "moto (3)". A trailing "(11)" is stripped,
		/// so "moto(11)" restarts at "moto(2)". The result is recorded as taken.
		/// </summary>
		public string MakeUnique( string name )
		{
			if ( _existingNames.Contains( name ) )
			{
				// get value in brackets at the end of string e.g. moto(11) --> 11
				var matches = Regex.Matches(name, @"(\(\d+\))\Z", RegexOptions.IgnoreCase);
				string baseFileName;

				// bracket value found at end of string
				if (matches.Count > 0)
				{
					baseFileName = name.Substring(0, name.Length - matches[0].Length);
				}
				// no value in brackets at end of string (for example: moto)
				else
				{
					baseFileName = char.IsWhiteSpace(name.LastOrDefault()) ? name : name + " ";
				}

				var suffix = 2;
				while (true)
				{
					name = baseFileName + string.Format( CultureInfo.CurrentCulture, "({0})", suffix );
					if ( !_existingNames.Contains( name ) )
						break;
					suffix++;
				}
			}
			
			_existingNames.Add( name );
			return name;
		}

		/// <summary>
		/// Case is ignored under the current culture, so "Moto" and "moto" collide.
		/// </summary>
		readonly ISet<string> _existingNames = new HashSet<string>( StringComparer.CurrentCultureIgnoreCase );
	}
}
