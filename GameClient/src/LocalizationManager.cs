using System.Collections.Generic;
using UnityEngine;

namespace GameClient
{
	/// <summary>
	/// Texts in the system language (Russian, else English), from the Localization resource: one text per line, key,
	/// English and Russian separated by tabs ('#' starts a comment). Lines keyed LoadingScreenAdvice are the loading
	/// screen's tips. A key with no text comes back as it is.
	/// </summary>
	public class LocalizationManager
	{
		public static LocalizationManager instance;

		public LinkedList<string> loadingScreenAdvicesTexsts = new LinkedList<string>();

		private readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public LocalizationManager()
		{
			instance = this;

			int column = Application.systemLanguage == SystemLanguage.Russian ? 2 : 1;
			TextAsset asset = UnityEngine.Resources.Load<TextAsset>("Localization");
			if (asset == null)
			{
				Debug.LogError("Localization resource not found!");
				return;
			}
			foreach (string line in asset.text.Split('\n'))
			{
				string[] parts = line.TrimEnd('\r').Split('\t');
				if (parts.Length <= column || parts[0].StartsWith("#"))
				{
					continue;
				}
				if (parts[0] == "LoadingScreenAdvice")
				{
					loadingScreenAdvicesTexsts.AddLast(parts[column]);
				}
				else
				{
					values[parts[0]] = parts[column];
				}
			}
			Debug.Log("Localization loaded: " + values.Count + " texts, " + loadingScreenAdvicesTexsts.Count + " advices (" + Application.systemLanguage + ")");
		}

		public string GetLocalizedValue(string key)
		{
			string value;
			return key != null && values.TryGetValue(key, out value) ? value : key;
		}
	}
}
