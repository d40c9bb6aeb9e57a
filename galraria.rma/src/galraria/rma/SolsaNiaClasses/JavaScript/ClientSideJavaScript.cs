using System;
using System.IO;
using System.Collections;
using System.Reflection;


namespace galraria.rma.SolsaNiaClasses.JavaScript
{
	/// <summary>
	/// The ClientSideJavaScript class is an implementation of the Hashtable class for setting
	/// the key string values for a javascript and populating them in the actual javascript
	/// </summary>
	public class ClientSideJavaScript : Hashtable
	{
		private string fileName;
		private ArrayList customScript = new ArrayList(20);

		/// <summary>
		/// ClientSideJavaScript constructor
		/// <para>The ClientSideJavaScript constructor</para>
		/// <para>It loads a javascript file and caches the contents for use within the custom
		/// aspx pages</para>
		/// </summary>
		/// <param name="_fileName">The name of the file to load the javascript from</param>
		public ClientSideJavaScript(string _fileName)
		{
			// The first resource whose name contains _fileName as a substring is used, so a short
			// name can match the wrong resource.
			string[] resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
			for (int i = 0; i < resourceNames.Length; i++)
			{
				// Find the file to create in the resource names
				if (resourceNames[i].IndexOf(_fileName) >= 0)
				{
					fileName = resourceNames[i];
					break;
				}
			}

			try
			{
				// If nothing matched, fileName is null and GetManifestResourceStream throws. The
				// catch rethrows it with a reset stack trace.
				using (Stream scriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fileName))
				{
					using (StreamReader sr = new StreamReader(scriptStream))
					{
						string sLine;

						while ((sLine = sr.ReadLine()) != null)
							customScript.Add(sLine);
					}
				}
			}
			catch (Exception e)
			{
				throw (e);
			}
		}

		/// <summary>
		/// ToString override to return the Javascript as a string
		/// <para>Override to return the Javascript and the replaced values from the hashtable
		/// as a string value that can be placed directly into a string literal</para>
		/// </summary>
		/// <returns>The string of the javascript with the replaced hashtable values</returns>
		public override string ToString()
		{
			string retval = "";

			foreach (string _customScript in customScript)
			{
				string tmpScript = _customScript;

				// Keys are replaced in hashtable order, which is unspecified. Overlapping markers,
				// or values that contain another key, can therefore give different results. A
				// non-string value replaces its marker with "".
				foreach (string sKey in Keys) 
				{                
					// For each line we will cycle through the possible markers and substitute
					// them with the relevant values from the hashtable
					tmpScript = tmpScript.Replace(sKey, this[sKey] as string);     
				}

				retval += tmpScript + "\n";
			}

			return retval;
		}
	}
}
