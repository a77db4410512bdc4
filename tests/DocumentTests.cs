/*
 * Exercises the string-resource project model end to end. Each test builds a project in a
 * disposable TempFolder, then drives Document, its group and item tree, languages, the project
 * lock and the plugin XML proxies. It checks the resulting state and the files on disk. Most tests
 * start from NewDocument, so the project path, the Proj root name and the single welcome string
 * are predictable. The round-trip tests either save and reload, or convert to a plugin proxy and
 * back, and compare both sides. The plugin test copies this assembly into a Plugins folder so that
 * TestFormatPlugin is picked up as a format plugin.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Common.PluginsSupport.XmlProxies;
using StringResEditor2.Core;
using StringResEditor2.Core.PluginsSupport;
using Xunit;

public class DocumentTests
{
    /// <summary>
    /// Creates project Proj under the temp folder with the hierarchical export formatting. The
    /// order of the languages passed in matters: the tests show LanguagesNames comes back sorted,
    /// while the first two given become the edit languages.
    /// </summary>
    static Document NewDocument(TempFolder folder, params string[] languages)
    {
        return Document.CreateNewDocument("Proj", folder.Path, new Collection<string>(languages), "Hierarchical game XML");
    }

    [Fact]
    public void CreateNewDocumentMakesTheProjectAndRefusesAnExistingFolder()
    {
        using (var folder = new TempFolder())
        {
            // ko, en, de are passed in that order to show both rules at once: LanguagesNames is
            // sorted to de, en, ko, while EditLangs keeps the first two in the given order, ko
            // then en.
            var doc = NewDocument(folder, "ko", "en", "de");

            var dir = Path.Combine(folder.Path, "Proj");
            Assert.True(Directory.Exists(Path.Combine(dir, "Images")));
            Assert.Equal(Path.Combine(dir, "Proj.sre2"), doc.ProjectFileName);
            Assert.Equal("Proj", Document.ReadProjectName(doc.ProjectFileName));
            Assert.Equal(new[] { "de", "en", "ko" }, doc.LanguagesNames);
            Assert.Equal(new[] { "ko", "en" }, doc.EditLangs.Select(l => l.Name));
            Assert.Equal("Welcome to SRE2", doc.Root.Items.Single().Alias);
            // After a reload from disk the edit languages read en, ko, which is the sorted order
            // rather than the creation order.
            var reopened = new Document();
            reopened.LoadDocument(doc.ProjectFileName);
            Assert.Equal(new[] { "en", "ko" }, reopened.EditLangs.Select(l => l.Name));

            // A second project with the same name in the same folder must fail, because the Proj
            // directory already exists.
            var ex = Assert.Throws<Exception>(() => NewDocument(folder, "en"));
            Assert.Contains("already exist", ex.Message);
        }
    }

    /// <summary>
    /// Saved-project fixture. The {0} placeholder receives a DateTime.ToBinary value. The first aux
    /// field uses the single export attribute and the second uses the split export-xml and
    /// export-xls attributes. String 5 links to string 1, and string 6 links to an id that does not
    /// exist.
    /// </summary>
    const string SavedProject = @"<?xml version=""1.0""?>
<stringreseditdata2 projectname=""Game"" showalias=""True"" showcomment=""False"">
  <languages>
    <language name=""en"" using=""True"" lastuser=""alice"" lastdate=""{0}"" status=""Final"" comment=""base"" />
    <language name=""ko"" using=""False"" status=""Beta"" />
  </languages>
  <auxfields>
    <auxfield name=""note"" export=""False"" show=""True"" export_order=""True"" />
    <auxfield name=""ctx"" export-xml=""True"" export-xls=""False"" show=""False"" />
  </auxfields>
  <export formatting=""Flat XML"" />
  <external_tools_node><tool name=""spell"" /></external_tools_node>
  <max_string_id value=""7"" />
  <group name=""Game"" inherite_images=""False"">
    <image language=""en"" filename=""root.png"" />
    <string id=""1"" alias=""hello"" link="""">
      <text language=""en"" value=""Hello"" proofread=""True"" voice=""False"" />
      <text language=""ko"" value=""Annyeong"" voice=""True"" />
      <aux name=""note"" value=""greeting"" />
      <aux name=""ctx"" value="""" />
    </string>
    <group name=""Menu"" inherite_images=""True"">
      <string id=""5"" alias=""linked"" link=""1"">
        <text language=""en"" value="""" /><text language=""ko"" value="""" />
        <aux name=""note"" value="""" /><aux name=""ctx"" value="""" />
        <image language=""ko"" filename=""menu.png"" />
      </string>
      <string id=""6"" alias=""dangling"" link=""99"">
        <text language=""en"" value=""Lost"" /><text language=""ko"" value="""" />
        <aux name=""note"" value="""" /><aux name=""ctx"" value="""" />
      </string>
    </group>
  </group>
</stringreseditdata2>";

    [Fact]
    public void LoadDocumentReadsEverythingAndASavedCopyLoadsTheSame()
    {
        using (var folder = new TempFolder())
        {
            var date = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var file = folder.File("Game.sre2", string.Format(SavedProject, date.ToBinary()));
            var doc = new Document();
            doc.LoadDocument(file);

            var en = doc.GetLanguageByName("en");
            // Only en is an edit language, because ko is saved with using set to False.
            Assert.Equal(new[] { "en" }, doc.EditLangs.Select(l => l.Name));
            Assert.Equal(Language.TranslationStatus.Final, en.Status);
            Assert.Equal("base", en.Comment);
            Assert.Equal("alice", en.LastModifiedByUser);
            Assert.Equal(date, en.LastModificationTime);
            Assert.Equal(Language.TranslationStatus.Beta, doc.GetLanguageByName("ko").Status);
            // The single export=False attribute clears both the XML and the XLS flag, and
            // export_order is read back as SortBy.
            Assert.False(doc.AuxFields[0].IsForXmlExport || doc.AuxFields[0].IsForXlsExport);
            Assert.True(doc.AuxFields[0].SortBy && doc.AuxFields[0].Show);
            Assert.True(doc.AuxFields[1].IsForXmlExport);
            Assert.False(doc.AuxFields[1].IsForXlsExport || doc.AuxFields[1].Show);
            Assert.Equal("Flat XML", doc.Formatting.ExportFormatting);
            Assert.Equal("root.png", doc.Root.Images["en"]);

            var hello = doc.FindItemByID(1);
            Assert.Equal("Annyeong", hello.Value["ko"]);
            Assert.True(hello.Proofread["en"]);
            Assert.True(hello.Voice["ko"]);
            Assert.Equal("greeting", hello.Aux["note"]);
            var menu = doc.FindGroupByDN("Game//Menu");
            Assert.True(menu.InheriteImages);
            Assert.Equal("menu.png", doc.FindItemByID(5).Images["ko"]);
            // Link 1 resolves, so the linked string shows its target's Hello as First. The
            // dangling link 99 reads back as 0.
            Assert.Equal(1, doc.FindItemByID(5).Link);
            Assert.Equal("Hello", doc.FindItemByID(5).First);
            Assert.Equal(0, doc.FindItemByID(6).Link);
            // max_string_id is 7, so the first free id is 8, even though the highest id present in
            // the tree is 6.
            Assert.Equal(8, doc.GetFirstFreeID());

            // Plugin state is set before the snapshot so that it has to survive the save and
            // reload. The file is deleted first, which proves SaveDocument writes a fresh file.
            doc.PluginData = "plugin state";
            var before = doc.GetCurrentXml().OuterXml;
            // The external tools node is carried into the generated XML unchanged.
            Assert.Contains("<tool name=\"spell\" />", before);
            File.Delete(file);
            doc.SaveDocument();
            var copy = new Document();
            copy.LoadDocument(file);
            Assert.Equal("plugin state", copy.PluginData);
            Assert.Equal(before, copy.GetCurrentXml().OuterXml);
            // A PluginDataString made from a Version is rejected by both Document and
            // DocumentXmlProxy, leaving PluginData null, whereas one made from a List<string> is
            // restored with its contents.
            var foreign = new Document { PluginData = new Version(1, 2) }.PluginDataString;
            copy.PluginDataString = foreign;
            Assert.Null(copy.PluginData);
            Assert.Null(new DocumentXmlProxy { PluginDataString = foreign }.PluginData);
            copy.PluginDataString = new Document { PluginData = new List<string> { "kept" } }.PluginDataString;
            Assert.Equal(new[] { "kept" }, (List<string>)copy.PluginData);

            var changes = new List<string>();
            // Item 5 links to item 1, so editing item 1 must also raise a First change on the
            // linked item.
            copy.FindItemByID(5).PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
            copy.FindItemByID(1).First = "Hi";
            Assert.Contains("First", changes);

            // The older stringreseditdata root element is not the saved format, and LoadDocument
            // rejects it with this exact message.
            var other = folder.File("other.sre2", "<?xml version=\"1.0\"?><stringreseditdata projectname=\"x\" />");
            Assert.Equal("Unknown format or corruped data", Assert.Throws<Exception>(() => new Document().LoadDocument(other)).Message);
        }
    }

    [Fact]
    public void LegacyImportReadsLanguagesGroupsImagesAndTexts()
    {
        using (var folder = new TempFolder())
        {
            // Changes the root of an unrelated Document beforehand; the import below must still
            // give its own root the name Old and no parent.
            new Document().Root.Name = "another open document";
            // The source images sit next to the legacy file, and the import copies them into
            // Images under a folder per language.
            folder.File("pic.png", "en picture");
            folder.File("ko.png", "ko picture");
            // Legacy layout: languages use full names, the edit language comes from addeditlang,
            // and texts are attributes named after their language. Per-language images use a
            // language-prefixed imagefilename attribute, while the plain imagefilename lands on
            // english here.
            var file = folder.File("old.xml", @"<?xml version=""1.0""?>
<stringreseditdata version=""1.0"">
  <ideconfig prjname=""Old"" />
  <language name=""english"" />
  <language name=""korean"" />
  <addeditlang name=""korean"" />
  <group name=""Old"" imagefilename="""">
    <group name=""Menu"" imagefilename=""pic.png"" koreanimagefilename=""ko.png"">
      <text id=""3"" alias=""start"" english=""Start&#13;&#13;now"" korean=""Sijak"" />
    </group>
  </group>
</stringreseditdata>");

            var doc = new Document();
            Assert.True(doc.LoadDocumentFromLegacyFormat(file));

            Assert.Equal("Old", doc.ProjectName);
            Assert.Equal("Old", doc.Root.Name);
            Assert.Null(doc.Root.Parent);
            Assert.Equal(new[] { "korean" }, doc.EditLangs.Select(l => l.Name));
            var menu = doc.Root.Groups.Single();
            Assert.Equal("pic.png", menu.Images["english"]);
            Assert.Equal("ko picture", File.ReadAllText(Path.Combine(folder.Path, "Images", "korean", "ko.png")));
            Assert.Equal("en picture", File.ReadAllText(Path.Combine(folder.Path, "Images", "english", "pic.png")));
            var start = doc.FindItemByID(3);
            Assert.Equal("start", start.Alias);
            // The two carriage-return entities in the source collapse to a single \r in the
            // imported text.
            Assert.Equal("Start\rnow", start.Value["english"]);
            // First shows the korean text, because korean is the only edit language.
            Assert.Equal("Sijak", start.First);
        }
    }

    [Fact]
    public void TheTreeIsEditedFoundAndNumbered()
    {
        using (var folder = new TempFolder())
        {
            var doc = NewDocument(folder, "en");
            var root = doc.Root;
            var welcome = root.Items.Single();
            var menu = root.InsertDefaultGroup("Menu");
            var second = menu.InsertDefaultItem();
            var third = menu.InsertDefaultItemAt(0);
            // InsertDefaultItem appends id 2, and InsertDefaultItemAt(0) puts id 3 in front, so
            // ids follow the free-id counter rather than the position.
            Assert.Equal(new[] { 3, 2 }, menu.Items.Select(i => i.Id));
            Assert.Same(menu, second.Parent);

            // A group DN joins names with //, and the verbose form uses a spaced backslash meant
            // for display.
            Assert.Equal("Proj//Menu", doc.MakeGroupDN(menu));
            Assert.Equal("Proj \\ Menu", doc.MakeGroupVerboseDN(menu));
            Assert.Same(menu, doc.FindGroupByDN("Proj//Menu"));
            Assert.Same(root, doc.FindGroupByDN(doc.MakeGroupDN(root)));
            Assert.Null(doc.FindGroupByDN("Proj//Missing"));
            // A path whose first segment is not the root name finds nothing.
            Assert.Null(doc.FindGroupByDN("Other//Menu"));
            Assert.Same(second, doc.FindItemByID(2));
            Assert.Null(doc.FindItemByID(-1));

            // Id 0 is never free, id 2 is taken, and an empty Document reports 1 as free.
            Assert.False(doc.CheckIfIdFree(0));
            Assert.False(doc.CheckIfIdFree(2));
            Assert.True(doc.CheckIfIdFree(4));
            Assert.True(new Document().CheckIfIdFree(1));
            // Reserving 10 moves the first free id to 11. Releasing reservations brings it back to
            // 4, one past the highest used id 3, while real ids stay taken.
            doc.ReserveID(10);
            Assert.False(doc.CheckIfIdFree(10));
            Assert.Equal(11, doc.GetFirstFreeID());
            doc.ReleaseReservedIDs();
            Assert.False(doc.CheckIfIdFree(2));
            Assert.Equal(4, doc.GetFirstFreeID());

            // Worked example: $2 is replaced by string 2's en text, World, and $$ produces a
            // literal dollar, so $$5 becomes $5.
            second.Value["en"] = "World";
            Assert.Equal("Hello World! costs $5, World", doc.FormatStringByID("Hello $2! costs $$5, $2", "en"));

            doc.SaveReservedIDs();
            // CopyMyself(false) keeps the original ids 3 and 2 and the texts, without attaching
            // the copy anywhere.
            var copy = menu.CopyMyself(false);
            Assert.Equal(new[] { 3, 2 }, copy.Items.Select(i => i.Id));
            Assert.Equal("World", copy.Items[1].Value["en"]);
            // The attached clone gets a (copy) suffix, sits right after menu and receives new ids
            // 5 and 6, which leaves 7 as the first free id.
            var clone = menu.CloneMyselfAndAttachToParent();
            Assert.Equal("Menu (copy)", clone.Name);
            Assert.Equal(new[] { menu, clone }, root.Groups);
            Assert.Equal(new[] { 5, 6 }, clone.Items.Select(i => i.Id));
            Assert.Equal("World", clone.Items[1].Value["en"]);
            Assert.Equal(5, doc.GetFirstFreeID() - 2);

            // The first group cannot move up and the last cannot move down; the root has no
            // siblings and refuses both moves.
            Assert.False(menu.MoveMyselfUp());
            Assert.True(clone.MoveMyselfUp());
            Assert.Equal(new[] { clone, menu }, root.Groups);
            Assert.False(menu.MoveMyselfDown());
            Assert.True(clone.MoveMyselfDown());
            Assert.False(root.MoveMyselfUp());

            // Once clone is moved under menu, root is its ancestor through menu.
            doc.TranserGroupToGroupEnd(clone, menu);
            Assert.Same(clone, menu.Groups.Single());
            Assert.True(clone.IsMyAncestor(root));
            // Moves welcome's sibling in front of it, then sends welcome to the end of clone,
            // which also changes welcome's Parent.
            doc.TransferItemBeforeOtherItem(second, welcome);
            Assert.Equal(new[] { second, welcome }, root.Items);
            doc.TransferItemToGroupEnd(welcome, clone);
            Assert.Same(clone, welcome.Parent);
            Assert.Equal(welcome, clone.Items.Last());
        }
    }

    [Fact]
    public void LanguagesAreAddedRenamedRemovedAndEditedByNumber()
    {
        using (var folder = new TempFolder())
        {
            var doc = NewDocument(folder, "en", "ko");
            var item = doc.Root.Items.Single();
            var en = doc.GetLanguageByName("en");

            // Adding a language gives every existing item an empty text for it and creates its
            // Images subfolder.
            doc.AddLanguage(new Language { Name = "de" });
            Assert.Equal(new[] { "de", "en", "ko" }, doc.LanguagesNames);
            Assert.Equal(string.Empty, item.Value["de"]);
            Assert.True(Directory.Exists(Path.Combine(doc.DocumentDir, "Images", "de")));

            // Resetting the time lets the test see that editing First stamps the edit language's
            // modification time.
            en.LastModificationTime = DateTime.MinValue;
            // ChangeProofread(0) sets the first edit language's flag, and writing First clears it
            // again.
            item.ChangeProofread(0);
            Assert.True(item.ProofreadFirst);
            item.First = "Hi";
            Assert.Equal("Hi", item.Value["en"]);
            Assert.False(item.ProofreadFirst);
            Assert.NotEqual(DateTime.MinValue, en.LastModificationTime);
            item.VoiceSecond = true;
            Assert.True(item.Voice["ko"]);
            // With only two edit languages, the third and fourth slots return placeholder text,
            // ignore writes and report not proofread.
            Assert.Equal("Third lang not set", item.Third);
            Assert.Equal("Fourth lang not set", item.Fourth);
            item.Third = "ignored";
            Assert.False(item.ProofreadThird);
            Assert.DoesNotContain("ignored", item.Value.Values);

            // Renaming moves the key in the texts, voice and images dictionaries and renames the
            // Images folder. The renamed language stays in its edit slot, so VoiceSecond still
            // holds.
            item.Images["ko"] = "ko.png";
            var ko = doc.GetLanguageByName("ko");
            doc.RenameLanguage("fr", ko);
            Assert.Equal("fr", ko.Name);
            Assert.Equal(new[] { "de", "en", "fr" }, doc.LanguagesNames);
            Assert.Equal("ko.png", item.Images["fr"]);
            Assert.True(item.Voice["fr"]);
            Assert.False(item.Value.ContainsKey("ko"));
            Assert.True(item.VoiceSecond);
            Assert.True(Directory.Exists(Path.Combine(doc.DocumentDir, "Images", "fr")));
            Assert.False(Directory.Exists(Path.Combine(doc.DocumentDir, "Images", "ko")));
            doc.SaveDocument();

            doc.RemoveLanguage("de");
            Assert.Equal(new[] { "en", "fr" }, doc.LanguagesNames);
            Assert.False(item.Value.ContainsKey("de"));

            ItemBase owner;
            // Until InheriteImages is set, GetImage returns the item's own empty image and the
            // item as owner. Once it is set, GetImage walks up to the root's image and reports the
            // root as owner.
            doc.Root.Images["en"] = "root.png";
            Assert.Equal(string.Empty, item.GetImage("en", out owner));
            Assert.Same(item, owner);
            item.InheriteImages = true;
            Assert.Equal("root.png", item.GetImage("en", out owner));
            Assert.Same(doc.Root, owner);
        }
    }

    [Fact]
    public void LinkedStringsShowTheirTargetAndAreReadOnly()
    {
        using (var folder = new TempFolder())
        {
            var doc = NewDocument(folder, "en");
            var target = doc.Root.Items.Single();
            target.First = "A";
            var linked = doc.Root.InsertDefaultItem();
            var chained = doc.Root.InsertDefaultItem();
            var changes = new List<string>();
            linked.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            // chained links to linked, which links to target, so reads follow the whole chain and
            // chained shows A.
            linked.Link = target.Id;
            chained.Link = linked.Id;
            Assert.Equal("A", chained.First);
            changes.Clear();
            target.First = "B";
            Assert.Contains("First", changes);
            // A linked string is read-only, and setting its First throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => linked.First = "x");

            // Checking target against chained reports a cycle, because chained already reaches
            // target through linked. Id 0 never forms a cycle, and chained against target does not
            // either, since target links nowhere.
            Assert.True(target.CheckLinkCycle(chained.Id));
            Assert.False(target.CheckLinkCycle(0));
            Assert.False(chained.CheckLinkCycle(target.Id));

            // Unlinking copies the text that was showing, B, into the item's own value.
            chained.Link = 0;
            Assert.Equal("B", chained.Value["en"]);
            // A link to an id that does not exist is not kept and reads back as 0.
            linked.Link = 99;
            Assert.Equal(0, linked.Link);

            linked.Link = target.Id;
            // Removing the target leaves the link in place, and First then shows the invalid-link
            // marker.
            doc.Root.RemoveItem(target);
            Assert.Equal("!!Invalid link!!", linked.First);
        }
    }

    [Fact]
    public void TheProjectLockIsTakenOnceReadAndRemoved()
    {
        using (var folder = new TempFolder())
        {
            var doc = NewDocument(folder, "en");
            // Two DocumentLock instances on one project. The second one sees the lock file, cannot
            // take it, and reads the first one's user, project and time.
            var mine = new DocumentLock(doc);
            Assert.False(mine.CheckForLockFile());
            Assert.True(mine.CreateFileLock());
            Assert.True(mine.IsLockedByMe);

            var theirs = new DocumentLock(doc);
            Assert.True(theirs.CheckForLockFile());
            Assert.False(theirs.CreateFileLock());
            var info = theirs.ReadLockFile();
            // The lock records the Windows identity name of the current process.
            Assert.Equal(System.Security.Principal.WindowsIdentity.GetCurrent().Name, info.UserName);
            Assert.Equal("Proj", info.ProjectName);
            Assert.False(string.IsNullOrEmpty(info.LockTime));

            // The owner removes the file, and after that neither instance sees a lock.
            Assert.True(mine.RemoveLockFile());
            Assert.False(theirs.CheckForLockFile());
        }
    }

    [Fact]
    public void PluginXmlCarriesTheDocumentBothWays()
    {
        using (var folder = new TempFolder())
        {
            var doc = NewDocument(folder, "en", "ko");
            // Adds an aux field with XLS export turned off, so the proxy round trip can show that
            // the flag survives.
            doc.AuxFields.Add(new Document.AuxFieldInfo { FieldName = "note", IsForXlsExport = false });
            var item = doc.Root.InsertDefaultGroup("Menu").InsertDefaultItem();
            item.Aux["note"] = "n";
            item.Value["en"] = "Play";
            doc.Root.Items.Single(i => i.Id == 1).Aux["note"] = string.Empty;

            var proxy = new DocumentXmlProxy();
            proxy.Fill(doc);
            // Serialises the proxy to XML and parses it back, the same form a plugin receives and
            // returns.
            var xml = Common.PluginsSupport.XmlHelper.DocumentXmlProxyToXml(proxy);
            var back = Common.PluginsSupport.XmlHelper.XmlToDocumentXmlProxy(xml);
            Assert.Equal(new[] { "en", "ko" }, back.Languages);
            Assert.False(back.AuxFields.Single().IsForXlsExport);
            var menuProxy = (GroupXmlProxy)back.Root.Data[0];
            var itemProxy = (ItemXmlProxy)menuProxy.Data.Single();
            Assert.Equal("Play", itemProxy.TextsByLangs["en"].Text);
            Assert.Equal("n", itemProxy.TextsByAux["note"].Text);
            // GetFreeId(true) returns the last id handed out, which is 0 before any.
            // GetFreeId(false) hands out the next unused id: 3, then 4, because ids 1 and 2 are in
            // use.
            Assert.Equal(0, back.GetFreeId(true));
            Assert.Equal(3, back.GetFreeId(false));
            Assert.Equal(3, back.GetFreeId(true));
            Assert.Equal(4, back.GetFreeId(false));

            // Applying the proxy replaces the languages with en and fr, adds the fr text and the
            // link, and keeps the en and note values. ko leaves the edit languages, so Second
            // falls back to its placeholder.
            back.Languages = new List<string> { "en", "fr" };
            itemProxy.Texts.Add(new TextXmlProxy { Language = "fr", Text = "Jouer" });
            itemProxy.Link = 1;
            back.ToDocument(doc);
            Assert.Equal(new[] { "en", "fr" }, doc.LanguagesNames);
            var menu = doc.FindGroupByDN("Proj//Menu");
            Assert.Equal("Jouer", menu.Items.Single().Value["fr"]);
            Assert.Equal(1, menu.Items.Single().Link);
            Assert.Equal("Play", doc.FindItemByID(item.Id).Value["en"]);
            Assert.Equal("n", doc.FindItemByID(item.Id).Aux["note"]);
            Assert.Equal(new[] { "en" }, doc.EditLangs.Select(l => l.Name));
            Assert.Equal("Second lang not set", menu.Items.Single().Second);

            var auxFields = doc.AuxFields;
            back.Languages = new List<string> { "en", "ko" };
            back.AuxFields.Add(new AuxFieldXmlProxy { Name = "note" });
            var ex = Assert.Throws<Exception>(() => back.ToDocument(doc));
            Assert.Equal("Duplicate aux record 'note'", ex.Message);
            Assert.Equal(new[] { "en", "fr" }, doc.LanguagesNames);
            Assert.Same(auxFields, doc.AuxFields);
        }
    }

    [Fact]
    public void PluginsInThePluginsFolderImportAndExportTheirFormat()
    {
        // Copies this test assembly into Plugins under the application base so the connector
        // discovers TestFormatPlugin. The folder is deleted in finally.
        var pluginsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
        Directory.CreateDirectory(pluginsPath);
        File.Copy(typeof(DocumentTests).Assembly.Location, Path.Combine(pluginsPath, "TestPlugin.dll"), true);
        try
        {
            using (var folder = new TempFolder())
            {
                // PluginConnector is reached through reflection on the Document assembly, and Init
                // is called twice to show that a repeated init still lists the test format.
                var connector = typeof(Document).Assembly.GetType("StringResEditor2.Core.PluginsSupport.PluginConnector");
                connector.GetMethod("Init").Invoke(null, null);
                connector.GetMethod("Init").Invoke(null, null);
                Assert.Contains(TestFormatPlugin.FormatsString, (string[])connector.GetProperty("Formats").GetValue(null));

                var doc = NewDocument(folder, "en");
                var other = doc.Formatting.ExportFormatting;
                doc.Formatting.ExportFormatting = TestFormatPlugin.FormatsString;
                doc.Root.Items.Single().Value["en"] = "Play";
                // Import passes the document XML to the plugin, whose Import swaps Play for Jouer,
                // and the result comes back into the document.
                Assert.True((bool)connector.GetMethod("Import").Invoke(null, new object[] { doc }));
                Assert.Equal("Jouer", doc.Root.Items.Single().Value["en"]);
                // Export stores the plugin's return value as the document's PluginData.
                connector.GetMethod("Export").Invoke(null, new object[] { doc, true });
                Assert.Equal("exported", doc.PluginData);

                doc.Formatting.ExportFormatting = other;
                object imported = null;
                // With a format that no plugin handles, Import returns false and logs a
                // not-supported error naming the format.
                var errors = Host.Logged(() => imported = connector.GetMethod("Import").Invoke(null, new object[] { doc }));
                Assert.False((bool)imported);
                Assert.Contains(errors, line => line.Contains("Format \"" + other + "\" not supported"));
            }
        }
        finally
        {
            Directory.Delete(pluginsPath, true);
        }
    }
}

/// <summary>A format plugin: the test copies this assembly into the Plugins folder.</summary>
public static class TestFormatPlugin
{
    /// <summary>
    /// This is the format name the connector lists and matches against ExportFormatting.
    /// </summary>
    public static string FormatsString { get { return "Test plugin format"; } }

    public static bool HasImportForm { get { return true; } }

    /// <summary>
    /// Returns the document XML with Play replaced by Jouer, which the test then reads back as the
    /// en text.
    /// </summary>
    public static string Import(string fileName, string xml)
    {
        return xml.Replace("Play", "Jouer");
    }

    /// <summary>
    /// Whatever this returns becomes the document's PluginData.
    /// </summary>
    public static object Export(string fileName, string xml, bool quick)
    {
        return "exported";
    }
}
