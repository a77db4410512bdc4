/*
 * Models a string-resource project as a tree of groups that hold items, plus an XML lock file kept
 * beside the project file. DocumentLock builds the lock path from the owning Document's
 * ProjectFileName and remembers whether this instance wrote the file. Group and Item both derive
 * from ItemBase, which carries the owning Document, per-language image names, the parent Group and
 * property-change notification. Each Item stores text, proofread and voice data per language name
 * and exposes ten numbered slots mapped onto positions in Doc.EditLangs. When an item's Link is
 * positive, those slots read through to the linked item instead. New item IDs come from the
 * document's free-ID and reservation calls, and ValidateLink runs after loading so links can
 * resolve.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace  StringResEditor2.Core
{
    /// <summary>
    /// Holds at most one lock per instance: CreateFileLock throws while isLockedByMe is set, and
    /// RemoveLockFile clears it.
    /// </summary>
    public class DocumentLock
    {
        /// <summary>
        /// No file is touched here; the instance starts owning no lock until CreateFileLock
        /// succeeds.
        /// </summary>
        public DocumentLock(Document doc)
        {
            this.doc = doc;

            isLockedByMe = false;
        }

        /// <summary>
        /// Runs at garbage collection, not at a fixed point, and deletes the lock file only when
        /// this instance created it and has not yet removed it.
        /// </summary>
        ~DocumentLock()
        {
            if (isLockedByMe)
            {
                RemoveLockFile();
            }
        }

        /// <summary>
        /// Result of ReadLockFile. ProjectName comes from the owning Document rather than from the
        /// file, and LockTime is the raw text that was written.
        /// </summary>
        public class LockInfo
        {
            public string ProjectName { get; set; }
            public string UserName { get; set; }
            public string LockTime { get; set; }
        }

        /// <summary>
        /// 파일 락 여부 확인
        /// </summary>
        /// <returns>true: 락이 이미 존재함, false: 락 정보 없음</returns>
        public bool CheckForLockFile()
        {
            // The result rests on existence alone, so a lock made by this same instance also gives
            // true; IsLockedByMe tells the two cases apart.
            return File.Exists(GetLockFileName());
        }

        // 파일 락 만들기
        public bool CreateFileLock()
        {
            // A second call while holding the lock throws instead of returning false, so callers
            // check IsLockedByMe or call RemoveLockFile first.
            if (isLockedByMe)
            {
                throw new Exception("Already locked");
            }

            // Anything thrown inside this block is logged and reported as false, and isLockedByMe
            // keeps its old value.
            try
            {
                // An existing lock file, whoever made it, is never overwritten; the call simply
                // fails.
                if (CheckForLockFile())
                {
                    return false;
                }

                XmlTextWriter tw;
                // Creating the writer creates or truncates the file at the lock path and writes it
                // in UTF-16 (Encoding.Unicode).
                tw = new XmlTextWriter(GetLockFileName(), Encoding.Unicode);
                tw.Formatting = Formatting.Indented;

                // <root>
                XmlDocument doc = new XmlDocument();
                // ReadLockFile rejects any file whose root element has a different name, so the
                // two must stay in step.
                XmlNode root = doc.CreateElement("stringreseditlock", String.Empty);
                doc.AppendChild(root);

                XmlDeclaration xmldecl;
                // The declaration goes before the root so that it is written first.
                xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
                doc.InsertBefore(xmldecl, doc.DocumentElement);

                // <info username=... locktime=...>
                XmlNode project;
                project = doc.CreateElement("info");

                XmlAttribute username;
                username = doc.CreateAttribute("username");
                username.Value =  System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                project.Attributes.Append(username);

                XmlAttribute locktime;
                locktime = doc.CreateAttribute("locktime");
                // The time is stored as text in the current culture's format. ReadLockFile hands
                // it back unparsed, so it is for display only.
                locktime.Value = Convert.ToString(DateTime.Now);
                project.Attributes.Append(locktime);

                root.AppendChild(project);

                // Writes the declaration and root through the indented writer; Close flushes the
                // file and releases it.
                doc.WriteContentTo(tw);
                tw.Close();

                // Ownership is recorded only after the file has been fully written and closed.
                isLockedByMe = true;
                return true;
            }
            catch (Exception e)
            {
                LogModule<LogModuleConfigs.Global>.e("Exception {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Unlike CreateFileLock and RemoveLockFile, this method catches nothing. A missing,
        /// unreadable or malformed lock file raises its exception to the caller.
        /// </summary>
        public LockInfo ReadLockFile()
        {
            XmlTextReader tr = new XmlTextReader(GetLockFileName());
            XmlDocument doc = new XmlDocument();
            using (tr)
                doc.Load(tr);

            // Only the root element name is checked before the attributes are read.
            if (doc.DocumentElement.Name != "stringreseditlock")
            {
                throw new Exception("Unknown format or corruped lock file");
            }

            // Only the first info element is used, and both of its attributes are read as plain
            // strings.
            XmlNode info = doc.DocumentElement.GetElementsByTagName("info")[0];
            string userName = info.Attributes["username"].Value;
            string lockTime = info.Attributes["locktime"].Value;

            LockInfo tmp = new LockInfo
            {
                UserName = userName,
                LockTime = lockTime,
                ProjectName = this.doc.ProjectName,
            };

            return tmp;
        }

        /// <summary>
        /// Deletes the lock path whether or not this instance created it. File.Delete does not
        /// throw for a missing file, so that case also returns true. Errors such as denied access
        /// are logged and return false with ownership unchanged.
        /// </summary>
        public bool RemoveLockFile()
        {
            try
            {
                File.Delete(GetLockFileName());
                isLockedByMe = false;

                return true;
            }
            catch (Exception e)
            {
                LogModule<LogModuleConfigs.Global>.e("Exception {0}", e);
                return false;
            }
        }

        private string GetLockFileName()
        {
            // For example, ProjectFileName "strings.xml" gives "strings.xml.lock".
            return doc.ProjectFileName + lockExt;
        }

        public bool IsLockedByMe
        {
            get
            {
                return isLockedByMe;
            }
        }

        private const string lockExt = ".lock";
        private Document doc;
        private bool isLockedByMe;
    }

    /// <summary>
    /// A tree node holding child groups and items. Unlike an item, a group gets InheriteImages set
    /// to false at construction.
    /// </summary>
    public class Group : ItemBase
    {
        public Group(Document doc) : base(doc)
        {
            InheriteImages = false;
        }

        /// <summary>
        /// Depth-first order: this group's own items come first, then each subgroup's items in
        /// collection order. A group with items A, B and a subgroup holding C returns A, B, C. The
        /// list is new, so changing it leaves the tree untouched.
        /// </summary>
        public List<Item> GetAllDescendantItems()
        {
            List<Item> res = Items.ToList();
            foreach (var g in Groups)
            {
                res.AddRange(g.GetAllDescendantItems());
            }
            return res;
        }

        private ObservableCollection<Group> groups;
        /// <summary>
        /// Created on first access, so it is never null.
        /// </summary>
        public ObservableCollection<Group> Groups
        {
            get
            {
                if (groups == null)
                {
                    groups = new ObservableCollection<Group>();
                }

                return groups;
            }
        }

        private ObservableCollection<Item> items;
        public ObservableCollection<Item> Items
        {
            get
            {
                if (items == null)
                {
                    items = new ObservableCollection<Item>();
                }

                return items;
            }
        }

        private string name;
        /// <summary>
        /// The getter replaces a null name with an empty string. The setter raises Name only when
        /// the value really changes.
        /// </summary>
        public string Name
        {
            get
            {
                if (name == null)
                {
                    name = String.Empty;
                }

                return name;
            }

            set
            {
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Deep copy that shares the same Parent reference but is not added to that parent's
        /// Groups. Items are copied with Item.CopyMyself and, when createNewIds is set, get a fresh
        /// ID. Every copied ID goes to Doc.ReserveID before the next item asks GetFirstFreeID.
        /// Subgroups are copied recursively with the same flag and re-parented onto the copy.
        /// </summary>
        public Group CopyMyself(bool createNewIds)
        {
            Group tmp = new Group(Doc);
            tmp.Name = Name;
            tmp.Parent = Parent;
            tmp.InheriteImages = InheriteImages;

            foreach (var item in Items)
            {
                var newItem = item.CopyMyself();
                if (createNewIds)
                {
                    newItem.Id = Doc.GetFirstFreeID();
                }

                // Runs for kept IDs as well as fresh ones. The reservation is made before the loop
                // moves on to the next item's GetFirstFreeID call.
                Doc.ReserveID(newItem.Id);
                newItem.Parent = tmp;

                tmp.Items.Add(newItem);
            }

            foreach (var group in Groups)
            {
                Group newGrp = group.CopyMyself(createNewIds);

                newGrp.Parent = tmp;
                tmp.Groups.Add(newGrp);
            }

            foreach (Language lang in Doc.Languages)
            {
                // Only languages in Doc.Languages are copied. This group's Images must have a key
                // for each of them, or the Dictionary indexer throws KeyNotFoundException.
                tmp.Images[lang.Name] = Images[lang.Name];
            }

            return tmp;
        }

        /// <summary>
        /// The new group gets an empty image name for every document language and is appended last.
        /// InsertGroup sets its Parent.
        /// </summary>
        public Group InsertDefaultGroup(string name)
        {
            Group tmp = new Group(Doc);
            tmp.Name = name;

            foreach (Language lang in Doc.Languages)
            {
                tmp.Images[lang.Name] = String.Empty;
            }

            InsertGroup(tmp);
            return tmp;
        }

        public Item InsertDefaultItem()
        {
            // NewDefaultItem fills the fields; InsertItem appends the item last, sets its Parent
            // and raises Items.
            Item tmp = NewDefaultItem();
            InsertItem(tmp);
            return tmp;
        }

        public Item InsertDefaultItemAt(int index)
        {
            Item tmp = NewDefaultItem();

            // With Count 3, an index of 5 appends at position 3 and returns before the Items
            // notification below. An index of 3 goes through Insert at the same position and
            // raises Items. A negative index throws from Insert.
            if (index > Items.Count)
            {
                Items.Add(tmp);
                return tmp;
            }

            Items.Insert(index, tmp);

            NotifyPropertyChanged("Items");

            return tmp;
        }

        /// <summary>
        /// Parent is set before the add. The group is not removed from any earlier parent's Groups;
        /// callers that move a group must remove it there themselves.
        /// </summary>
        public void InsertGroup(Group group)
        {
            group.Parent = this;
            Groups.Add(group);
            NotifyPropertyChanged("Groups");
        }

        public void InsertItem(Item item)
        {
            item.Parent = this;
            Items.Add(item);
            NotifyPropertyChanged("Items");
        }

        /// <summary>
        /// Walks up the Parent chain starting one level above this group, so a group never counts
        /// as its own ancestor. Callers can use this to check whether placing a group under another
        /// would make the tree loop.
        /// </summary>
        public bool IsMyAncestor(Group who)
        {
            Group tmp = Parent;
            while (tmp != null)
            {
                if (tmp == who)
                {
                    return true;
                }

                tmp = tmp.Parent;
            }

            return false;
        }

        /// <summary>
        /// Requires a parent, so a root group cannot be cloned this way. The reservation state is
        /// saved, a copy is made with fresh IDs (each reserved as it is taken), and the copy is
        /// placed after the original. Doc.RestoreReservedIDs then returns the reservation state
        /// saved at the start.
        /// </summary>
        public Group CloneMyselfAndAttachToParent()
        {
            Doc.SaveReservedIDs();
            Group tmp = CopyMyself(true);
            // For example, "Menu" becomes "Menu (copy)".
            tmp.Name = Name + " (copy)";
            // Placed directly after the original: an original at index 2 puts the copy at index 3,
            // and later siblings shift down by one.
            Parent.Groups.Insert(Parent.Groups.IndexOf(this) + 1, tmp);
            Doc.RestoreReservedIDs();

            return tmp;
        }

        /// <summary>
        /// Returns false for a root group or for the last sibling. With 4 siblings, index 3 fails
        /// and index 1 moves to 2. ObservableCollection.Move raises its own collection change.
        /// </summary>
        public bool MoveMyselfDown()
        {
            if (Parent == null)
            {
                return false;
            }

            int idx = Parent.Groups.IndexOf(this);
            if (idx == Parent.Groups.Count - 1)
            {
                return false;
            }

            Parent.Groups.Move(idx, idx + 1);
            return true;
        }

        /// <summary>
        /// Mirror of MoveMyselfDown: returns false for a root group or for the first sibling,
        /// otherwise swaps with the previous sibling.
        /// </summary>
        public bool MoveMyselfUp()
        {
            if (Parent == null)
            {
                return false;
            }

            int idx = Parent.Groups.IndexOf(this);
            if (idx == 0)
            {
                return false;
            }

            Parent.Groups.Move(idx, idx - 1);

            return true;
        }

        /// <summary>
        /// Removing a group that is not a child does nothing beyond the notification. The removed
        /// group's Parent is left as it was.
        /// </summary>
        public void RemoveGroup(Group what)
        {
            Groups.Remove(what);
            NotifyPropertyChanged("Groups");
        }

        public void RemoveItem(Item what)
        {
            Items.Remove(what);
            NotifyPropertyChanged("Items");
        }

        /// <summary>
        /// Builds an item without adding it to Items. Its ID comes from GetFirstFreeID and is not
        /// reserved here. Text is empty for every document language and every document aux field,
        /// and the Item constructor has already filled images and flags.
        /// </summary>
        private Item NewDefaultItem()
        {
            Item tmp = new Item(Doc);

            tmp.Id = Doc.GetFirstFreeID();
            tmp.Parent = this;

            foreach (Language lang in Doc.Languages)
            {
                tmp.Value[lang.Name] = String.Empty;
            }

            foreach (var af in Doc.AuxFields)
            {
                tmp.Aux[af.FieldName] = String.Empty;
            }

            tmp.Alias = String.Empty;

            return tmp;
        }
    }

    /// <summary>
    /// One string entry. Per-language data is keyed by language name, and the numbered properties
    /// select a language by its position in Doc.EditLangs.
    /// </summary>
    public class Item : ItemBase
    {
        /// <summary>
        /// Link starts at 0, meaning unlinked. Images, Proofread and Voice get a default for each
        /// document language, but Value, Aux, Alias and Comment are left for the caller to fill.
        /// </summary>
        internal Item(Document doc) : base(doc)
        {
            link = 0;

            foreach (Language lang in Doc.Languages)
            {
                Images[lang.Name] = String.Empty;
                Proofread[lang.Name] = false;
                Voice[lang.Name] = false;
            }
        }

        private string comment;
        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                if (comment != value)
                {
                    comment = value;
                    NotifyPropertyChanged("Comment");
                }
            }
        }

        private string alias;
        public string Alias
        {
            get
            {
                return alias;
            }
            set
            {
                if (alias != value)
                {
                    alias = value;
                    NotifyPropertyChanged("Alias");
                }
            }
        }

        private Dictionary<string, string> aux;
        public Dictionary<string, string> Aux
        {
            get
            {
                if (aux == null)
                {
                    aux = new Dictionary<string, string>();
                }

                return aux;
            }
        }

        /// <summary>
        /// Zero-based slot indices shared by Doc.EditLangs and AccessAndTools.Numbers: First uses 0
        /// and Tenth uses 9.
        /// </summary>
        private int firstNum = 0;
        private int secondNum = 1;
        private int thirdNum = 2;
        private int fourthNum = 3;
        private int fifthNum = 4;
        private int sixthNum = 5;
        private int seventhNum = 6;
        private int eighthNum = 7;
        private int ninthNum = 8;
        private int tenthNum = 9;

        /// <summary>
        /// Reads through NumberedGet only when EditLangs has an entry at this slot; otherwise it
        /// returns a placeholder ending in " lang not set". The setter silently ignores writes to a
        /// missing slot. With 2 edit languages, First and Second hold real text and Third shows the
        /// placeholder.
        /// </summary>
        public string First
        {
            get
            {
                if (Doc.EditLangs.Count > firstNum)
                {
                    return NumberedGet(firstNum);
                }
                else
                {
                    return AccessAndTools.Numbers[firstNum] + " lang not set";
                }
            }

            set
            {
                if (Doc.EditLangs.Count > firstNum)
                {
                    NumberedSet(firstNum, AccessAndTools.Numbers[firstNum], value);
                }
            }
        }

        /// <summary>
        /// Reads false for a missing slot. Writes go through NumberedSetProofread and raise
        /// "Proofread" plus the slot name, the same name that Link and ValidateLink refresh.
        /// </summary>
        public bool ProofreadFirst
        {
            get
            {
                return (Doc.EditLangs.Count > firstNum) ? NumberedGetProofread(firstNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > firstNum)
                {
                    NumberedSetProofread(firstNum, "Proofread" + AccessAndTools.Numbers[firstNum], value);
                }
            }
        }

        /// <summary>
        /// Same as ProofreadFirst but works on the Voice dictionary and raises "Voice" plus the
        /// slot name.
        /// </summary>
        public bool VoiceFirst
        {
            get
            {
                return (Doc.EditLangs.Count > firstNum) ? NumberedGetVoice(firstNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > firstNum)
                {
                    NumberedSetVoice(firstNum, "Voice" + AccessAndTools.Numbers[firstNum], value);
                }
            }
        }

        /// <summary>
        /// Second through Tenth repeat the First, ProofreadFirst and VoiceFirst blocks with slot
        /// indices 1 through 9. A change to one block has to be made in all ten.
        /// </summary>
        public string Second
        {
            get
            {
                if (Doc.EditLangs.Count > secondNum)
                {
                    return NumberedGet(secondNum);
                }
                else
                {
                    return AccessAndTools.Numbers[secondNum] + " lang not set";
                }
            }

            set
            {
                if (Doc.EditLangs.Count > secondNum)
                {
                    NumberedSet(secondNum, AccessAndTools.Numbers[secondNum], value);
                }
            }
        }

        public bool ProofreadSecond
        {
            get
            {
                return (Doc.EditLangs.Count > secondNum) ? NumberedGetProofread(secondNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > secondNum)
                {
                    NumberedSetProofread(secondNum, "Proofread" + AccessAndTools.Numbers[secondNum], value);
                }
            }
        }

        public bool VoiceSecond
        {
            get
            {
                return (Doc.EditLangs.Count > secondNum) ? NumberedGetVoice(secondNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > secondNum)
                {
                    NumberedSetVoice(secondNum, "Voice" + AccessAndTools.Numbers[secondNum], value);
                }
            }
        }

        public string Third
        {
            get
            {
                if (Doc.EditLangs.Count > thirdNum)
                {
                    return NumberedGet(thirdNum);
                }
                else
                {
                    return AccessAndTools.Numbers[thirdNum] + " lang not set";
                }
            }

            set
            {
                if (Doc.EditLangs.Count > thirdNum)
                {
                    NumberedSet(thirdNum, AccessAndTools.Numbers[thirdNum], value);
                }
            }
        }

        public bool ProofreadThird
        {
            get
            {
                return (Doc.EditLangs.Count > thirdNum) ? NumberedGetProofread(thirdNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > thirdNum)
                {
                    NumberedSetProofread(thirdNum, "Proofread" + AccessAndTools.Numbers[thirdNum], value);
                }
            }
        }

        public bool VoiceThird
        {
            get
            {
                return (Doc.EditLangs.Count > thirdNum) ? NumberedGetVoice(thirdNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > thirdNum)
                {
                    NumberedSetVoice(thirdNum, "Voice" + AccessAndTools.Numbers[thirdNum], value);
                }
            }
        }

        public string Fourth
        {
            get
            {
                if (Doc.EditLangs.Count > fourthNum)
                {
                    return NumberedGet(fourthNum);
                }
                else
                {
                    return AccessAndTools.Numbers[fourthNum] + " lang not set";
                }
            }

            set
            {
                if (Doc.EditLangs.Count > fourthNum)
                {
                    NumberedSet(fourthNum, AccessAndTools.Numbers[fourthNum], value);
                }
            }
        }

        public bool ProofreadFourth
        {
            get
            {
                return (Doc.EditLangs.Count > fourthNum) ? NumberedGetProofread(fourthNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > fourthNum)
                {
                    NumberedSetProofread(fourthNum, "Proofread" + AccessAndTools.Numbers[fourthNum], value);
                }
            }
        }

        public bool VoiceFourth
        {
            get
            {
                return (Doc.EditLangs.Count > fourthNum) ? NumberedGetVoice(fourthNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > fourthNum)
                {
                    NumberedSetVoice(fourthNum, "Voice" + AccessAndTools.Numbers[fourthNum], value);
                }
            }
        }

        public string Fifth
        {
            get
            {
                if (Doc.EditLangs.Count > fifthNum)
                {
                    return NumberedGet(fifthNum);
                }
                else
                {
                    return AccessAndTools.Numbers[fifthNum] + " lang not set";
                }
            }

            set
            {
                if (Doc.EditLangs.Count > fifthNum)
                {
                    NumberedSet(fifthNum, AccessAndTools.Numbers[fifthNum], value);
                }
            }
        }

        public bool ProofreadFifth
        {
            get
            {
                return (Doc.EditLangs.Count > fifthNum) ? NumberedGetProofread(fifthNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > fifthNum)
                {
                    NumberedSetProofread(fifthNum, "Proofread" + AccessAndTools.Numbers[fifthNum], value);
                }
            }
        }

        public bool VoiceFifth
        {
            get
            {
                return (Doc.EditLangs.Count > fifthNum) ? NumberedGetVoice(fifthNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > fifthNum)
                {
                    NumberedSetVoice(fifthNum, "Voice" + AccessAndTools.Numbers[fifthNum], value);
                }
            }
        }

        public string Sixth
        {
            get
            {
                if (Doc.EditLangs.Count > sixthNum)
                {
                    return NumberedGet(sixthNum);
                }
                else
                {
                    return AccessAndTools.Numbers[sixthNum] + " lang not set";
                }
            }

            set
            {
                if (Doc.EditLangs.Count > sixthNum)
                {
                    NumberedSet(sixthNum, AccessAndTools.Numbers[sixthNum], value);
                }
            }
        }

        public bool ProofreadSixth
        {
            get
            {
                return (Doc.EditLangs.Count > sixthNum) ? NumberedGetProofread(sixthNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > sixthNum)
                {
                    NumberedSetProofread(sixthNum, "Proofread" + AccessAndTools.Numbers[sixthNum], value);
                }
            }
        }

        public bool VoiceSixth
        {
            get
            {
                return (Doc.EditLangs.Count > sixthNum) ? NumberedGetVoice(sixthNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > sixthNum)
                {
                    NumberedSetVoice(sixthNum, "Voice" + AccessAndTools.Numbers[sixthNum], value);
                }
            }
        }

        public string Seventh
        {
            get
            {
                if (Doc.EditLangs.Count > seventhNum)
                {
                    return NumberedGet(seventhNum);
                }
                else
                {
                    return AccessAndTools.Numbers[seventhNum] + " lang not set";
                }
            }

            set
            {
                if (Doc.EditLangs.Count > seventhNum)
                {
                    NumberedSet(seventhNum, AccessAndTools.Numbers[seventhNum], value);
                }
            }
        }

        public bool ProofreadSeventh
        {
            get
            {
                return (Doc.EditLangs.Count > seventhNum) ? NumberedGetProofread(seventhNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > seventhNum)
                {
                    NumberedSetProofread(seventhNum, "Proofread" + AccessAndTools.Numbers[seventhNum], value);
                }
            }
        }

        public bool VoiceSeventh
        {
            get
            {
                return (Doc.EditLangs.Count > seventhNum) ? NumberedGetVoice(seventhNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > seventhNum)
                {
                    NumberedSetVoice(seventhNum, "Voice" + AccessAndTools.Numbers[seventhNum], value);
                }
            }
        }

        public string Eighth
        {
            get
            {
                if (Doc.EditLangs.Count > eighthNum)
                {
                    return NumberedGet(eighthNum);
                }
                else
                {
                    return AccessAndTools.Numbers[eighthNum] + " lang not set";
                }
            }

            set
            {
                if (Doc.EditLangs.Count > eighthNum)
                {
                    NumberedSet(eighthNum, AccessAndTools.Numbers[eighthNum], value);
                }
            }
        }

        public bool ProofreadEighth
        {
            get
            {
                return (Doc.EditLangs.Count > eighthNum) ? NumberedGetProofread(eighthNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > eighthNum)
                {
                    NumberedSetProofread(eighthNum, "Proofread" + AccessAndTools.Numbers[eighthNum], value);
                }
            }
        }

        public bool VoiceEighth
        {
            get
            {
                return (Doc.EditLangs.Count > eighthNum) ? NumberedGetVoice(eighthNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > eighthNum)
                {
                    NumberedSetVoice(eighthNum, "Voice" + AccessAndTools.Numbers[eighthNum], value);
                }
            }
        }

        public string Ninth
        {
            get
            {
                if (Doc.EditLangs.Count > ninthNum)
                {
                    return NumberedGet(ninthNum);
                }
                else
                {
                    return AccessAndTools.Numbers[ninthNum] + " lang not set";
                }
            }

            set
            {
                if (Doc.EditLangs.Count > ninthNum)
                {
                    NumberedSet(ninthNum, AccessAndTools.Numbers[ninthNum], value);
                }
            }
        }

        public bool ProofreadNinth
        {
            get
            {
                return (Doc.EditLangs.Count > ninthNum) ? NumberedGetProofread(ninthNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > ninthNum)
                {
                    NumberedSetProofread(ninthNum, "Proofread" + AccessAndTools.Numbers[ninthNum], value);
                }
            }
        }

        public bool VoiceNinth
        {
            get
            {
                return (Doc.EditLangs.Count > ninthNum) ? NumberedGetVoice(ninthNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > ninthNum)
                {
                    NumberedSetVoice(ninthNum, "Voice" + AccessAndTools.Numbers[ninthNum], value);
                }
            }
        }

        /// <summary>
        /// The last slot, index 9; it shows real text only when at least ten edit languages are
        /// set.
        /// </summary>
        public string Tenth
        {
            get
            {
                if (Doc.EditLangs.Count > tenthNum)
                {
                    return NumberedGet(tenthNum);
                }
                else
                {
                    return AccessAndTools.Numbers[tenthNum] + " lang not set";
                }
            }

            set
            {
                if (Doc.EditLangs.Count > tenthNum)
                {
                    NumberedSet(tenthNum, AccessAndTools.Numbers[tenthNum], value);
                }
            }
        }

        public bool ProofreadTenth
        {
            get
            {
                return (Doc.EditLangs.Count > tenthNum) ? NumberedGetProofread(tenthNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > tenthNum)
                {
                    NumberedSetProofread(tenthNum, "Proofread" + AccessAndTools.Numbers[tenthNum], value);
                }
            }
        }

        public bool VoiceTenth
        {
            get
            {
                return (Doc.EditLangs.Count > tenthNum) ? NumberedGetVoice(tenthNum) : false;
            }

            set
            {
                if (Doc.EditLangs.Count > tenthNum)
                {
                    NumberedSetVoice(tenthNum, "Voice" + AccessAndTools.Numbers[tenthNum], value);
                }
            }
        }

        private int id;
        /// <summary>
        /// Raises Id only on a real change. Group.CopyMyself replaces it when fresh IDs are wanted.
        /// </summary>
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                if (id != value)
                {
                    id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }



        #region Linking

        private int link;
        /// <summary>
        /// Runs in order: unhook the old target, store the value, then resolve and hook the new
        /// target. A value of 0, a negative value or an ID with no matching item is stored as 0, so
        /// no unresolved positive link is kept. Every numbered text and Proofread name is then
        /// raised, because the slots now read from a different source.
        /// </summary>
        public int Link
        {
            get
            {
                return link;
            }
            set
            {
                if (link == value)
                {
                    return;
                }

                // Unhook
                var prevLink = link > 0 ? Doc.FindItemByID(link) : null;
                if(prevLink != null)
                {
                    prevLink.PropertyChanged -= LinkedItemPropertyChanged;
                }

                // Assign
                link = value;

                // Hook
                var newLink = link > 0 ? Doc.FindItemByID(link) : null;
                // For example, setting 42 when no item has ID 42, or setting -1, leaves link at 0.
                if (newLink == null)
                {
                    link = 0;
                }
                else
                {
                    newLink.PropertyChanged += LinkedItemPropertyChanged;
                }


                // Runs only when a valid link is being dropped. The walk follows Link from the old
                // target to the first item with Link 0 or below, so with this → A → B it copies
                // B's texts into this item's Value. Only Value is copied; Proofread and Voice keep
                // this item's own entries.
                if (prevLink != null && newLink == null)
                {
                    // Make copy
                    Item tmp = prevLink;
                    while (tmp != null && tmp.Link > 0)
                    {
                        tmp = Doc.FindItemByID(tmp.Link);
                    }
                    if (tmp != null)
                    {
                        foreach (KeyValuePair<string, string> kvp in tmp.Value)
                        {
                            Value[kvp.Key] = kvp.Value;
                        }
                    }
                }

                NotifyPropertyChanged("Link");
                foreach (string num in AccessAndTools.Numbers)
                {
                    NotifyPropertyChanged(num);
                    NotifyPropertyChanged("Proofread" + num);
                }
            }
        }

        /// <summary>
        /// Re-raises, under this item, any numbered text name the target raises. Chains therefore
        /// propagate: if A links to B and B links to C, a change to C's First reaches A through B.
        /// Names not in AccessAndTools.Numbers, including Proofread and Voice names, are not
        /// forwarded.
        /// </summary>
        public void LinkedItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (string num in AccessAndTools.Numbers)
            {
                if (e.PropertyName == num)
                {
                    NotifyPropertyChanged(num);
                }
            }
        }

        #endregion

        private Dictionary<string, string> value;
        /// <summary>
        /// Keyed by language name. NumberedGet and NumberedSet index the backing field directly, so
        /// it must have been created through this property before they run.
        /// </summary>
        public Dictionary<string, string> Value
        {
            get
            {
                if (value == null)
                {
                    value = new Dictionary<string, string>();
                }

                return value;
            }
        }

        private Dictionary<string, bool> proofread;
        public Dictionary<string, bool> Proofread
        {
            get
            {
                if (proofread == null)
                {
                    proofread = new Dictionary<string, bool>();
                }

                return proofread;
            }
        }

        private Dictionary<string, bool> voice;
        public Dictionary<string, bool> Voice
        {
            get
            {
                if (voice == null)
                {
                    voice = new Dictionary<string, bool>();
                }

                return voice;
            }
        }

        /// <summary>
        /// Copies Id and Link unchanged, and Link goes through the setter, so the copy hooks onto
        /// the same target. Parent is shared but the copy is not inserted anywhere. This item needs
        /// keys for every document language and every aux field, or the Dictionary indexers throw.
        /// </summary>
        public Item CopyMyself()
        {
            Item tmp = new Item(Doc);

            tmp.Alias = Alias;
            tmp.Comment = Comment;
            tmp.Id = Id;
            tmp.Link = Link;
            tmp.Parent = Parent;

            foreach (Language lang in Doc.Languages)
            {
                tmp.Value[lang.Name] = Value[lang.Name];
                tmp.Images[lang.Name] = Images[lang.Name];
                tmp.Proofread[lang.Name] = Proofread[lang.Name];
                tmp.Voice[lang.Name] = Voice[lang.Name];
            }

            foreach (var af in Doc.AuxFields)
            {
                tmp.Aux[af.FieldName] = Aux[af.FieldName];
            }

            return tmp;
        }

        /// <summary>
        /// Reports whether pointing this item at the given ID would close a loop; non-positive IDs
        /// give false. The seen set starts with this item's ID. The walk follows each item's link,
        /// but on reaching this item it follows the proposed ID instead of the current one. Passing
        /// this item's own ID is found at once, so it gives true. With this = 1, item = 2 and 2
        /// linking to 1, the walk visits 2, reaches 1 and returns true.
        /// </summary>
        public bool CheckLinkCycle(int item)
        {
            if (item <= 0)
            {
                return false;
            }

            Dictionary<int, string> tmp = new Dictionary<int, string>(5);
            tmp.Add(id, null);

            Item tmpItem = Doc.FindItemByID(item);
            // An unlinked target, or a missing one, ends the chain at once, so no loop is
            // possible.
            if (tmpItem == null || ((tmpItem != this) && tmpItem.Link <= 0))
            {
                return false;
            }

            do
            {
                if (tmp.ContainsKey(tmpItem.id))
                {
                    return true;
                }

                tmp.Add(tmpItem.id, null);
                tmpItem = Doc.FindItemByID(tmpItem != this ? tmpItem.link : item);

            } while (tmpItem != null && (tmpItem == this || tmpItem.link > 0));

            // If we are here, is not cyclic

            return false;
        }

        /// <summary>
        /// A linked item asks its target for the same slot index, recursively along the chain. A
        /// target that cannot be found yields "!!Invalid link!!". An unlinked item reads its own
        /// text for EditLangs[num], and a missing key throws KeyNotFoundException.
        /// </summary>
        private string NumberedGet(int num)
        {
            if (link > 0)
            {
                Item item = Doc.FindItemByID(link);
                if (item == null)
                {
                    return "!!Invalid link!!";
                }
                else
                {
                    return item.NumberedGet(num);
                }
            }

            return value[Doc.EditLangs[num].Name];
        }

        /// <summary>
        /// Follows links like NumberedGet. A target that cannot be found, or a language with no
        /// entry, reads as false instead of throwing.
        /// </summary>
        private bool NumberedGetProofread(int num)
        {
            if (link > 0)
            {
                Item item = Doc.FindItemByID(link);
                if (item == null)
                {
                    return false;
                }
                else
                {
                    return item.NumberedGetProofread(num);
                }
            }

            Language lang = Doc.EditLangs[num];
            return (Proofread.ContainsKey(lang.Name) ? Proofread[lang.Name] : false);

        }

        /// <summary>
        /// Same rules as NumberedGetProofread, applied to the Voice dictionary.
        /// </summary>
        private bool NumberedGetVoice(int num)
        {
            if (link > 0)
            {
                Item item = Doc.FindItemByID(link);
                if (item == null)
                {
                    return false;
                }
                else
                {
                    return item.NumberedGetVoice(num);
                }
            }

            Language lang = Doc.EditLangs[num];
            return (Voice.ContainsKey(lang.Name) ? Voice[lang.Name] : false);

        }

        /// <summary>
        /// Linked items are read-only, so every numbered text setter throws for them. An unchanged
        /// value does nothing. The parameter shadows the field, which is why the field is written
        /// as this.value.
        /// </summary>
        private void NumberedSet(int num, string verbose, string value)
        {
            if (link > 0)
            {
                // Linked items cannot be changed
                throw new NotSupportedException("Not supported");
            }

            if (this.value[Doc.EditLangs[num].Name] != value)
            {
                this.value[Doc.EditLangs[num].Name] = value;
                NotifyPropertyChanged(verbose);
                // Any text change clears that language's proofread mark and raises its Proofread
                // name, then marks the edit language as modified.
                NumberedSetProofread(num, "Proofread" + verbose, false);

                Doc.EditLangs[num].OnModified();
            }
        }

        /// <summary>
        /// Toggles the mark for one slot and throws for linked items. A language with no entry is
        /// left alone. Unlike NumberedSet, it does not call OnModified on the language.
        /// </summary>
        public void ChangeProofread(int num)
        {
            if (link > 0)
            {
                throw new NotSupportedException("Not supported");
            }

            Language lang = Doc.EditLangs[num];
            if (Proofread.ContainsKey(lang.Name))
            {
                Proofread[lang.Name] = !Proofread[lang.Name];
                NotifyPropertyChanged("Proofread" + AccessAndTools.Numbers[num]);
            }
        }

        /// <summary>
        /// Adds the key when missing and raises the name only when it adds the key or changes the
        /// value.
        /// </summary>
        private void NumberedSetProofread(int num, string verbose, bool value)
        {
            if (link > 0)
            {
                // Cannot be changed
                throw new NotSupportedException("Not supported");
            }

            Language lang = Doc.EditLangs[num];
            if (!Proofread.ContainsKey(lang.Name) || Proofread[lang.Name] != value)
            {
                Proofread[lang.Name] = value;
                NotifyPropertyChanged(verbose);
            }
        }

        /// <summary>
        /// Same rules as NumberedSetProofread, applied to the Voice dictionary.
        /// </summary>
        private void NumberedSetVoice(int num, string verbose, bool value)
        {
            if (link > 0)
            {
                // Cannot be changed
                throw new NotSupportedException("Not supported");
            }

            Language lang = Doc.EditLangs[num];
            if (!Voice.ContainsKey(lang.Name) || Voice[lang.Name] != value)
            {
                Voice[Doc.EditLangs[num].Name] = value;
                NotifyPropertyChanged(verbose);
            }
        }

        /// <summary>
        /// The private fields are written directly during load, so no change notifications fire.
        /// ValidateLink must run after every item is loaded so that links can resolve and the link
        /// handler is hooked.
        /// </summary>
        public void Load(XmlNode from)
        {
            // The id, alias and link attributes must all be present; a non-numeric id makes
            // Convert.ToInt32 throw.
            id = Convert.ToInt32(from.Attributes["id"].Value);
            alias = from.Attributes["alias"].Value;
            int temp;
            // A link such as "" or "abc" leaves link at the constructor's 0. A link such as "17"
            // is stored but not hooked until ValidateLink runs.
            if (Int32.TryParse(from.Attributes["link"].Value, out temp))
            {
                link = temp;
            }

            // Clears every document language first, so a language with no image element ends with
            // an empty name.
            foreach (Language lang in Doc.Languages)
            {
                Images[lang.Name] = String.Empty;
            }

            // Child elements are matched by exact name, and any other name is skipped. Languages
            // outside Doc.Languages are still stored when they appear.
            foreach (XmlNode node in from.ChildNodes)
            {
                if (node.Name == "image")
                {
                    Images[node.Attributes["language"].Value] = node.Attributes["filename"].Value;
                }

                if (node.Name == "text")
                {
                    string lang = node.Attributes["language"].Value;
                    Value[lang] = node.Attributes["value"].Value;

                    // A missing proofread or voice attribute means false. Convert.ToBoolean
                    // accepts "True" or "false" in any letter case.
                    XmlAttribute tmp = node.Attributes["proofread"];
                    if (tmp != null)
                    {
                        Proofread[lang] = Convert.ToBoolean(tmp.Value);
                    }
                    else
                    {
                        Proofread[lang] = false;
                    }

                    tmp = node.Attributes["voice"];
                    if (tmp != null)
                    {
                        Voice[lang] = Convert.ToBoolean(tmp.Value);
                    }
                    else
                    {
                        Voice[lang] = false;
                    }
                }

                if (node.Name == "aux")
                {
                    // Aux values are keyed by the name attribute, and a repeated name keeps the
                    // last value.
                    Aux[node.Attributes["name"].Value] = node.Attributes["value"].Value;
                }
            }
        }

        /// <summary>
        /// Clears links whose target does not exist, hooks LinkedItemPropertyChanged to the target
        /// as the Link setter does, and refreshes the bindings.
        /// </summary>
        public void ValidateLink()
        {
            // Eliminate illegal links

            if (link == 0)
            {
                // An unlinked item returns here and raises no notifications.
                return;
            }

            // A negative stored link finds nothing and is reset to 0 here as well.
            var item = link > 0 ? Doc.FindItemByID(link) : null;
            if (item == null)
            {
                link = 0;
            }
            else
            {
                item.PropertyChanged += LinkedItemPropertyChanged;
            }

            NotifyPropertyChanged("Link");
            foreach (string num in AccessAndTools.Numbers)
            {
                NotifyPropertyChanged(num);
                NotifyPropertyChanged("Proofread" + num);
            }

        }
    }

    /// <summary>
    /// Shared base for groups and items. It provides change notification, per-language image names,
    /// the parent link and the owning document.
    /// </summary>
    public class ItemBase : INotifyPropertyChanged
    {
        public ItemBase(Document doc)
        {
            this.doc = doc;
            // AccessAndTools.Doc is reassigned on every construction, so it holds the document of
            // the most recently built group or item.
            AccessAndTools.Doc = doc;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Document Doc
        {
            get
            {
                return doc;
            }
        }

        private Dictionary<string, string> images;
        public Dictionary<string, string> Images
        {
            get
            {
                if (images == null)
                {
                    images = new Dictionary<string, string>();
                }

                return images;
            }
        }

        /// <summary>
        /// Null for a root group; Group.MoveMyselfUp and Group.MoveMyselfDown treat null as "cannot
        /// move".
        /// </summary>
        public Group Parent { get; set; }

        /// <summary>
        /// False unless set. Groups set it in their constructor, and Item leaves the default.
        /// </summary>
        public bool InheriteImages { get; set; }

        /// <summary>
        /// Lets other code in the same assembly raise a notification by name on this object.
        /// </summary>
        internal void FireNotify(string what)
        {
            NotifyPropertyChanged(what);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns this object's own image name when it is not empty. Otherwise, when inheriting
        /// and a parent exists, it asks the parent recursively and reports through imageOwner which
        /// object supplied the value. If an item's entry is empty and its parent group has "a.png",
        /// the result is "a.png" with the parent as owner. A lang key missing from Images throws
        /// KeyNotFoundException.
        /// </summary>
        public string GetImage(string lang, out ItemBase imageOwner)
        {
            string tmp = Images[lang];

            if (String.IsNullOrEmpty(tmp) && InheriteImages && Parent != null)
            {
                tmp = Parent.GetImage(lang, out imageOwner);
            }
            else
            {
                // When there is nothing to inherit, the result may still be empty, and this object
                // is reported as the owner.
                imageOwner = this;
            }

            return tmp;
        }
       

        private readonly Document doc;
    }



}
