/*
 * Reads an INI-style text file once, in the constructor, into an array of sections, each holding
 * name/value pairs in file order. Later lookups search these arrays linearly and never reread the
 * file. Leading whitespace is trimmed from every line. Blank lines and lines starting with ';' are
 * skipped, and so are key lines that come before the first section header.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Shared
{
	public class INIValue
	{
		public string Name;
		public string Value;
	}

	public class INICategory
	{
		public string Name;
		public INIValue[] Values;
	}

	public class INIFile
	{
		private string file;
		public INICategory[] Categories = null;

		public INIFile(string file)
		{
			this.file = Path.GetFullPath(file);
            if (!System.IO.File.Exists(file))
                throw new IOException("File not found: " + file);

			// categories
			List<INICategory> cats = new List<INICategory>();
			string[] lines = File.ReadAllLines(file);

			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].TrimStart(new char[] { });

				if (line.Length == 0 || line[0] == ';')
				{
					continue;
				}
				if (line[0] == '[')
				{
					// A line starting with '[' that has no ']' is not a header, so the lines after
					// it belong to no section until the next valid header.
					int ix = line.IndexOf(']');
					if (ix != -1)
					{
						INICategory c = new INICategory();
						// The name is the trimmed text between '[' and the first ']', so "[ Net ]
						// x" is named "Net".
						c.Name = line.Substring(1, ix - 1).Trim();

						List<INIValue> vals = new List<INIValue>();

						i++;
						while (i < lines.Length)
						{
							line = lines[i].TrimStart(new char[] { });
							if (line.Length == 0 || line[0] == ';')
							{
								i++;
								continue;
							}

							if (line[0] == '[')
							{
								// Stepping back one line lets the outer loop's i++ land on this
								// header, so the header starts the next section.
								i--;
								break;
							}

							ix = line.IndexOf('=');
							// A non-blank line without '=' is skipped and the section goes on.
							if (ix == -1)
							{
								i++;
								continue;
							}

							INIValue v = new INIValue();
							// Keys drop the whitespace before '=', and lookups are exact and
							// case-sensitive, so "a =1" is found as "a".
							v.Name = line.Substring(0, ix).TrimEnd();
							// Values keep trailing whitespace and any text after ';', because only
							// leading whitespace is trimmed.
							v.Value = line.Substring(ix + 1).TrimStart(new char[] { });
							
							vals.Add(v);
							i++;
						}

						c.Values = vals.ToArray();
						cats.Add(c);
					}
				}
			}

			Categories = cats.ToArray();
		}

		public string[] GetCategories()
		{
			List<string> cats = new List<string>();
			foreach (INICategory c in Categories)
				cats.Add(c.Name);
			return cats.ToArray();
		}

		public INIValue[] GetValues(string category)
		{
			foreach (INICategory c in Categories)
			{
				// Duplicate section names are all kept, but lookups return the first one. Matching
				// is case-sensitive.
				if (c.Name.Equals(category)) 
					return c.Values;
			}
			return null;
		}

		public string GetValue(string category, string key, string defaultValue)
		{
			INIValue[] vals = GetValues(category);
			if (vals != null)
			{
				foreach (INIValue v in vals)
				{
					// When a key is repeated, its first occurrence wins.
					if (v.Name.Equals(key)) {
						return v.Value;
					}
				}
			}
			return defaultValue;
		}

		public string GetValue(string category, string key)
		{
			return GetValue(category, key, "");
		}
	}
}
