/*
 * Lets an inspector field create a new entry in the string-resource document. The button calls
 * SREHelper.AddNewText, which loads the document once and adds an item to the named group or to
 * the root. It then gives every language the same text and saves the file.
 */
using System;
using System.IO;
using FullInspector;
using FullInspector.Internal;
using StringResEditor2.Core;
using UnityEngine;

[Serializable]
public class SREInspector : fiValueProxyEditor
{
	[NonSerialized]
	[ShowInInspector]
	public int Id;

	[NonSerialized]
	[ShowInInspector]
	public string Key;

	[NonSerialized]
	[NotSerialized]
	[ShowInInspector]
	string Text;

	/// <summary>
	/// An Id above zero means the entry was created, which hides the add button. Id, Key and Text
	/// are not serialized, so they start empty again after a reload.
	/// </summary>
	public bool HasText
	{
		get
		{
			return Id > 0;
		}
	}

	[InspectorButton]
	[InspectorHideIf("HasText")]
	void AddToSre()
	{
		var result = SREHelper.AddNewText("FromUnityEditor", Key, Text);
		Id = result.Id;
		Key = result.Key;
	}
}

public static class SREHelper
{
	static Document document;
	/// <summary>
	/// Loaded on first access and kept for the rest of the domain's lifetime, so later edits to the
	/// file on disk are not picked up.
	/// </summary>
	static Document Document
	{
		get
		{
			if (document == null)
			{
				document = new Document();
				document.LoadDocument(Path.Combine(Application.dataPath, Localization.Language.Settings.Sre2FilePath));
			}
			return document;
		}
	}

	public class AddResult
	{
		public int Id;
		public string Key;
	}

	public static AddResult AddNewText(string groupName, string alias, string text)
	{
		// An empty group name selects the root; an unknown name logs an error and falls back to
		// the root.
		var group = string.IsNullOrEmpty(groupName) ? Document.Root : Document.FindGroupByDN(groupName);

		if (group == null)
		{
			LogModule<LogModuleConfigs.Global>.e("Group with name {0} not found. Use root", new object[] { groupName });
			group = Document.Root;
		}

		var item = group.InsertDefaultItem();
		// The keys are copied to a list first, because assigning through the dictionary while
		// enumerating its Keys would throw.
		foreach (var key in new System.Collections.Generic.List<string>(item.Value.Keys))
		{
			item.Value[key] = text;
		}
		item.Alias = alias;
		Document.SaveDocument();

		return new AddResult() { Id = item.Id, Key = alias };
	}
}
