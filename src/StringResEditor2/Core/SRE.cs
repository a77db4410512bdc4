/*
 * Core model and plugin support for a string-resource editor. Language describes a document
 * language and is compared by name. PluginConnector loads format plugins from DLLs and routes a
 * document's import or export to the plugin for its format. Plugin calls that plugin's static
 * methods by reflection, passing the document as XML produced through XmlProxyExtender, which
 * converts between the document tree and proxy objects in both directions. ProjectStatistics
 * counts strings, links, words, characters and spaces per language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StringResEditor2.Core;
using UnityEngine;

namespace StringResEditor2.Core
{
	public class Language
	{
		public Language()
		{
			Name = string.Empty;
			Status = TranslationStatus.None;
			Comment = string.Empty;
			OnModified();
		}

		/// <summary>
		/// The getter reports whether this language is in the document's EditLangs; the setter adds
		/// it at most once or removes it. Because Equals compares names, any Language with the same
		/// name counts.
		/// </summary>
		public bool UsingLang
		{
			get
			{
				var usings = string.Empty;
				foreach (var lang in AccessAndTools.Doc.EditLangs)
				{
					usings +=  lang.Name + "\n";
				}
				return AccessAndTools.Doc.EditLangs.Contains(this);
			}
			set
			{
				if (value)
				{
					if (!AccessAndTools.Doc.EditLangs.Contains(this))
					{
						AccessAndTools.Doc.EditLangs.Add(this);
					}
				}
				else
				{
					AccessAndTools.Doc.EditLangs.Remove(this);
				}
			}
		}

		public enum TranslationStatus
		{
			None = 0,
			Beta = 1,
			Final = 2,
		}

		public string Name { get; set; }
		public string LastModifiedByUser { get; set; }
		public DateTime LastModificationTime { get; set; }
		public TranslationStatus Status { get; set; }
		public string Comment { get; set; }
		/// <summary>
		/// Two languages are equal when they have the same runtime type and Name. Status, comment
		/// and modification data are ignored, so Contains and Remove on language lists match by
		/// name.
		/// </summary>
		public override bool Equals(object obj)
		{
			// If parameter is null or of another type return false.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			var p = (Language)obj;

			// Return true if the fields match:
			return Name == p.Name;
		}

		/// <summary>
		/// Uses only Name, matching Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		/// <summary>
		/// The constructor stamps the current time and user, and the copies below overwrite them,
		/// so the clone keeps the source's modification data. The ToBinary/FromBinary round trip
		/// keeps the DateTime Kind as well as the ticks.
		/// </summary>
		public Language Clone()
		{
			var newLang = new Language();
			newLang.Name = Name;
			newLang.Status = Status;
			newLang.Comment = Comment;
			newLang.LastModificationTime = DateTime.FromBinary(LastModificationTime.ToBinary());
			newLang.LastModifiedByUser = LastModifiedByUser;
			return newLang;
		}

		public void OnModified()
		{
			LastModificationTime = DateTime.Now;
			LastModifiedByUser = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
		}
	}
}
namespace StringResEditor2.Core.PluginsSupport
{
	internal class Plugin
	{
		private System.Reflection.MethodInfo _exportMethodInfo;
		private System.Reflection.MethodInfo _importMethodInfo;

		/// <summary>
		/// The type must expose a static FormatsString getter, which is read once here as the
		/// format key; a missing or instance property throws. Import(string, string) and
		/// Export(string, string, bool) are looked up as public static methods, inherited ones
		/// included. A missing method only leaves its Has flag false, but a wrong return type
		/// throws.
		/// </summary>
		public Plugin(Type pluginType)
		{
			var formatsStringPropInfo = pluginType.GetProperty("FormatsString");
			if (formatsStringPropInfo == null)
			{
				throw new Exception("'FormatsStringProperty' not found");
			}
			if (!formatsStringPropInfo.GetGetMethod().IsStatic)
			{
				throw new Exception("'FormatsString' property must be static");
			}
			FormatsString = (string)formatsStringPropInfo.GetGetMethod().Invoke(null, null);

			_importMethodInfo = pluginType.GetMethod("Import", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy, null, new[] { typeof(string), typeof(string) }, null);
			if (_importMethodInfo != null)
			{
				if (_importMethodInfo.ReturnType != typeof(string))
				{
					throw new Exception("Return type of 'Import' method must be 'string'");
				}
				HasImportMethod = true;
			}

			_exportMethodInfo = pluginType.GetMethod("Export", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy, null, new[] { typeof(string), typeof(string), typeof(bool) }, null);
			if (_exportMethodInfo != null)
			{
				if (_exportMethodInfo.ReturnType != typeof(object))
				{
					throw new Exception("Return type of 'Export' method must be 'object'");
				}

				HasExportMethod = true;
			}

			// HasExportForm and HasImportForm are optional static bool properties; when absent,
			// the flags stay false.
			var exportFormPropInfo = pluginType.GetProperty("HasExportForm", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy, null, typeof(bool), new Type[0], null);
			if (exportFormPropInfo != null)
			{
				HasExportForm = (bool)exportFormPropInfo.GetGetMethod().Invoke(null, null);
			}

			var importFormPropInfo = pluginType.GetProperty("HasImportForm", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy, null, typeof(bool), new Type[0], null);
			if (importFormPropInfo != null)
			{
				HasImportForm = (bool)importFormPropInfo.GetGetMethod().Invoke(null, null);
			}
		}

		public string FormatsString { get; private set; }
		public bool HasImportMethod { get; private set; }
		public bool HasImportForm { get; private set; }
		public bool HasExportMethod { get; private set; }
		public bool HasExportForm { get; private set; }

		/// <summary>
		/// The document is sent to the plugin as XML and the returned string is read back into it.
		/// A null result or unchanged XML leaves the document untouched.
		/// </summary>
		public void Import(string fileName, Document doc)
		{
			if (!HasImportMethod)
			{
				throw new Exception("Import not supported by current plugin");
			}
			var xmlObj = XmlHelper.DocumentToXml(doc);
			string xmlObjModified;
			try
			{
				xmlObjModified = _importMethodInfo.Invoke(null, new object[] { fileName, xmlObj }) as string;
			}
			catch (Exception ex)
			{
				// Invoke wraps a plugin's exception in TargetInvocationException. Rethrowing the
				// inner one exposes the plugin's own message, which PluginConnector compares with
				// "Cancelled by user".
				throw ex.InnerException;
			}
			if (xmlObjModified != null && xmlObjModified != xmlObj)
			{
				XmlHelper.XmlToDocument(xmlObjModified, doc);
			}
		}

		public void Export(string fileName, Document doc, bool quick)
		{
			if (!HasExportMethod)
			{
				throw new Exception("Export not supported by current plugin");
			}

			try
			{
				// Whatever Export returns is stored as the document's PluginData, which Fill
				// writes into the proxy on the next conversion.
				doc.PluginData = _exportMethodInfo.Invoke(null, new object[] { fileName, XmlHelper.DocumentToXml(doc), quick });
			}
			catch (Exception ex)
			{
				throw ex.InnerException;
			}
		}
	}
}
namespace StringResEditor2.Core.PluginsSupport
{
	internal class PluginConnector
	{
		/// <summary>
		/// Assemblies are keyed by full name for AssemblyResolve. Plugins are keyed by
		/// FormatsString, so a later type with the same format replaces an earlier one.
		/// </summary>
		private static Dictionary<string, System.Reflection.Assembly> assemblies;
		private static Dictionary<string, Plugin> plugins;

		static PluginConnector()
		{
			assemblies = new Dictionary<string, System.Reflection.Assembly>();
			plugins = new Dictionary<string, Plugin>();
		}

		public static string[] Formats
		{
			get
			{
				return plugins.Select(plugin => plugin.Value.FormatsString).ToArray();
			}
		}

		/// <summary>
		/// Loads every DLL in the Plugins folder beside the program and registers each public type
		/// with a FormatsString property as a plugin under that format name.
		/// </summary>
		public static void Init()
		{
			var pluginsPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
			if (!System.IO.Directory.Exists(pluginsPath))
			{
				return;
			}
			// Removing the handler before adding it keeps a single subscription when Init runs
			// more than once. The handler resolves references between plugin DLLs from the
			// assemblies already loaded here.
			AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomainAssemblyResolve;
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
			foreach (var fileName in System.IO.Directory.GetFiles(pluginsPath, "*.dll"))
			{
				var assembly = System.Reflection.Assembly.LoadFrom(fileName);
				assemblies[assembly.FullName] = assembly;
				foreach (var type in assembly.GetExportedTypes())
				{
					if (type.GetProperty("FormatsString") != null)
					{
						var plugin = new Plugin(type);
						plugins[plugin.FormatsString] = plugin;
					}
				}
			}
		}

		/// <summary>
		/// Returns only exact full-name matches among assemblies loaded by Init; any other name
		/// gets null.
		/// </summary>
		private static System.Reflection.Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
		{
			if (assemblies.ContainsKey(args.Name))
			{
				return assemblies[args.Name];
			}
			return null;
		}

		/// <summary>
		/// The plugin is chosen by document.Formatting.ExportFormatting. Errors, including an
		/// unknown format, are logged instead of thrown, except an exception whose message is
		/// exactly "Cancelled by user", which is dropped silently.
		/// </summary>
		public static void Export(Document document, bool quick)
		{
			try
			{
				if (!plugins.ContainsKey(document.Formatting.ExportFormatting))
				{
					throw new Exception("Format \"" + document.Formatting.ExportFormatting + "\" not supported");
				}
				string path = null;
				if (!plugins[document.Formatting.ExportFormatting].HasExportForm && !quick)
				{
					LogModule<LogModuleConfigs.Global>.e("TODO", new object[0]);
				}
				plugins[document.Formatting.ExportFormatting].Export(path, document, quick);
			}
			catch (Exception ex)
			{
				if (ex.Message != "Cancelled by user")
				{
					LogModule<LogModuleConfigs.Global>.e("Exception {0}", new object[] { ex });
				}
			}
		}

		/// <summary>
		/// Uses the same format key as Export. Returns false after logging when the plugin has no
		/// import form, or when any step throws. Returns true only when the import ran. On success
		/// every item raises property notifications for each name in AccessAndTools.Numbers and its
		/// Proofread and Voice variants.
		/// </summary>
		public static bool Import(Document document)
		{
			try
			{
				string path = null;
				if (!plugins.ContainsKey(document.Formatting.ExportFormatting))
				{
					throw new Exception("Format \"" + document.Formatting.ExportFormatting + "\" not supported");
				}
				if (!plugins[document.Formatting.ExportFormatting].HasImportForm)
				{
					LogModule<LogModuleConfigs.Global>.e("TODO", new object[0]);
					return false;
				}
				plugins[document.Formatting.ExportFormatting].Import(path, document);
				foreach (var lang in AccessAndTools.Numbers)
				{
					document.NotifyAllItemsProperty(lang);
					document.NotifyAllItemsProperty("Proofread" + lang);
					document.NotifyAllItemsProperty("Voice" + lang);
				}
				return true;
			}
			catch (Exception ex)
			{
				if (ex.Message != "Cancelled by user")
				{
					LogModule<LogModuleConfigs.Global>.e("Exception {0}", new object[] { ex });
				}
			}
			return false;
		}
	}
}
namespace StringResEditor2.Core.PluginsSupport
{
	class XmlHelper : global::Common.PluginsSupport.XmlHelper
	{
		public static string DocumentToXml(Document doc)
		{
			// Filling the proxy first lets the base class serialize it.
			var docProxy = new Common.PluginsSupport.XmlProxies.DocumentXmlProxy();
			docProxy.Fill(doc);
			return DocumentXmlProxyToXml(docProxy);
		}

		public static void XmlToDocument(string xml, Document doc)
		{
			var docProxy = XmlToDocumentXmlProxy(xml);
			docProxy.ToDocument(doc);
		}
	}

	public static class XmlProxyExtender
	{
		/// <summary>
		/// Copies the name, language names, PluginData and aux field definitions, then wraps the
		/// whole root group as the single entry in Data.
		/// </summary>
		public static void Fill(this Common.PluginsSupport.XmlProxies.DocumentXmlProxy documentProxy, Document doc)
		{
			documentProxy.Name = doc.Root.Name;
			documentProxy.Languages.AddRange(doc.LanguagesNames);
			documentProxy.PluginData = doc.PluginData;
			int i, count;
			count = doc.AuxFields.Count;
			for (i = 0; i < count; i++)
			{
				var af = new Common.PluginsSupport.XmlProxies.AuxFieldXmlProxy();
				af.Fill(doc.AuxFields[i]);
				documentProxy.AuxFields.Add(af);
			}
			var root = new Common.PluginsSupport.XmlProxies.GroupXmlProxy();
			root.Fill(doc.Root);
			documentProxy.Data.Add(root);
		}

		public static void ToDocument(this Common.PluginsSupport.XmlProxies.DocumentXmlProxy documentProxy, Document doc)
		{
			doc.PluginData = documentProxy.PluginData;
			// The groups and items are copied to arrays first, because removing from a collection
			// while enumerating it would throw.
			var groupsForRemove = doc.Root.Groups.ToArray();
			foreach (var group in groupsForRemove)
			{
				doc.Root.RemoveGroup(group);
			}
			var itemsForRemove = doc.Root.Items.ToArray();
			foreach (var item in itemsForRemove)
			{
				doc.Root.RemoveItem(item);
			}
			// Languages are copied into a new collection, and the old aux collection is set aside,
			// so the catch can restore both. Only these two are restored; the groups and items
			// removed above stay removed.
			var oldLanguages = new System.Collections.ObjectModel.Collection<Language>(doc.Languages.ToList());
			var oldAuxFields = doc.AuxFields;
			doc.AuxFields = new System.Collections.ObjectModel.Collection<Document.AuxFieldInfo>();
			try
			{
				foreach (var language in documentProxy.Languages)
				{
					if (doc.Languages.FirstOrDefault(x => x.Name == language) == null)
					{
						doc.Languages.Add(new Language { Name = language });
					}
				}
				// i advances only when nothing is removed, because RemoveAt shifts the next
				// language into slot i. With languages [en, de, fr] and proxy [en, fr]: i=0 keeps
				// en, i=1 removes de so fr moves to slot 1, and i=1 then keeps fr.
				int i = 0;
				while (i < doc.Languages.Count)
				{
					if (!documentProxy.Languages.Contains(doc.Languages[i].Name))
					{
						doc.EditLangs.Remove(doc.Languages[i]);
						doc.Languages.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}
				foreach (var auxField in documentProxy.AuxFields)
				{
					// The dictionary is rebuilt from the new collection on each pass, so a second
					// proxy field with the same name throws and triggers the restore below.
					if (!doc.AuxFields.ToDictionary(info => info.FieldName, info => info).ContainsKey(auxField.Name))
					{
						doc.AuxFields.Add(new Document.AuxFieldInfo
						{
							FieldName = auxField.Name,
							IsForXmlExport = auxField.IsForXmlExport,
							IsForXlsExport = auxField.IsForXlsExport,
							Show = true,
						});
					}
					else
					{
						throw new Exception("Duplicate aux record '" + auxField.Name + "'");
					}
				}
				// Runs in two passes. ToGroup creates every group and item, then ToLinks sets the
				// links, which need the linked items to exist already.
				documentProxy.Root.ToGroup(doc.Root);
				documentProxy.Root.ToLinks(doc);

				// ModifiedLanguages may be null, and names with no matching language are skipped.
				if (documentProxy.ModifiedLanguages != null)
				{
					foreach (var language in documentProxy.ModifiedLanguages)
					{
						var doclang = doc.GetLanguageByName(language);
						if (doclang != null)
						{
							doclang.OnModified();
						}
					}
				}
			}
			catch
			{
				doc.Languages = oldLanguages;
				doc.AuxFields = oldAuxFields;
				throw;
			}
		}

		public static void Fill(this Common.PluginsSupport.XmlProxies.AuxFieldXmlProxy auxFieldProxy, Document.AuxFieldInfo field)
		{
			auxFieldProxy.Name = field.FieldName;
			auxFieldProxy.IsForXlsExport = field.IsForXlsExport;
			auxFieldProxy.IsForXmlExport = field.IsForXmlExport;
		}

		/// <summary>
		/// Writes one text entry per document language, in the document's language order. Missing
		/// proofread and voice flags are first stored on the item as false, so filling the proxy
		/// also changes the item.
		/// </summary>
		public static void Fill(this Common.PluginsSupport.XmlProxies.ItemXmlProxy itemProxy, Item item)
		{
			itemProxy.Id = item.Id;
			itemProxy.Link = item.Link;
			itemProxy.Texts = new System.Collections.Generic.List<Common.PluginsSupport.XmlProxies.TextXmlProxy>();

			for (int i = 0; i < item.Doc.Languages.Count; i++)
			{
				var lang = item.Doc.Languages[i].Name;
				var val = item.Value[lang];
				if (!item.Proofread.ContainsKey(lang))
				{
					item.Proofread[lang] = false;
				}
				if (!item.Voice.ContainsKey(lang))
				{
					item.Voice[lang] = false;
				}

				itemProxy.Texts.Add(new Common.PluginsSupport.XmlProxies.TextXmlProxy
				{
					Language = lang,
					Text = val,
					Image = item.Images[lang],
					Proofread = item.Proofread[lang],
					Voice = item.Voice[lang],
				});
			}
			itemProxy.AuxTexts = new System.Collections.Generic.List<Common.PluginsSupport.XmlProxies.AuxTextXmlProxy>();
			// One aux text per document aux field, in the document's field order.
			for (int i = 0; i < item.Doc.AuxFields.Count; i++)
			{
				var field = item.Doc.AuxFields[i].FieldName;
				var val = item.Aux[field];

				itemProxy.AuxTexts.Add(new Common.PluginsSupport.XmlProxies.AuxTextXmlProxy
				{
					Field = field,
					Text = val,
				});
			}
		}

		/// <summary>
		/// Texts from the proxy are applied first. Then every document language lacking a value or
		/// image gets an empty string and every missing flag gets false, so the item ends with an
		/// entry for each language. Link is not set here; ToLinks sets it later.
		/// </summary>
		public static Item ToItem(this Common.PluginsSupport.XmlProxies.ItemXmlProxy itemProxy, Item item)
		{
			item.Id = itemProxy.Id;
			if (itemProxy.Texts != null)
			{
				foreach (var text in itemProxy.Texts)
				{
					item.Value[text.Language] = text.Text;
					item.Images[text.Language] = text.Image;
					item.Proofread[text.Language] = text.Proofread;
					item.Voice[text.Language] = text.Voice;
				}
			}
			foreach (var lang in item.Doc.LanguagesNames)
			{
				if (!item.Value.ContainsKey(lang) || item.Value[lang] == null)
				{
					item.Value[lang] = string.Empty;
				}
				if (!item.Images.ContainsKey(lang) || item.Images[lang] == null)
				{
					item.Images[lang] = string.Empty;
				}
				if (!item.Proofread.ContainsKey(lang))
				{
					item.Proofread[lang] = false;
				}
				if (!item.Voice.ContainsKey(lang))
				{
					item.Voice[lang] = false;
				}
			}
			if (itemProxy.AuxTexts != null)
			{
				foreach (var auxText in itemProxy.AuxTexts)
				{
					item.Aux[auxText.Field] = auxText.Text;
				}
			}
			// Aux fields still holding null after the copy become empty strings.
			foreach (var auxField in item.Doc.AuxFields)
			{
				if (item.Aux[auxField.FieldName] == null)
				{
					item.Aux[auxField.FieldName] = string.Empty;
				}
			}
			return item;
		}

		/// <summary>
		/// The image list covers every document language, with an empty string where the group has
		/// none. Data lists all child groups before any items, so after a round trip each group's
		/// subgroups come before its items.
		/// </summary>
		public static void Fill(this Common.PluginsSupport.XmlProxies.GroupXmlProxy groupProxy, Group group)
		{
			groupProxy.Name = group.Name;
			groupProxy.Data = new System.Collections.Generic.List<Common.PluginsSupport.XmlProxies.DataNode>();
			groupProxy.Images = new System.Collections.Generic.List<Common.PluginsSupport.XmlProxies.GroupImageXmlProxy>();

			for (int i = 0; i < group.Doc.Languages.Count; i++)
			{
				var lang = group.Doc.Languages[i].Name;
				string image = string.Empty;
				if (group.Images.ContainsKey(lang))
				{
					image = group.Images[lang];
				}
				groupProxy.Images.Add(new Common.PluginsSupport.XmlProxies.GroupImageXmlProxy
				{
					Language = lang,
					Image = image,
				});
			}
			int j;
			for (j = 0; j < group.Groups.Count; j++)
			{
				var groupXmlProxy = new Common.PluginsSupport.XmlProxies.GroupXmlProxy();
				groupXmlProxy.Fill(group.Groups[j]);
				groupProxy.Data.Add(groupXmlProxy);
			}
			for (j = 0; j < group.Items.Count; j++)
			{
				var itemXmlProxy = new Common.PluginsSupport.XmlProxies.ItemXmlProxy();
				itemXmlProxy.Fill(group.Items[j]);
				groupProxy.Data.Add(itemXmlProxy);
			}
		}

		/// <summary>
		/// Images missing from the proxy become empty strings for each document language. Children
		/// are recreated in Data order through InsertDefaultGroup and InsertDefaultItem. Any node
		/// that is not a group proxy is cast to an item proxy, so a node of another DataNode type
		/// throws InvalidCastException.
		/// </summary>
		public static Group ToGroup(this Common.PluginsSupport.XmlProxies.GroupXmlProxy groupProxy, Group group)
		{
			foreach (var img in groupProxy.Images)
			{
				group.Images[img.Language] = img.Image;
			}
			foreach (var lang in group.Doc.LanguagesNames)
			{
				if (!group.Images.ContainsKey(lang) || group.Images[lang] == null)
				{
					group.Images[lang] = string.Empty;
				}
			}
			if (groupProxy.Data != null)
			{
				foreach (var node in groupProxy.Data)
				{
					if (node is Common.PluginsSupport.XmlProxies.GroupXmlProxy)
					{
						var groupProxy2 = (Common.PluginsSupport.XmlProxies.GroupXmlProxy)node;
						var newGroup = group.InsertDefaultGroup(groupProxy2.Name);
						groupProxy2.ToGroup(newGroup);
					}
					else
					{
						var itemProxy = (Common.PluginsSupport.XmlProxies.ItemXmlProxy)node;
						var newItem = group.InsertDefaultItem();
						itemProxy.ToItem(newItem);
					}
				}
			}
			return group;
		}

		/// <summary>
		/// Sets the links of the group's items once the whole tree is in the document, so that a
		/// link to a string that comes later in the proxy resolves.
		/// </summary>
		private static void ToLinks(this Common.PluginsSupport.XmlProxies.GroupXmlProxy groupProxy, Document doc)
		{
			if (groupProxy.Data != null)
			{
				foreach (var node in groupProxy.Data)
				{
					if (node is Common.PluginsSupport.XmlProxies.GroupXmlProxy)
					{
						((Common.PluginsSupport.XmlProxies.GroupXmlProxy)node).ToLinks(doc);
					}
					else
					{
						var itemProxy = (Common.PluginsSupport.XmlProxies.ItemXmlProxy)node;
						// FindItemByID depends on ToItem having copied the proxy's Id onto the new
						// item.
						doc.FindItemByID(itemProxy.Id).Link = itemProxy.Link;
					}
				}
			}
		}
	}
}
namespace StringResEditor2.Core
{
	/// <summary>
	/// The counts are computed once, in the constructor, and later edits to the document are not
	/// reflected. Only languages the document had at that time have entries; any other name throws
	/// KeyNotFoundException from the lookups.
	/// </summary>
	internal class ProjectStatistics
	{
		private Document document;
		private int links;

		private Dictionary<string, int> spacesInLang;

		private int strings;

		private Dictionary<string, int> symbolsInLang;

		private Dictionary<string, int> wordsInLang;

		public ProjectStatistics(Document doc)
		{
			document = doc;
			wordsInLang = new Dictionary<string, int>();
			symbolsInLang = new Dictionary<string, int>();
			spacesInLang = new Dictionary<string, int>();
			CalcStats();
		}

		public int LinksAmount => links;

		public int StringAmount => strings;

		public int SpacesInLang(string lang)
		{
			return spacesInLang[lang];
		}

		public int SpacesTotal()
		{
			var result = 0;
			foreach (var language in document.Languages)
			{
				result += spacesInLang[language.Name];
			}
			return result;
		}

		public int SymbolsInLang(string lang)
		{
			return symbolsInLang[lang];
		}

		public int SymbolsTotal()
		{
			var result = 0;
			foreach (var language in document.Languages)
			{
				result += symbolsInLang[language.Name];
			}
			return result;
		}

		public int WordsInLang(string lang)
		{
			return wordsInLang[lang];
		}

		public int WordsTotal()
		{
			var result = 0;
			foreach (var language in document.Languages)
			{
				result += wordsInLang[language.Name];
			}
			return result;
		}

		private void CalcStats()
		{
			strings = 0;
			links = 0;
			wordsInLang.Clear();
			symbolsInLang.Clear();
			spacesInLang.Clear();

			// Each language starts at zero, so the += updates below always find a key.
			foreach (var language in document.Languages)
			{
				wordsInLang[language.Name] = 0;
				symbolsInLang[language.Name] = 0;
				spacesInLang[language.Name] = 0;
			}

			CalcStatsRec(document.Root);
		}

		private void CalcStatsRec(Group group)
		{
			foreach (var item in group.Items)
			{
				strings++;

				// Only a positive Link counts as a link.
				if (item.Link > 0)
				{
					links++;
				}

				foreach (var lang in document.LanguagesNames)
				{
					// Words are runs of characters between separators, which are these symbols,
					// the digits and the space. Comma, period and tab are not separators. For
					// example, "Hello world 42" splits into Hello and world, giving 2 words, 14
					// symbols and 2 spaces.
					var splittedString = item.Value[lang].Split("~!@#$%^&*()_+|`1234567890-=\\;':/ ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
					wordsInLang[lang] += splittedString.Length;
					symbolsInLang[lang] += item.Value[lang].Length;
					foreach (var symb in item.Value[lang])
					{
						if (symb == ' ')
						{
							spacesInLang[lang]++;
						}
					}
				}
			}

			// Child groups are visited depth first, after the group's own items.
			foreach (var childGroup in group.Groups)
			{
				CalcStatsRec(childGroup);
			}
		}
	}
}
