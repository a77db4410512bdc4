/*
 * Keeps a string-resource project in memory and moves it to and from an XML project file. The
 * project is a tree of groups and items under Root, plus lists of languages and auxiliary fields,
 * export formatting, opaque plugin data and a counter of reserved string IDs. LoadDocument, or the
 * legacy loader, clears the current state and rebuilds the tree. GetCurrentXml and SaveDocument
 * write it back to ProjectFileName. Assigning Languages or AuxFields walks the whole tree, adding
 * or removing per-language and per-field entries on every group and item, so those dictionaries
 * stay keyed by the current sets. GetFirstFreeID hands out IDs and raises the reserved counter
 * each time, so later calls don't repeat a value until the counter is released or restored.
 */
#pragma warning disable 414

namespace StringResEditor2.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Xml;

    /// <summary>
    /// Serves as both the project model and its persistence. Groups and items are built with a
    /// reference to this instance, and WriteGroup reads item.Doc to enumerate Languages and
    /// AuxFields for each item.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Subfolder of DocumentDir that holds one image folder per language, for example
        /// Images/english. The language methods below build the same path with the literal
        /// "Images".
        /// </summary>
        public const string ImagesDir = "Images";
        /// <summary>
        /// Created lazily by the AuxFields getter. Each entry's FieldName is used as a key in every
        /// item's Aux dictionary and is written as an aux element for each item.
        /// </summary>
        private System.Collections.ObjectModel.Collection<StringResEditor2.Core.Document.AuxFieldInfo> auxFields;
        private string documentDir;
        /// <summary>
        /// Holds the lock object while the document can be edited. IsReadOnly reports true whenever
        /// this is null.
        /// </summary>
        private StringResEditor2.Core.DocumentLock documentLock;
        /// <summary>
        /// Created lazily. LoadDocument checks its count to decide whether to mark the first
        /// languages as used.
        /// </summary>
        private System.Collections.ObjectModel.Collection<StringResEditor2.Core.Language> editLangs;
        private System.Collections.ObjectModel.Collection<StringResEditor2.Core.Language> languages;
        private string projectName;
        /// <summary>
        /// Threshold for IDs treated as taken even when no item carries them. GetFirstFreeID starts
        /// above this value and raises it, ReserveID raises it, and it is saved and loaded as
        /// max_string_id.
        /// </summary>
        private int reservedIds;
        /// <summary>
        /// Snapshot taken by SaveReservedIDs. RestoreReservedIDs copies it back into reservedIds.
        /// </summary>
        private int reservedIdsSave;
        private StringResEditor2.Core.Group root;
        private const string externalToolsNodeName = "external_tools_node";
        /// <summary>
        /// The external tools element kept as raw XML from the loaded file. It is not interpreted
        /// here; GetCurrentXml imports a deep copy of it, so its content survives a load and save
        /// cycle unchanged.
        /// </summary>
        private System.Xml.XmlNode externalToolsNode;

        public Document()
        {
            // Only Formatting is created up front. Languages, EditLangs, AuxFields and Root are
            // created on first access.
            Formatting = new StringResEditor2.Core.Document.FormattingInfo();
        }

        /// <summary>
        /// Does a linear, case-sensitive search by exact name and returns null when nothing
        /// matches. CreateNewDocument and the legacy loader use the result directly, so a name
        /// missing from the list makes them throw NullReferenceException.
        /// </summary>
        public StringResEditor2.Core.Language GetLanguageByName(string lang)
        {
            foreach (StringResEditor2.Core.Language lang2 in this.Languages)
            {
                if (lang2.Name == lang)
                {
                    return lang2;
                }
            }
            return null;
        }

        /// <summary>
        /// Set to the XmlDocument last read by LoadDocument and to the one last written by
        /// SaveDocument(XmlDocument).
        /// </summary>
        public System.Xml.XmlDocument OriginalXml { get; private set; }

        public object PluginData { get; set; }

        /// <summary>
        /// Text form of PluginData: a BinaryFormatter stream encoded as base64, so it can be stored
        /// as the inner text of the plugin_data element.
        /// </summary>
        public string PluginDataString
        {
            get
            {
                // With no plugin data the getter returns null instead of encoding an empty stream.
                if (PluginData == null)
                {
                    return null;
                }
                MemoryStream serializationStream = new MemoryStream();
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(serializationStream, PluginData);
                string res = Convert.ToBase64String(serializationStream.ToArray());
                serializationStream.Close();
                return res;
            }
            // Every failure is absorbed here: bad base64, a null value, or a stream the formatter
            // or binder rejects all leave PluginData null. For example, an empty string decodes to
            // zero bytes, Deserialize then throws on the empty stream, and PluginData becomes
            // null.
            set
            {
                MemoryStream serializationStream = null;
                try
                {
                    serializationStream = new MemoryStream(Convert.FromBase64String(value));
                    BinaryFormatter formatter = new BinaryFormatter();
                    // Type resolution during deserialization is passed to PluginDataBinder, so the
                    // types it maps or refuses decide what can come back.
                    formatter.Binder = new Common.PluginsSupport.PluginDataBinder();
                    PluginData = formatter.Deserialize(serializationStream);
                    serializationStream.Close();
                }
                catch
                {
                    // The stream may still be null if FromBase64String threw before it was
                    // created.
                    if (serializationStream != null)
                        serializationStream.Close();
                    PluginData = null;
                }
            }
        }

        public System.Collections.ObjectModel.Collection<StringResEditor2.Core.Document.AuxFieldInfo> AuxFields
        {
            get
            {
                if (this.auxFields == null)
                {
                    this.auxFields = new Collection<StringResEditor2.Core.Document.AuxFieldInfo>();
                }
                return this.auxFields;
            }
            // Applies the difference between the old and new sets to the tree before replacing the
            // collection. Fields only in value get an empty Aux entry on every item, and fields
            // only in the old set have theirs removed. With old {A,B} and new {B,C}, C is added, A
            // is removed and B is left alone. Contains compares AuxFieldInfo instances by
            // reference, because that class does not override Equals.
            set
            {
                // Makes sure the old set exists so the removal loop below has something to
                // iterate.
                if (this.auxFields == null)
                {
                    this.auxFields = new Collection<StringResEditor2.Core.Document.AuxFieldInfo>();
                }
                foreach (StringResEditor2.Core.Document.AuxFieldInfo lang2 in value)
                {
                    if (!this.auxFields.Contains(lang2))
                    {
                        this.AddRemoveNewAuxFieldInGroup(this.Root, lang2.FieldName, true);
                    }
                }
                foreach (StringResEditor2.Core.Document.AuxFieldInfo old in this.auxFields)
                {
                    if (!value.Contains(old))
                    {
                        this.AddRemoveNewAuxFieldInGroup(this.Root, old.FieldName, false);
                    }
                }
                this.auxFields = value;
            }
        }

        public string DocumentDir
        {
            get
            {
                return this.documentDir;
            }
            set
            {
                this.documentDir = value;
            }
        }

        /// <summary>
        /// Created lazily so callers can add to it without a null check.
        /// </summary>
        public System.Collections.ObjectModel.Collection<StringResEditor2.Core.Language> EditLangs
        {
            get
            {
                if (this.editLangs == null)
                {
                    this.editLangs = new Collection<StringResEditor2.Core.Language>();
                }
                return this.editLangs;
            }
            set
            {
                this.editLangs = value;
            }
        }

        public StringResEditor2.Core.Document.FormattingInfo Formatting { get; set; }

        public bool IsReadOnly
        {
            get
            {
                // The document counts as writable only while a lock is held through Lock.
                return (this.documentLock == null);
            }
        }

        public System.Collections.ObjectModel.Collection<StringResEditor2.Core.Language> Languages
        {
            get
            {
                if (this.languages == null)
                {
                    this.languages = new Collection<StringResEditor2.Core.Language>();
                }
                return this.languages;
            }
            // Keeps the list sorted by name and keeps the tree in step with it. Languages not
            // already present get empty entries throughout the tree and an Images/<name> folder.
            // Languages no longer present lose their entries. The sorted copy then replaces the
            // stored collection.
            set
            {
                if (this.languages == null)
                {
                    this.languages = new Collection<StringResEditor2.Core.Language>();
                }

                // Sorted with the default string comparer, so {"german","english"} is stored as
                // {"english","german"}. The sort runs on every assignment, including the re-sorts
                // done by AddLanguage and RenameLanguage.
                List<StringResEditor2.Core.Language> languagesList = value.OrderBy(lang => lang.Name)?.ToList();
                value = new Collection<StringResEditor2.Core.Language>(languagesList);

                foreach (StringResEditor2.Core.Language lang2 in value)
                {
                    if (!this.languages.Contains(lang2))
                    {
                        this.AddRemoveNewLanguageInGroup(this.Root, lang2.Name, true);
                        // Path.Combine throws on a null DocumentDir, so the directory must be set
                        // before any new language is assigned. CreateNewDocument sets documentDir
                        // first for this reason.
                        Directory.CreateDirectory(Path.Combine(Path.Combine(this.DocumentDir, "Images"), lang2.Name));
                    }
                }
                foreach (StringResEditor2.Core.Language old in this.languages)
                {
                    if (!value.Contains(old))
                    {
                        this.AddRemoveNewLanguageInGroup(this.Root, old.Name, false);
                    }
                }
                this.languages = value;
            }
        }

        /// <summary>
        /// Adds one language, keeps the list sorted and extends the tree for it.
        /// </summary>
        public void AddLanguage(StringResEditor2.Core.Language l)
        {
            if (!this.languages.Contains(l))
            {
                this.Languages.Add(l);

                // The setter receives a sorted copy that already contains l, because Add put it
                // into the stored collection. The setter therefore does not treat l as new, and
                // the tree update and folder creation for l follow explicitly below.
                this.Languages = new Collection<StringResEditor2.Core.Language>(this.Languages?.ToArray().OrderBy(lang => lang.Name)?.ToList());
                this.AddRemoveNewLanguageInGroup(this.Root, l.Name, true);
                Directory.CreateDirectory(Path.Combine(Path.Combine(this.DocumentDir, "Images"), l.Name));
            }
        }

        /// <summary>
        /// Strips the language from every group and item before dropping it from the list. Its
        /// UsingLang is cleared, and its Images folder is left on disk. An unknown name does
        /// nothing.
        /// </summary>
        public void RemoveLanguage(string name)
        {
            StringResEditor2.Core.Language lang = this.Languages.FirstOrDefault(x => x.Name == name);
            if (lang != null)
            {
                this.AddRemoveNewLanguageInGroup(this.Root, name, false);
                lang.UsingLang = false;
                this.Languages.Remove(lang);
            }
        }

        /// <summary>
        /// Runs only when lang belongs to this document, the name actually changes, and no other
        /// language already has newName. Otherwise the call does nothing.
        /// </summary>
        public void RenameLanguage(string newName, StringResEditor2.Core.Language lang)
        {
            if (this.Languages.Contains(lang) && lang.Name != newName && this.Languages.FirstOrDefault(x => x.Name == newName) == null)
            {
                // The tree is rekeyed while lang.Name still holds the old name, which is passed in
                // as oldName. Assigning the new name before this step would lose the link between
                // old and new keys.
                this.RenameLanguageInGroup(this.Root, newName, lang.Name);
                string oldImagesPath = Path.Combine(Path.Combine(this.DocumentDir, "Images"), lang.Name);
                string newImagesPath = Path.Combine(Path.Combine(this.DocumentDir, "Images"), newName);
                if (Directory.Exists(oldImagesPath))
                {
                    // A folder already at the target path is removed so the old folder can be
                    // moved into its place.
                    if (Directory.Exists(newImagesPath))
                    {
                        Directory.Delete(newImagesPath);
                    }
                    Directory.Move(oldImagesPath, newImagesPath);
                }
                else
                {
                    // With no old folder, an empty one is created so the renamed language still
                    // has an image folder.
                    Directory.CreateDirectory(newImagesPath);
                }
                lang.Name = newName;

                // Reassigning re-sorts the list under the new name. The setter sees the same
                // objects, so the tree is not changed again.
                this.Languages = new Collection<StringResEditor2.Core.Language>(this.Languages?.ToArray().OrderBy(l => l.Name)?.ToList());
            }
        }

        public System.Collections.ObjectModel.Collection<string> LanguagesNames
        {
            get
            {
                // Returns a snapshot of the names in the current sorted order. Changing it does
                // not affect Languages.
                return new Collection<string>(Enumerable.ToArray<string>(Enumerable.Select<StringResEditor2.Core.Language, string>(this.Languages, l => l.Name)));
            }
        }

        public StringResEditor2.Core.DocumentLock Lock
        {
            get
            {
                return this.documentLock;
            }
            set
            {
                this.documentLock = value;
            }
        }

        public string ProjectFileName
        {
            get
            {
                // The project file sits in the document folder and is named after the project. For
                // example, documentDir "work/Demo" and projectName "Demo" give
                // "work/Demo/Demo.sre2".
                return Path.Combine(documentDir, projectName + ".sre2");
            }
        }

        public string ProjectName
        {
            get
            {
                return this.projectName;
            }
            set
            {
                this.projectName = value;
            }
        }

        public StringResEditor2.Core.Group Root
        {
            get
            {
                // Created on first access. ClearDocument nulls the field, so the next access after
                // a clear builds a fresh, empty root group.
                if (this.root == null)
                {
                    this.root = new Group(this);
                }
                return this.root;
            }
        }

        /// <summary>
        /// Picks the first two listed languages as the ones to edit, or the only language twice
        /// when just one is given. An empty list makes languages[0] throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static StringResEditor2.Core.Document CreateNewDocument(string docname, string path, Collection<string> languages, string format)
        {
            if (languages.Count > 1)
            {
                return CreateNewDocument(docname, path, languages, languages[0], languages[1], format);
            }
            else
            {
                return CreateNewDocument(docname, path, languages, languages[0], languages[0], format);
            }
        }

        /// <summary>
        /// Creates &lt;path&gt;/&lt;docname&gt; and its Images folder, builds the languages and a
        /// root group with one default item, and saves the file at once. It refuses a directory
        /// that already exists.
        /// </summary>
        public static StringResEditor2.Core.Document CreateNewDocument(string docname, string path, Collection<string> languages, string firstLang, string secondLang, string formatting)
        {
            string docDir = Path.Combine(path, docname);
            if (Directory.Exists(docDir))
            {
                throw new Exception("Directory \"" + docDir + "\" already exist,\ncan't place new project here");
            }
            Directory.CreateDirectory(docDir);
            string imagesDir = Path.Combine(docDir, ImagesDir);
            Directory.CreateDirectory(imagesDir);
            StringResEditor2.Core.Document doc = new StringResEditor2.Core.Document();
            // The directory must be set before Languages is assigned, because the setter creates
            // Images/<name> for each language under it.
            doc.documentDir = docDir;
            doc.projectName = docname;
            // Going through the setter creates the lazy Root and gives it an empty image entry for
            // each language, as well as creating the per-language folders.
            doc.Languages = new Collection<StringResEditor2.Core.Language>(languages.Select(l =>
            {
                StringResEditor2.Core.Language lang = new StringResEditor2.Core.Language();
                lang.Name = l;
                return lang;
            }).ToArray());
            doc.Root.Name = docname;
            doc.Root.InsertDefaultItem().Alias = "Welcome to SRE2";
            doc.Formatting.ExportFormatting = formatting;
            // firstLang and secondLang must appear in languages. Otherwise GetLanguageByName
            // returns null and this line throws.
            doc.GetLanguageByName(firstLang).UsingLang = true;
            doc.GetLanguageByName(secondLang).UsingLang = true;
            doc.SaveDocument();
            return doc;
        }

        /// <summary>
        /// An ID counts as free only if it is at least 1, above every ID in the tree and above
        /// reservedIds. Gaps below the current maximum are not free. With tree IDs {1,2,5} and
        /// reservedIds 3, an id of 4 gives false and 6 gives true. DefaultIfEmpty makes the maximum
        /// 0 for a tree with no items.
        /// </summary>
        public bool CheckIfIdFree(int id)
        {
            if (id < 1)
            {
                return false;
            }
            HashSet<int> stock = new HashSet<int>();
            ConstructIdSet(Root, stock);
            return (stock.DefaultIfEmpty().Max() < id && reservedIds < id);
        }

        /// <summary>
        /// Resolves a path made by MakeGroupDN, with segments separated by "//" and the first
        /// segment naming the root. For example, "Demo//Menu//Buttons" matches the root Demo, its
        /// child Menu, then Menu's child Buttons. It returns null when any segment has no match,
        /// and an empty string also returns null.
        /// </summary>
        public StringResEditor2.Core.Group FindGroupByDN(string dn)
        {
            string current = dn;
            StringResEditor2.Core.Group result = null;
            bool rootSkipped = true;
            StringResEditor2.Core.Group r = this.Root;
            while (current != string.Empty)
            {
                // Cleared for each segment, so a segment with no match leaves null as the result.
                result = null;
                string item;
                if (current.Contains("//"))
                {
                    // Splits at the first "//". The rest of the path is kept for the next pass.
                    item = current.Substring(0, current.IndexOf("//"));
                    current = current.Substring(current.IndexOf("//") + 2);
                }
                else
                {
                    item = current;
                    current = string.Empty;
                }
                // skip root item in path to item, because GroupName containts project name
                if (rootSkipped)
                {
                    if (r.Name != item)
                    {
                        // A path whose first segment is not the root's name matches nothing.
                        break;
                    }
                    result = r;
                    rootSkipped = false;
                }
                else
                {
                    foreach (StringResEditor2.Core.Group gr in r.Groups)
                    {
                        if (gr.Name == item)
                        {
                            result = gr;
                            break;
                        }
                    }

                    if (result == null)
                    {
                        break;
                    }
                    // Descends one level, so the next segment is looked up among this group's
                    // children.
                    r = result;
                }
            }
            return result;
        }

        /// <summary>
        /// Negative IDs are rejected at once. Otherwise the search is depth-first: each group's own
        /// items are checked before its subgroups, and the first match wins.
        /// </summary>
        public StringResEditor2.Core.Item FindItemByID(int id)
        {
            if (id < 0)
            {
                return null;
            }
            return this.FindItemByIDRec(id, this.Root);
        }

        /// <summary>
        /// Replaces each marker "$" followed by digits with the matching item's value in lang, and
        /// turns "$$" into a single "$". A marker with an unknown ID is dropped. If item 7 holds
        /// "Play", then "Press $7 now" becomes "Press Play now" and "$$5" becomes "$5".
        /// </summary>
        public string FormatStringByID(string str, string lang)
        {
            string result = string.Empty;
            bool startSymbolFound = false;
            int strLen = str.Length;
            int id = 0;
            int i = 0;
            while (i < strLen)
            {
                if (!startSymbolFound)
                {
                    if (str[i] != '$')
                    {
                        result = (result + str[i]);
                    }
                    else
                    {
                        // A doubled "$" produces one literal "$" and skips both characters, so it
                        // never starts a marker.
                        if (i != strLen - 1 && str[i + 1] == '$')
                        {
                            result = (result + str[i]);
                            i += 2;
                            continue;
                        }
                        startSymbolFound = true;
                        // A marker with no digits keeps id 0, so "$x" looks up ID 0 before "x" is
                        // copied.
                        id = 0;
                    }
                }
                else
                {
                    if (str[i] >= '0' && str[i] <= '9')
                    {
                        // Adds one decimal digit, since '0' is character code 48. For "12" the id
                        // goes from 1 to 12.
                        id = id * 10 + str[i] - 48;
                    }
                    else
                    {
                        startSymbolFound = false;
                        StringResEditor2.Core.Item s = this.FindItemByID(id);
                        if (s != null)
                        {
                            result += s.Value[lang];
                        }
                        // Loops again without advancing, so the character that ended the marker is
                        // handled as ordinary input. That is why "$7$8" resolves both 7 and 8.
                        continue;
                    }
                }
                i++;
            }
            // A marker that runs to the end of the string is resolved here, after the loop.
            if (startSymbolFound)
            {
                StringResEditor2.Core.Item s = this.FindItemByID(id);
                if (s != null)
                {
                    result += s.Value[lang];
                }
            }
            return result;
        }

        /// <summary>
        /// Starts just above reservedIds, skips IDs used in the tree, and stores the result as the
        /// new reservedIds. With reservedIds 0 and tree IDs {1,2,4}, it returns 3 and sets
        /// reservedIds to 3. The next call starts at 4, finds it used, and returns 5. Unlike
        /// CheckIfIdFree, it can return an ID below the tree's maximum.
        /// </summary>
        public int GetFirstFreeID()
        {
            int first = this.reservedIds + 1;
            HashSet<int> helper = new HashSet<int>();
            this.ConstructIdSet(this.Root, helper);
            while (this.reservedIds >= first || helper.Contains(first))
            {
                first++;
            }
            this.reservedIds = first;
            return first;
        }

        /// <summary>
        /// Parses the project file and rebuilds the document from it. Languages are read before the
        /// group tree because LoadGroup gives every group an image entry for each language already
        /// in the list.
        /// </summary>
        public XmlDocument LoadDocument(string path)
        {
            // The shared AccessAndTools.Doc is pointed at this document before anything else is
            // read.
            AccessAndTools.Doc = this;
            XmlTextReader reader = new XmlTextReader(path);
            // With no resolver, external entities and DTD references in the file are not fetched.
            reader.XmlResolver = null;
            XmlDocument doc = new XmlDocument();
            using (reader)
                doc.Load(reader);
            this.OriginalXml = doc;
            // State is cleared only after the XML parses. The root element name is checked after
            // the clear, so a well-formed file of another kind still leaves the document empty
            // before the exception.
            this.ClearDocument();
            if (doc.DocumentElement.Name != "stringreseditdata2")
            {
                throw new Exception("Unknown format or corruped data");
            }
            bool b = false;
            // The projectname attribute is required. Without it, this line throws
            // NullReferenceException.
            this.projectName = doc.DocumentElement.Attributes["projectname"].Value;

            if (doc.DocumentElement.Attributes["showalias"] != null)
            {
                // Boolean.Parse accepts only "True" or "False", in any letter case. Any other
                // value throws.
                AccessAndTools.ShowAlias = Boolean.Parse(doc.DocumentElement.Attributes["showalias"].Value);
            }

            if (doc.DocumentElement.Attributes["showcomment"] != null)
            {
                AccessAndTools.ShowComment = Boolean.Parse(doc.DocumentElement.Attributes["showcomment"].Value);
            }

            // GetElementsByTagName searches all descendants. Languages are added straight to the
            // list, not through the setter, so they keep file order and do not touch the tree or
            // folders.
            foreach (XmlNode xn in doc.DocumentElement.GetElementsByTagName("languages"))
            {
                foreach (XmlNode xnl in xn.ChildNodes)
                {
                    if (xnl.Name == "language")
                    {
                        StringResEditor2.Core.Language lang = new Language();
                        lang.Name = xnl.Attributes["name"].Value;
                        if (xnl.Attributes["comment"] != null)
                        {
                            lang.Comment = xnl.Attributes["comment"].Value;
                        }
                        if (xnl.Attributes["using"] != null)
                        {
                            // A malformed using value is ignored, and the language keeps its
                            // default.
                            if (Boolean.TryParse(xnl.Attributes["using"].Value, out b))
                            {
                                lang.UsingLang = b;
                            }
                        }
                        if (xnl.Attributes["status"] != null)
                        {
                            // Unlike the using flag, an unknown status name makes Enum.Parse
                            // throw.
                            lang.Status = (Language.TranslationStatus)Enum.Parse(typeof(Language.TranslationStatus), xnl.Attributes["status"].Value);
                        }
                        if (xnl.Attributes["lastuser"] != null)
                        {
                            lang.LastModifiedByUser = xnl.Attributes["lastuser"].Value;
                        }
                        if (xnl.Attributes["lastdate"] != null)
                        {
                            long l;
                            if (Int64.TryParse(xnl.Attributes["lastdate"].Value, out l))
                            {
                                // The time is stored as DateTime.ToBinary output, matching what
                                // WriteLanguagesList writes.
                                lang.LastModificationTime = DateTime.FromBinary(l);
                            }
                        }
                        Languages.Add(lang);
                    }
                }
            }

            foreach (XmlNode xn in doc.DocumentElement.GetElementsByTagName("auxfields"))
            {
                foreach (XmlNode xnl in xn.ChildNodes)
                {
                    if (xnl.Name == "auxfield")
                    {
                        StringResEditor2.Core.Document.AuxFieldInfo afi = new Document.AuxFieldInfo();
                        afi.FieldName = xnl.Attributes["name"].Value;
                        // A single export attribute sets both flags. When it is absent, the
                        // separate export-xml and export-xls attributes are read. Missing or
                        // unparsable values are swallowed and keep the AuxFieldInfo defaults.
                        if (xnl.Attributes["export"] != null)
                        {
                            try
                            {
                                afi.IsForXmlExport = Convert.ToBoolean(xnl.Attributes["export"].Value);
                                afi.IsForXlsExport = afi.IsForXmlExport;
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            try
                            {
                                afi.IsForXmlExport = Convert.ToBoolean(xnl.Attributes["export-xml"].Value);
                            }
                            catch
                            {
                            }
                            try
                            {
                                afi.IsForXlsExport = Convert.ToBoolean(xnl.Attributes["export-xls"].Value);
                            }
                            catch
                            {
                            }
                        }
                        try
                        {
                            afi.Show = Convert.ToBoolean(xnl.Attributes["show"].Value);
                        }
                        catch
                        {
                        }
                        try
                        {
                            // The SortBy flag is stored under the attribute name export_order.
                            afi.SortBy = Convert.ToBoolean(xnl.Attributes["export_order"].Value);
                        }
                        catch
                        {
                        }
                        // Added directly rather than through the setter, so no empty Aux entries
                        // are pushed into items here.
                        this.AuxFields.Add(afi);
                    }
                }
            }

            XmlNodeList export = doc.DocumentElement.GetElementsByTagName("export");
            if (export.Count > 0)
            {
                try
                {
                    // Only the first export element is used. A missing element or attribute leaves
                    // the current ExportFormatting as it was.
                    string fmt = export.Item(0).Attributes["formatting"].Value;
                    this.Formatting.ExportFormatting = fmt;
                }
                catch
                {
                }
            }

            // Elements come back in document order, so Item(0) is the outermost group. Nested
            // groups are reached through LoadGroup's recursion.
            XmlNode gr = doc.DocumentElement.GetElementsByTagName("group").Item(0);
            LoadGroup(gr, Root);

            // load of plugin data
            XmlNodeList plgData = doc.DocumentElement.GetElementsByTagName("plugin_data");
            if (plgData.Count > 0)
            {
                // Data that cannot be decoded leaves PluginData null through the setter.
                PluginDataString = plgData[0].InnerText;
            }

            // load of external tools data
            XmlNodeList edData = doc.DocumentElement.GetElementsByTagName(externalToolsNodeName);
            if (edData.Count > 0)
            {
                // The node still belongs to the loaded XmlDocument. GetCurrentXml imports a copy
                // of it instead of moving it.
                externalToolsNode = edData[0];
            }

            XmlNodeList reservedIdsList = doc.DocumentElement.GetElementsByTagName("max_string_id");
            if (reservedIdsList.Count > 0)
            {
                // Convert.ToInt32 throws on a non-numeric value.
                reservedIds = Convert.ToInt32(reservedIdsList.Item(0).Attributes["value"].Value);
            }

            // documentDir is restored from the file's folder. ProjectFileName then combines that
            // folder with projectName plus ".sre2", which need not match the name of the file just
            // read.
            documentDir = Path.GetDirectoryName(path);
            // With no edit languages, up to the first three languages are marked used, on top of
            // any using flags read from the file. A file with no languages makes Languages[0]
            // throw.
            if (EditLangs.Count == 0)
            {
                Languages[0].UsingLang = true;
                if (Languages.Count > 1)
                {
                    Languages[1].UsingLang = true;
                }
                if (Languages.Count > 2)
                {
                    Languages[2].UsingLang = true;
                }
            }
            
            // Runs only after the whole tree exists, so every item is in place when each item's
            // link is checked.
            foreach (StringResEditor2.Core.Item item in Root.GetAllDescendantItems())
            {
                item.ValidateLink();
            }

            return doc;
        }

        /// <summary>
        /// Imports the older stringreseditdata format, version 1.0. It reads the project name,
        /// languages and edited languages, creates the image folders, then builds the groups and
        /// items. It returns true or throws.
        /// </summary>
        public bool LoadDocumentFromLegacyFormat(string fileName)
        {
            AccessAndTools.Doc = this;
            XmlTextReader reader = new XmlTextReader(fileName);
            reader.XmlResolver = null;
            XmlDocument doc = new XmlDocument();
            using (reader)
                doc.Load(reader);
            this.ClearDocument();

            // The version attribute is required. The check runs after ClearDocument, so a rejected
            // file still leaves the document cleared.
            if ((doc.DocumentElement.Name != "stringreseditdata") || (doc.DocumentElement.Attributes["version"].Value != "1.0"))
            {
                throw new Exception("Unknown format or corruped data");
            }

            XmlNode node1 = doc.DocumentElement.GetElementsByTagName("ideconfig")[0];
            projectName = node1.Attributes["prjname"].Value;
            documentDir = Path.GetDirectoryName(fileName);

            XmlNode node2;
            // Only direct children of the root element are scanned for language declarations.
            for (node2 = doc.DocumentElement.FirstChild; node2 != null; node2 = node2.NextSibling)
            {
                if (node2.Name == "language")
                {
                    this.Languages.Add(new Language() { Name = node2.Attributes["name"].Value });
                }
            }
            string path = Path.GetDirectoryName(fileName);
            path = Path.Combine(path, "Images");
            Directory.CreateDirectory(path);
            foreach (StringResEditor2.Core.Language lang in this.Languages)
            {
                string langDir = Path.Combine(path, lang.Name);
                Directory.CreateDirectory(langDir);
            }
            foreach (XmlNode xn in doc.DocumentElement.GetElementsByTagName("addeditlang"))
            {
                // Each addeditlang name must match a declared language. Otherwise the null lookup
                // result throws here.
                this.GetLanguageByName(xn.Attributes["name"].Value).UsingLang = true;
            }
            // The file's top group is loaded as a child of the lazily created Root.
            this.LoadGroupFromLegacyFormat(doc.DocumentElement.FirstChild, Root);
            // That first child is promoted to be the real root and detached from the temporary
            // one.
            root = Enumerable.First<StringResEditor2.Core.Group>(root.Groups);
            root.Parent = null;
            return true;
        }

        /// <summary>
        /// Walks up through Parent links and joins the names with "//", root first. Root Demo, then
        /// Menu, then Buttons gives "Demo//Menu//Buttons". FindGroupByDN parses this form.
        /// </summary>
        public string MakeGroupDN(StringResEditor2.Core.Group what)
        {
            string current = string.Empty;
            for (StringResEditor2.Core.Group gr = what; gr != null; gr = gr.Parent)
            {
                if (current != string.Empty)
                {
                    current = gr.Name + "//" + current;
                }
                else
                {
                    current = gr.Name;
                }
            }
            return current;
        }

        /// <summary>
        /// Builds the same path for display, joined by " \ ". Root Demo, then Menu, then Buttons
        /// gives "Demo \ Menu \ Buttons". FindGroupByDN does not parse this form.
        /// </summary>
        public string MakeGroupVerboseDN(StringResEditor2.Core.Group what)
        {
            string current = string.Empty;
            for (StringResEditor2.Core.Group gr = what; gr != null; gr = gr.Parent)
            {
                if (current != string.Empty)
                {
                    current = gr.Name + " \\ " + current;
                }
                else
                {
                    current = gr.Name;
                }
            }
            return current;
        }

        public void NotifyAllGroupsProperty(string propname)
        {
            // Calls FireNotify on every group in pre-order, root included. Items are not notified.
            this.NotifyAllGroupsPropertyRec(this.Root, propname);
        }

        public void NotifyAllItemsProperty(string propname)
        {
            // Notifies every item in the tree, group by group. The groups themselves are not
            // notified.
            this.NotifyAllItemsPropertyRec(this.Root, propname);
        }

        public void ReleaseReservedIDs()
        {
            // After this, GetFirstFreeID starts again from 1 and skips only IDs used in the tree.
            this.reservedIds = 0;
        }

        public void ReserveID(int id)
        {
            // Only raises the threshold and never lowers it. Reserving 3 when it is already 10
            // changes nothing.
            if (this.reservedIds < id)
            {
                this.reservedIds = id;
            }
        }

        public void RestoreReservedIDs()
        {
            // Undoes reservations made since the last SaveReservedIDs.
            this.reservedIds = this.reservedIdsSave;
        }

        public XmlDocument GetCurrentXml()
        {
            // Returns null until a root exists, for example right after ClearDocument.
            if (root == null)
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            // Children are appended in this order: languages, auxfields, export, plugin_data,
            // external tools if any, max_string_id, then the group tree. LoadDocument finds each
            // section by tag name, not by position.
            XmlNode main = doc.CreateNode(XmlNodeType.Element, "stringreseditdata2", string.Empty);

            XmlAttribute pname = doc.CreateAttribute("projectname");
            pname.Value = this.projectName;
            main.Attributes.Append(pname);

            XmlAttribute showAlias = doc.CreateAttribute("showalias");
            showAlias.Value = AccessAndTools.ShowAlias.ToString();
            main.Attributes.Append(showAlias);

            XmlAttribute showComment = doc.CreateAttribute("showcomment");
            showComment.Value = AccessAndTools.ShowComment.ToString();
            main.Attributes.Append(showComment);

            doc.AppendChild(main);
            XmlDeclaration header = doc.CreateXmlDeclaration("1.0", null, null);
            doc.InsertBefore(header, doc.DocumentElement);

            WriteLanguagesList(doc, main);
            WriteAuxFieldsList(doc, main);
            WriteFormatting(doc, main);

            XmlNode plgDataNode = doc.CreateNode(XmlNodeType.Element, "plugin_data", string.Empty);
            // The getter serializes PluginData again on every call.
            plgDataNode.InnerText = PluginDataString;
            main.AppendChild(plgDataNode);
            
            if (externalToolsNode != null)
            {
                // A node from another XmlDocument cannot be appended directly; AppendChild would
                // throw. ImportNode makes a deep copy owned by this document.
                XmlNode extToolsNodeCopy = doc.ImportNode(externalToolsNode, true);
                main.AppendChild(extToolsNodeCopy);
            }

            XmlNode reservedIdsNode = doc.CreateNode(XmlNodeType.Element, "max_string_id", string.Empty);
            XmlAttribute reservedIdsValue = doc.CreateAttribute("value");
            reservedIdsValue.Value = reservedIds.ToString();
            reservedIdsNode.Attributes.Append(reservedIdsValue);
            main.AppendChild(reservedIdsNode);


            this.WriteGroup(doc, main, this.root);
            return doc;
        }

        public void SaveDocument()
        {
            if (this.root == null)
            {
                // The Root getter is bypassed here, so a document that never built a tree is
                // reported instead of saved empty.
                throw new Exception("nothing to save");
            }
            this.SaveDocument(GetCurrentXml());
        }

        public void SaveDocument(XmlDocument doc)
        {
            // Writes indented XML encoded as UTF-16 to ProjectFileName, replacing any existing
            // file.
            XmlTextWriter writer = new XmlTextWriter(this.ProjectFileName, System.Text.Encoding.Unicode);
            writer.Formatting = System.Xml.Formatting.Indented;
            doc.WriteContentTo(writer);
            writer.Close();
            // Updated only after the writer closes, so OriginalXml reflects what was written.
            this.OriginalXml = doc;
        }

        public void SaveReservedIDs()
        {
            // Snapshot for RestoreReservedIDs. Only the latest snapshot is kept.
            this.reservedIdsSave = this.reservedIds;
        }

        public void TranserGroupToGroupEnd(StringResEditor2.Core.Group which, StringResEditor2.Core.Group where)
        {
            // The root has no parent to detach from, so moving it is ignored. Any other group goes
            // to the end of where's subgroups.
            if (which != this.root)
            {
                which.Parent.Groups.Remove(which);
                where.Groups.Add(which);
                which.Parent = where;
            }
        }

        public void TransferItemBeforeOtherItem(StringResEditor2.Core.Item item, StringResEditor2.Core.Item beforeWhich)
        {
            // The item is removed first and the index is looked up afterwards, so the index
            // already reflects the removal within the same group. From [A,B,C], moving C before A
            // gives [C,A,B], and moving A before C gives [B,A,C].
            if (item != beforeWhich)
            {
                item.Parent.Items.Remove(item);
                int i = beforeWhich.Parent.Items.IndexOf(beforeWhich);
                beforeWhich.Parent.Items.Insert(i, item);
                item.Parent = beforeWhich.Parent;
            }
        }

        /// <summary>
        /// Appends the item to the end of group's items. Within its own group, this moves it to the
        /// end.
        /// </summary>
        public void TransferItemToGroupEnd(StringResEditor2.Core.Item item, StringResEditor2.Core.Group group)
        {
            item.Parent.Items.Remove(item);
            group.Items.Add(item);
            item.Parent = group;
        }

        /// <summary>
        /// Adds an empty value under key to every item in the subtree, or removes the key from
        /// each. Groups carry no Aux entries.
        /// </summary>
        private void AddRemoveNewAuxFieldInGroup(StringResEditor2.Core.Group what, string key, bool add)
        {
            foreach(StringResEditor2.Core.Item item in what.Items)
            {
                if (add)
                {
                    item.Aux.Add(key, string.Empty);
                }
                else
                {
                    item.Aux.Remove(key);
                }
            }
            foreach (StringResEditor2.Core.Group group in what.Groups)
            {
                AddRemoveNewAuxFieldInGroup(group, key, add);
            }


        }

        /// <summary>
        /// Adds or removes one language's entries across the subtree. An add gives the group an
        /// empty image, and each item an empty image, an empty value, and false proofread and voice
        /// flags. A remove deletes those same keys.
        /// </summary>
        private void AddRemoveNewLanguageInGroup(StringResEditor2.Core.Group what, string lang, bool add)
        {
            if (add)
            {
                // The indexer overwrites any image entry the group already has under this name.
                what.Images[lang] = string.Empty;
            }
            else
            {
                what.Images.Remove(lang);
            }
            foreach (StringResEditor2.Core.Item item in what.Items)
            {
                if (add)
                {
                    item.Images.Add(lang, string.Empty);
                    item.Value.Add(lang, string.Empty);
                    item.Proofread.Add(lang, false);
                    item.Voice.Add(lang, false);
                }
                else
                {
                    item.Images.Remove(lang);
                    item.Value.Remove(lang);
                    item.Proofread.Remove(lang);
                    item.Voice.Remove(lang);
                }
            }
            foreach (StringResEditor2.Core.Group group in what.Groups)
            {
                AddRemoveNewLanguageInGroup(group, lang, add);
            }
        }

        /// <summary>
        /// Moves each per-language entry from oldName to newName on every group and item in the
        /// subtree. Where no old entry exists, the new key gets the same default an added language
        /// would get.
        /// </summary>
        private void RenameLanguageInGroup(StringResEditor2.Core.Group what, string newName, string oldName)
        {
            if (what.Images.ContainsKey(oldName))
            {
                // The value is copied under the new key before the old key is removed, so the
                // entry is never missing from the dictionary.
                what.Images.Add(newName, what.Images[oldName]);
                what.Images.Remove(oldName);
            }
            else
            {
                what.Images.Add(newName, string.Empty);
            }
            foreach (StringResEditor2.Core.Item item in what.Items)
            {
                if (item.Images.ContainsKey(oldName))
                {
                    item.Images.Add(newName, item.Images[oldName]);
                    item.Images.Remove(oldName);
                }
                else
                {
                    item.Images.Add(newName, string.Empty);
                }

                if (item.Value.ContainsKey(oldName))
                {
                    item.Value.Add(newName, item.Value[oldName]);
                    item.Value.Remove(oldName);
                }
                else
                {
                    item.Value.Add(newName, string.Empty);
                }

                if (item.Proofread.ContainsKey(oldName))
                {
                    item.Proofread.Add(newName, item.Proofread[oldName]);
                    item.Proofread.Remove(oldName);
                }
                else
                {
                    item.Proofread.Add(newName, false);
                }

                if (item.Voice.ContainsKey(oldName))
                {
                    item.Voice.Add(newName, item.Voice[oldName]);
                    item.Voice.Remove(oldName);
                }
                else
                {
                    item.Voice.Add(newName, false);
                }
            }
            foreach (StringResEditor2.Core.Group group in what.Groups)
            {
                RenameLanguageInGroup(group, newName, oldName);
            }
        }

        /// <summary>
        /// Resets the tree, language lists, name and folder. Aux fields, reserved IDs, plugin data,
        /// external tools and formatting are left as they are.
        /// </summary>
        private void ClearDocument()
        {
            this.root = null;
            this.languages = null;
            this.editLangs = null;
            this.projectName = null;
            this.documentDir = null;
        }

        /// <summary>
        /// Collects every item ID in the subtree into stock. CheckIfIdFree and GetFirstFreeID both
        /// use it.
        /// </summary>
        private void ConstructIdSet(StringResEditor2.Core.Group start, HashSet<int> stock)
        {
            foreach (StringResEditor2.Core.Item item in start.Items)
            {
                stock.Add(item.Id);
            }
            foreach (StringResEditor2.Core.Group g in start.Groups)
            {
                this.ConstructIdSet(g, stock);
            }
        }

        private StringResEditor2.Core.Item FindItemByIDRec(int id, StringResEditor2.Core.Group where)
        {
            foreach (StringResEditor2.Core.Item item in where.Items)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            foreach (StringResEditor2.Core.Group g in where.Groups)
            {
                StringResEditor2.Core.Item res = this.FindItemByIDRec(id, g);
                if (res != null)
                {
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Fills where from a group element. The name attribute is required, and inherite_images
        /// defaults to false when absent. Images are seeded empty for every language, then
        /// overwritten by image children. Child group and string elements are loaded recursively in
        /// document order, and Parent is set only after the child's own subtree is loaded.
        /// </summary>
        private void LoadGroup(XmlNode from, StringResEditor2.Core.Group where)
        {
            where.Name = from.Attributes["name"].Value;
            if (from.Attributes["inherite_images"] != null)
            {
                where.InheriteImages = Boolean.Parse(from.Attributes["inherite_images"].Value);
            }
            else
            {
                where.InheriteImages = false;
            }
            foreach (StringResEditor2.Core.Language lang in this.Languages)
            {
                where.Images[lang.Name] = string.Empty;
            }

            foreach (XmlNode xn in from.ChildNodes)
            {
                // An image element may name a language not in the list. It is still stored under
                // that key.
                if (xn.Name == "image")
                {
                    where.Images[xn.Attributes["language"].Value] = xn.Attributes["filename"].Value;
                }
                if (xn.Name == "group")
                {
                    StringResEditor2.Core.Group group1 = new Group(this);
                    this.LoadGroup(xn, group1);
                    group1.Parent = where;
                    where.Groups.Add(group1);
                }
                if (xn.Name == "string")
                {
                    StringResEditor2.Core.Item item1 = new Item(this);
                    this.LoadString(xn, item1);
                    item1.Parent = where;
                    where.Items.Add(item1);
                }
            }
        }

        /// <summary>
        /// Handles one legacy node. A group becomes a child of group, and a text node becomes an
        /// item in it. Any other node passes on to its next sibling. At the top call this skips
        /// nodes such as ideconfig and language until the first group or text is reached.
        /// </summary>
        private void LoadGroupFromLegacyFormat(XmlNode from, StringResEditor2.Core.Group group)
        {
            if (from.Name == "group")
            {
                StringResEditor2.Core.Group group1 = new Group(this);
                group1.Name = from.Attributes["name"].Value;
                group1.Parent = group;
                foreach (StringResEditor2.Core.Language lang in this.Languages)
                {
                    // Per-language image attributes are named with the language as a prefix; for
                    // the language german the attribute is germanimagefilename.
                    if (from.Attributes[lang.Name + "imagefilename"] != null)
                    {
                        group1.Images[lang.Name] = from.Attributes[lang.Name + "imagefilename"].Value;
                    }
                    else
                    {
                        group1.Images[lang.Name] = string.Empty;
                    }
                }
                // The unprefixed imagefilename attribute is required. When it is not empty, it
                // overrides or adds the entry under the key "english".
                if (from.Attributes["imagefilename"].Value != string.Empty)
                {
                    group1.Images["english"] = from.Attributes["imagefilename"].Value;
                }
                foreach (StringResEditor2.Core.Language lang in this.Languages)
                {
                    if (group1.Images[lang.Name] != string.Empty)
                    {
                        // Copies each referenced image from the document folder into
                        // Images/<language>/ under the same relative name. Failures are ignored,
                        // including a missing source or an existing target, since overwrite is
                        // false.
                        string imageInGroupBaseDir = Path.Combine(this.documentDir, group1.Images[lang.Name]);
                        string destFileName = Path.Combine(Path.Combine(Path.Combine(this.documentDir, "Images"), lang.Name), group1.Images[lang.Name]);
                        try
                        {
                            File.Copy(imageInGroupBaseDir, destFileName, false);
                        }
                        catch { }
                    }
                }
                group.Groups.Add(group1);
                if (from.HasChildNodes)
                {
                    for (XmlNode node = from.FirstChild; node != null; node = node.NextSibling)
                    {
                        this.LoadGroupFromLegacyFormat(node, group1);
                    }
                }
            }
            else if (from.Name == "text")
            {
                StringResEditor2.Core.Item item1 = new Item(this);
                item1.Id = Convert.ToInt32(from.Attributes["id"].Value);
                item1.Alias = from.Attributes["alias"].Value;
                item1.Parent = group;
                group.Items.Add(item1);
                foreach (StringResEditor2.Core.Language lang in this.Languages)
                {
                    // Every language needs its own attribute on a text node. Doubled carriage
                    // returns are collapsed, so "\r\r" becomes "\r".
                    item1.Value[lang.Name] = from.Attributes[lang.Name].Value.Replace("\r\r", "\r");
                }
            }
            else if (from.NextSibling != null)
            {
                this.LoadGroupFromLegacyFormat(from.NextSibling, group);
            }
        }

        private void LoadString(XmlNode from, StringResEditor2.Core.Item where)
        {
            where.Load(from);
        }

        private void NotifyAllGroupsPropertyRec(StringResEditor2.Core.Group from, string propname)
        {
            from.FireNotify(propname);
            foreach (StringResEditor2.Core.Group gr in from.Groups)
            {
                this.NotifyAllGroupsPropertyRec(gr, propname);
            }
        }

        private void NotifyAllItemsPropertyRec(StringResEditor2.Core.Group from, string propname)
        {
            foreach (StringResEditor2.Core.Item cur in from.Items)
            {
                cur.FireNotify(propname);
            }
            foreach (StringResEditor2.Core.Group gr in from.Groups)
            {
                this.NotifyAllItemsPropertyRec(gr, propname);
            }
        }

        /// <summary>
        /// Always writes the separate export-xls and export-xml attributes, never the combined
        /// export. A file using the older attribute is converted on its next save.
        /// </summary>
        private void WriteAuxFieldsList(XmlDocument doc, XmlNode root)
        {
            XmlNode main = doc.CreateElement("auxfields", string.Empty);
            foreach (StringResEditor2.Core.Document.AuxFieldInfo afi in this.AuxFields)
            {
                XmlNode typelist = doc.CreateElement("auxfield", string.Empty);
                XmlAttribute fieldName = doc.CreateAttribute("name");
                fieldName.Value = afi.FieldName;
                typelist.Attributes.Append(fieldName);
                XmlAttribute fieldExportXls = doc.CreateAttribute("export-xls");
                fieldExportXls.Value = afi.IsForXlsExport.ToString();
                typelist.Attributes.Append(fieldExportXls);
                XmlAttribute fieldExportXml = doc.CreateAttribute("export-xml");
                fieldExportXml.Value = afi.IsForXmlExport.ToString();
                typelist.Attributes.Append(fieldExportXml);
                XmlAttribute fieldShow = doc.CreateAttribute("show");
                fieldShow.Value = afi.Show.ToString();
                typelist.Attributes.Append(fieldShow);
                XmlAttribute fieldExportOrder = doc.CreateAttribute("export_order");
                fieldExportOrder.Value = afi.SortBy.ToString();
                typelist.Attributes.Append(fieldExportOrder);
                main.AppendChild(typelist);
            }
            root.AppendChild(main);
        }

        private void WriteFormatting(XmlDocument doc, XmlNode root)
        {
            XmlNode exportnode = doc.CreateElement("export");
            XmlAttribute formatattr = doc.CreateAttribute("formatting");
            formatattr.Value = this.Formatting.ExportFormatting;
            exportnode.Attributes.Append(formatattr);
            root.AppendChild(exportnode);
        }

        /// <summary>
        /// Writes a group element with its name, inherite_images flag and images, then one string
        /// element per item, then the subgroups recursively. Items come before subgroups within
        /// each group.
        /// </summary>
        private void WriteGroup(XmlDocument doc, XmlNode parent, StringResEditor2.Core.Group group)
        {
            XmlNode grp = doc.CreateNode(XmlNodeType.Element, "group", string.Empty);
            XmlAttribute grname = doc.CreateAttribute("name");
            grname.Value = group.Name;
            grp.Attributes.Append(grname);
            XmlAttribute inhimg = doc.CreateAttribute("inherite_images");
            inhimg.Value = group.InheriteImages.ToString();
            grp.Attributes.Append(inhimg);
            this.WriteImagesInfo(doc, grp, group);
            foreach (StringResEditor2.Core.Item item in group.Items)
            {
                XmlNode str = doc.CreateNode(XmlNodeType.Element, "string", string.Empty);
                XmlAttribute id = doc.CreateAttribute("id");
                id.Value = Convert.ToString(item.Id);
                str.Attributes.Append(id);
                XmlAttribute alias = doc.CreateAttribute("alias");
                alias.Value = item.Alias;
                str.Attributes.Append(alias);
                XmlAttribute link = doc.CreateAttribute("link");
                // A link of zero or less is written as an empty attribute.
                if (item.Link > 0)
                {
                    link.Value = Convert.ToString(item.Link);
                }
                else
                {
                    link.Value = string.Empty;
                }
                str.Attributes.Append(link);
                // A text element is written for every document language, so each item's Value must
                // hold an entry for each of them. Proofread and voice fall back to false when a
                // key is missing.
                foreach (StringResEditor2.Core.Language lang in item.Doc.Languages)
                {
                    XmlNode text = doc.CreateNode(XmlNodeType.Element, "text", string.Empty);
                    XmlAttribute langatt = doc.CreateAttribute("language");
                    langatt.Value = lang.Name;
                    text.Attributes.Append(langatt);
                    XmlAttribute valatt = doc.CreateAttribute("value");
                    valatt.Value = item.Value[lang.Name];
                    text.Attributes.Append(valatt);
                    XmlAttribute proofread = doc.CreateAttribute("proofread");
                    proofread.Value = Convert.ToString(item.Proofread.ContainsKey(lang.Name) && item.Proofread[lang.Name]);
                    text.Attributes.Append(proofread);
                    XmlAttribute voice = doc.CreateAttribute("voice");
                    voice.Value = Convert.ToString(item.Voice.ContainsKey(lang.Name) && item.Voice[lang.Name]);
                    text.Attributes.Append(voice);
                    str.AppendChild(text);
                }
                foreach (StringResEditor2.Core.Document.AuxFieldInfo afi in item.Doc.AuxFields)
                {
                    XmlNode aux = doc.CreateElement("aux", string.Empty);
                    XmlAttribute fieldname = doc.CreateAttribute("name");
                    fieldname.Value = afi.FieldName;
                    aux.Attributes.Append(fieldname);
                    XmlAttribute fieldval = doc.CreateAttribute("value");
                    // Each document aux field is looked up on the item, so Aux must hold every
                    // field name.
                    fieldval.Value = item.Aux[afi.FieldName];
                    aux.Attributes.Append(fieldval);
                    str.AppendChild(aux);

                }
                this.WriteImagesInfo(doc, str, item);
                grp.AppendChild(str);
            }
            foreach (StringResEditor2.Core.Group g in group.Groups)
            {
                this.WriteGroup(doc, grp, g);
            }
            parent.AppendChild(grp);
        }

        /// <summary>
        /// Writes only non-empty image entries for languages in the document. LoadGroup seeds empty
        /// entries again on load, so those omitted here come back empty.
        /// </summary>
        private void WriteImagesInfo(XmlDocument doc, XmlNode node, StringResEditor2.Core.ItemBase item)
        {
            foreach (StringResEditor2.Core.Language lang in item.Doc.Languages)
            {
                if (!item.Images.ContainsKey(lang.Name)
                    || item.Images[lang.Name] == string.Empty)
                {
                    continue;
                }
                XmlNode imgnode = doc.CreateNode(XmlNodeType.Element, "image", string.Empty);
                XmlAttribute imglang = doc.CreateAttribute("language");
                imglang.Value = lang.Name;
                imgnode.Attributes.Append(imglang);
                XmlAttribute imgfilename = doc.CreateAttribute("filename");
                imgfilename.Value = item.Images[lang.Name];
                imgnode.Attributes.Append(imgfilename);
                node.AppendChild(imgnode);
            }
        }

        private void WriteLanguagesList(XmlDocument doc, XmlNode root)
        {
            XmlNode main = doc.CreateNode(XmlNodeType.Element, "languages", string.Empty);
            // Writes every attribute that LoadDocument reads back, including lastdate as the
            // ToBinary number.
            foreach (StringResEditor2.Core.Language lang in this.languages)
            {
                XmlNode typelist = doc.CreateNode(XmlNodeType.Element, "language", string.Empty);
                XmlAttribute langname = doc.CreateAttribute("name");
                langname.Value = lang.Name;
                typelist.Attributes.Append(langname);
                XmlAttribute langusing = doc.CreateAttribute("using");
                langusing.Value = lang.UsingLang.ToString();
                typelist.Attributes.Append(langusing);
                XmlAttribute from = doc.CreateAttribute("lastuser");
                from.Value = lang.LastModifiedByUser;
                typelist.Attributes.Append(from);
                XmlAttribute to = doc.CreateAttribute("lastdate");
                to.Value = lang.LastModificationTime.ToBinary().ToString();
                typelist.Attributes.Append(to);
                XmlAttribute status = doc.CreateAttribute("status");
                status.Value = lang.Status.ToString();
                typelist.Attributes.Append(status);
                XmlAttribute comment = doc.CreateAttribute("comment");
                comment.Value = lang.Comment;
                typelist.Attributes.Append(comment);
                main.AppendChild(typelist);
            }
            root.AppendChild(main);
        }

        /// <summary>
        /// Reads only the root element, without loading the tree. It returns the project name, or
        /// null when the file is missing, is not well-formed XML, or has another root element.
        /// Other I/O exceptions, such as a missing directory, are not caught.
        /// </summary>
        public static string ReadProjectName(string path)
        {
            string result = null;
            try
            {
                using (XmlReader reader = XmlReader.Create(path))
                {
                    reader.MoveToContent();
                    if (reader.Name == "stringreseditdata2")
                    {
                        result = reader.GetAttribute("projectname");
                    }
                }
            }
            catch (FileNotFoundException) { }
            catch (XmlException) { }

            return result;
        }

        /// <summary>
        /// Describes one auxiliary field. Instances are compared by reference wherever collections
        /// use Contains.
        /// </summary>
        public class AuxFieldInfo
        {
            /// <summary>
            /// These defaults apply to any flag that LoadDocument cannot read from the file.
            /// </summary>
            public AuxFieldInfo()
            {
                this.IsForXmlExport = true;
                this.IsForXlsExport = true;
                this.SortBy = false;
                this.FieldName = string.Empty;
                this.Show = true;
            }

            public string FieldName { get; set; }

            public bool IsForXlsExport { get; set; }

            public bool IsForXmlExport { get; set; }

            public bool SortBy { get; set; }

            public bool Show { get; set; }
        }

        public class FormattingInfo
        {
            public FormattingInfo()
            {
                // Default used until a file's export element or CreateNewDocument sets another
                // value.
                this.ExportFormatting = "Hierarchical game XML";
            }
            public string ExportFormatting { get; set; }
        }
    }
}
